using System;
using System.Globalization;
using System.Reflection;
using System.Threading;
using AdvanceMath;
using System.IO;

namespace TE
{public class Globals
{
    private const string MAIN_SETTINGS_FILENAME = "mainSettings.ini";       //Main configuration file name

    /// <summary>
    /// Refers to the game window
    /// </summary>
    public static IDisplayWindow RenderWindow                       = null;

    /// <summary>
    /// Type for game controller, needed for self-construction of some classes
    /// </summary>
    public static Type gameControllerType;

    /// <summary>
    ///             True if engine is in editor mode and not eg. in gameplay or menu mode
    /// </summary>
    public static bool inEditor                                     = false;

    /// <summary>
    ///             In editor but testing the level gameplay.
    /// </summary>
    public static bool editingInEditor                              = false;

    /// <summary>
    ///             Is in editor but played with the play button of the editor.
    /// </summary>
    public static bool playingInEditor                              = false;

    /// <summary>
    ///             True if engine is in in game menu state and not eg. in editor or actual gameplay mode.
    /// </summary>
    public static bool inMenu                                       = false;

    public static IMorphableCamera morphableCamera                  = null;
    /// <summary>
    /// //hack reference from credits to end game menu
    /// </summary>
    public static bool FromCreditsToMainMenuHack		            = false;

    static PrecisionTimer assetLoadTimer                            = new PrecisionTimer();
    static int loadPhase						                    = 0;
    static float loadProgress					                    = 0.0f;
    static float loadProgressAfterPrevPhase					        = 0.0f;

    static string commandLineLevelsFolder				            = null;
    public static ThreadSafeTaskQueue TaskQueue { get; private set; }


    public static float LoadAssets()
    {
        switch( loadPhase )
        {
            case 0:
                assetLoadTimer.GetDeltaSeconds();

                TextManager.FindAndLoadAssets();

                GoToNextLoadPhase();

                loadProgress += 0.02f;
                loadProgressAfterPrevPhase = loadProgress;

                break;

            case 1:
                TranslationManager.FindAndLoadAssets();

                GoToNextLoadPhase();

                loadProgress += 0.02f;
                loadProgressAfterPrevPhase = loadProgress;

                break;

            case 2:
                AnimationManager.FindAndLoadAssets();

                GoToNextLoadPhase();

                loadProgress += 0.03f;
                loadProgressAfterPrevPhase = loadProgress;

                break;

            case 3:
                float shaderLoadPhase = ShaderManager.LoadAssets();
                shaderLoadPhase = ShaderManager.LoadAssets();

                loadProgress = loadProgressAfterPrevPhase + shaderLoadPhase * 0.06f;
                if( shaderLoadPhase == 1.0f )
                {
                    loadProgressAfterPrevPhase = loadProgress;
                    BatchLinkedShaderManager.LoadAssets();
                    GoToNextLoadPhase();
                }
                break;

            case 4:
                float soundLoadPhase = SoundManager.LoadAssets();
                soundLoadPhase = SoundManager.LoadAssets();
                soundLoadPhase = SoundManager.LoadAssets();
                soundLoadPhase = SoundManager.LoadAssets();
                soundLoadPhase = SoundManager.LoadAssets();
                soundLoadPhase = SoundManager.LoadAssets();

                loadProgress = loadProgressAfterPrevPhase + soundLoadPhase * 0.25f;
                if( soundLoadPhase == 1.0f )
                {
                    loadProgressAfterPrevPhase = loadProgress;
                    GoToNextLoadPhase();
                }
                break;

            case 5:
                float textureLoadPhase = GraphicsManager.LoadAssets();
                textureLoadPhase = GraphicsManager.LoadAssets();
                textureLoadPhase = GraphicsManager.LoadAssets();
                textureLoadPhase = GraphicsManager.LoadAssets();
                textureLoadPhase = GraphicsManager.LoadAssets();

                loadProgress = (loadProgressAfterPrevPhase + (1.0f - loadProgressAfterPrevPhase) * textureLoadPhase);
                if( loadProgress == 1.0f )
                {
                    loadProgressAfterPrevPhase = loadProgress;

                    GoToNextLoadPhase();
                }

                break;

            default:
                loadProgress = 1.1f;    //other sets will accept this value
                break;
        }

        return loadProgress;
    }

    private static void GoToNextLoadPhase()
    {
        float deltaSeconds = assetLoadTimer.GetDeltaSeconds();
        Log.Write( "Loading phase took " + deltaSeconds.ToStringInvariant() + " seconds." );

        loadPhase++;
    }
    public static void InitSystems()
    {
        // Sets culture
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

        // Inits classes needed in higher states of the game
        Log.Write( "Translation Manager initializing.", DebugLevel.Info );
        TranslationManager.Init();
        Log.Write( "Thread Manager Initializing.", DebugLevel.Info );
        ThreadManager.Init();
        Log.Write( "Input Manager Initializing.", DebugLevel.Info );
        InputManager.Init();
        Log.Write( "Text Manager Initializing.", DebugLevel.Info );
        TextManager.Init();
        Log.Write( "Graphics Manager Initializing.", DebugLevel.Info );
        GraphicsManager.Init();
        Log.Write( "Sound Manager Initializing.", DebugLevel.Info );
        SoundManager.Init();
        Log.Write( "Shader Manager Initializing.", DebugLevel.Info );
        ShaderManager.Init();
        Log.Write( "Physics Manager Initializing.", DebugLevel.Info );
        PhysicsManager.Init();
        Log.Write( "Animation Manager Initializing.", DebugLevel.Info );
        AnimationManager.Init();
        Log.Write( "Script Manager Initializing.", DebugLevel.Info );
        ScriptManager.Init();
        Log.Write( "Music Manager Initializing.", DebugLevel.Info );
        MusicManager.Init();

        UpdateManager.UpdateLoopStartCallBack += () =>
            {
                TaskQueue = new ThreadSafeTaskQueue();
            };
        UpdateManager.UpdateFrameStartCallBack += ()=>
            {
                TaskQueue.ExecuteTasks();   //execute pending tasks for every frame
            };
    }

    /// <summary>
    /// Inits systems that are needed by the launcher. For 'InitSystemsNeededOnVeryStartOfGame()'.
    /// </summary>
    public static void InitSystemsNeededOnVeryVeryStartOfGame()
    {
        // Sets culture
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

        // Inits the classes needed on the start of game
        Log.Init();

        // Log system info
        Version executableVersion = Assembly.GetCallingAssembly().GetName().Version;
        Log.Write( "Version: " + executableVersion );
        Log.Write( "Build time: " + GetBuildTime().ToFinnishFormat() );

        System.OperatingSystem os = Environment.OSVersion;

        Log.EmptyLine();
        Log.Write( "OS: " + OperatingSystemInfo.CurrentOSString + "   " + os.Version + "  sp: " + os.ServicePack );

        Log.EmptyLine();
        Log.Write( "Using mod " + PrivateConfig.GameName + "." );


        Log.Write( "Serialization Manager Initializing." );
        SerializationManager.Init();


        Log.Write( "Profile Manager Initializing." );
        ProfileManager.Init();


        ProfileManager.FindProfiles();
    }

    /// <summary>
    ///         Inits systems that hold references not needed for shutting logic down.
    /// </summary>
    public static void InitSystemsNeededOnVeryStartOfGame( string windowTitle, Vector2D viewPortAspectRatio, float projectionWidthInHudMode, bool forceWindowed )
    {
        InitSystemsNeededOnVeryStartOfGame( windowTitle, viewPortAspectRatio, projectionWidthInHudMode, forceWindowed, null ); // default implementation
    }

    public static void InitSystemsNeededOnVeryStartOfGame( string windowTitle, Vector2D viewPortAspectRatio, float projectionWidthInHudMode, bool forceWindowed, IDisplayWindow window )
    {
        FileHandling.Init( MAIN_SETTINGS_FILENAME );

        // Change levels folder if commandline specifies it.
        if( commandLineLevelsFolder != null )
        {
            FileHandling.SetSpLevelsFolderName( commandLineLevelsFolder );
        }

        // Create window with size in common settings (or forced windowed settings).
        if( window == null )
        {
            Log.Write( "Fetching window settings from profile.\n" );
            if( ProfileManager.CommonSettingsProfile == null )
            {
                Log.Write( "ProfileManager.CommonsettingsProfile is null", DebugLevel.Warning );
            }

            int screenXRes = forceWindowed ? 800 : ProfileManager.CommonSettingsProfile.XResolution;
            int screenYRes = forceWindowed ? 600 : ProfileManager.CommonSettingsProfile.YResolution;
            bool isFullscreen = ProfileManager.CommonSettingsProfile.IsFullscreen && !forceWindowed;
            float screenRefreshRate = ProfileManager.CommonSettingsProfile.ScreenRefreshRate;

            if( OperatingSystemInfo.CurrentOS == OperatingSystem.Linux )
            {
                PrivateConfig.FBOScaledFullscreen = true;
            }

            DisplayHelper.DebugPrintDisplayInfo();

            switch( PrivateConfig.WindowImplementation )
            {
                case WindowImplementation.SDL2:
                    global::SDL2.SDL.SDL_Rect rect;
                    rect = new global::SDL2.SDL.SDL_Rect();
                    bool deviceFound = false;
                    if( PrivateConfig.DebugRunOnSecondMonitorEnabled )
                    {
                        global::SDL2.SDL.SDL_Rect secondaryRect;
                        deviceFound = DisplayHelper.SDL2_GetSecondaryDisplay( out secondaryRect );

                        secondaryRect.w = Math.Min( secondaryRect.w, screenXRes );
                        secondaryRect.h = Math.Min( secondaryRect.h, screenYRes );

                        if( deviceFound )
                        {
                            rect = secondaryRect;
                        }
                    }
                    window = new SDL2.SDL2_OpenGL_DisplayWindow( viewPortAspectRatio, projectionWidthInHudMode, screenXRes, screenYRes, isFullscreen, windowTitle, rect );
                    break;
                default:
                    Log.Write( "Using unsupported window implementation in 'Globals.InitSystemsNeededOnVeryStartOfGame()'.", DebugLevel.Error );
                    break;
            }
            if( ProfileManager.CommonSettingsProfile.ScreenRefreshRate <= 0.0f )
            {
                ProfileManager.CommonSettingsProfile.ScreenRefreshRate = DisplayHelper.GetRefreshRate();
            }
        }

        RenderWindow = window;
    }
    public static void ParseCommandLineArgs( string[] commandLineArgs )
    {
        if( commandLineArgs == null )
        {
            return;
        }

        for( int i = 0; i < commandLineArgs.Length; i++ )
        {
            string a = commandLineArgs[i];
            switch( a )
            {
                // -wf flag for fake windowed fullscreen mode. Overrides other commandline flags.
                case "-wf":
                    PrivateConfig.FBOScaledFullscreen = true; // These are conditional configurations
                    PrivateConfig.FakeWindowedFullscreen = true;
                    continue;

                // -sf flag for scaled fullscreen mode: Sets rendering FBO to fake fullscreen and sets viewport to fullscreen. Use if resolution causes stretching.
                case "-sf":
                    PrivateConfig.FBOScaledFullscreen = true;
                    continue;

                // -dp flag to make game focus mouse and not pause on lost focus
                case "-dp":
                    PrivateConfig.DontPauseOnLostFocus = true;
                    continue;

                // -nosteam flag to disable steam
                case "-nosteam":
                    PrivateConfig.DisableSteam = true;
                    continue;

                // -mod flag to use single player levels specified in other folder. Single level defined by xml file only!!!
                case "-mod":
                    if( commandLineArgs.Length <= i + 1 )
                    {
                        continue;
                    }
                    FileHandling.SetDataFolderName( commandLineArgs[i + 1] );
                    PrivateConfig.GameName = commandLineArgs[i + 1];
                    continue;

                // -levels <name> flag to specify the map file directory
                case "-levels":
                    if( commandLineArgs.Length <= i + 1 )
                        continue;
                    commandLineLevelsFolder = commandLineArgs[i + 1];
                    continue;

                // -debug flag for debuging version functionality like noclip
                case "-debug":
                    PrivateConfig.DebugModeEnabled = true;
                    PrivateConfig.Cheats.IsMapTeleportEnabled = true;
                    continue;

                // -cheats flag for giving some cheats to player
                case "-cheats":
                    PrivateConfig.CheatsEnabled = true;
                    break;
            }
        }
    }

    /// <summary>
        ///         Time when build has been compiled. Grabbed from PE header.
        /// </summary>
        /// <returns></returns>
        private static DateTime GetBuildTime()
        {
            byte[] buffer = new byte[2048];
            Stream stream = null;
            DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0);

            try
            {

                string filePath = Assembly.GetEntryAssembly().Location;
                stream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
                stream.Read(buffer, 0, 2048);

                int PE_HeaderOffset = BitConverter.ToInt32(buffer, 60);

                int linkerTimestamp = BitConverter.ToInt32(buffer, PE_HeaderOffset + 8);
                dt = dt.AddSeconds(linkerTimestamp);
            }
            catch (Exception ex)
            {
                ex.Handle();
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
            return dt;
        }

    }
}
