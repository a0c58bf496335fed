using System;

namespace TE
{
    public static class PrivateConfig
    {
        public static readonly Cheats Cheats = new Cheats();

        /// <summary>
        /// Mainly used to indicate "buy now" is tip needed in balancing.
        /// </summary>
        public static bool DisplaySmallObjectInteractionTipsOnlyOnce = true;

        public static ShaderImplementations ShaderImplementation
        {
            get;
            private set;
        }

        public static TextImplementations TextImplementation
        {
            get;
            private set;
        }

        public static WindowImplementation WindowImplementation
        {
            get;
            set;
        }

        public static NetworkImplementations NetworkingImplementation
        {
            get;
            set;
        }

        /// <summary>
        /// Name of the Core engine. 
        /// </summary>
        public readonly static string EngineName = "TrueEngine";

        /// <summary>
        /// Name of the engine vendor.
        /// </summary>
        public readonly static string EngineVendorName = "ValraVel";
        /// <summary>
        /// Name of the actual game. 
        /// </summary>
        public static string GameName = "The Swapper";
        public static string GameCodeName = "TheSwapper";

        /// <summary>
        /// NOT IN USE
        /// </summary>
        public static string Version = "1.1";

        public static bool IsBeta = false;

        public static bool DontUseLog = false;
        public static bool LookForUpdatedAssets = false;
        public static bool CheatsEnabled = false;
        public static bool FestivalModeEnabled = false;
        public static bool PowerSavingMode = false;
        public static bool ShowTwitterLinks = false;

        /// <summary>
        /// For debugging purposes: do not pause the game when it is not focused.
        /// </summary>
        public static bool DontPauseOnLostFocus = false;
        /// <summary>
        /// UNIMPLEMENTED. Remove when fullscreen system is fixed.
        /// </summary>
        public static bool FBOScaledFullscreen = true;

        /// <summary>
        /// Another redundant option to be removed if the fullscreen is fixed. - Setting force the fullsreen to fake a window,
        /// because real fullscreen is seemingly impossible to develop further on OpenGL. (without getting nasty with OS side.) 
        /// </summary>
        public static bool FakeWindowedFullscreen = false;

        public static bool GamePadEnabled = true;


        public static bool DisableSteam = false;

        /// <summary>
        /// turns off vibration, text sizes etc issues.
        /// </summary>
        public static bool DebugModeEnabled = false;
        public static bool DebugRenderEnabled = false;
        public static bool DebugLightCoverageEnabled = false;
        public static bool DebugDisplayWholeMapEnabled = false;
        public static bool DebugLogGPUTextureEvents = false;
        public static bool DebugLogGPUVBOEvents = false;

        /// <summary>
        /// For debugging auditive stuff
        /// </summary>
        public static bool DebugAudioModeEnabled = false;

        public static bool DebugRunOnSecondMonitorEnabled = false;

        #region Voiceover prototyping stuff.
        /// <summary>
        /// 1: Testing voiceover timings
        /// 2: Playing muted and subtitled voiceovers.
        /// </summary>
        public static int DebugVoiceoverMode = 0;
        #endregion

        /// <summary>
        /// Unused?
        /// </summary>
        public static string EditorStringEncryptionKey;

        /// <summary>
        /// A separate hack to reduce ATI bottlenecking on GL functions.
        /// </summary>
        public static bool ATIGLHackEnabled = false;

        /// <summary>
        /// For alpha testing: when enabled records state changes and saves them into a file
        /// </summary>
        public static bool TestDataCollectionEnabled = false;


        public static bool RendererLightshaftsSupported = false;

        /// <summary>
        /// Experimental support for content streaming. Mainly affects texture loading onscreen.
        /// </summary>
        public static bool TextureStreamingEnabled = false;
    }
}
