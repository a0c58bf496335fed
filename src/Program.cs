using AdvanceMath;

namespace TE
{
    /// <summary>
    /// The program's start: reads the command line, sets up the log, profiles, settings and the
    /// window, initialises the managers, starts the update thread and runs the window. The
    /// start sequence (assets behind the loading bar, then the start level) runs from the frames.
    /// The program is its own game assembly. (Not named Program: ScriptInstance means Jint's.)
    /// </summary>
    public static class EngineStart
    {
        public static void Main(string[] args)
        {
            PrivateConfig.GameCodeName = System.Reflection.Assembly.GetEntryAssembly().GetName().Name;
            Globals.ParseCommandLineArgs(args);
            Globals.InitSystemsNeededOnVeryVeryStartOfGame();
            Globals.InitSystemsNeededOnVeryStartOfGame(PrivateConfig.GameName, new Vector2D(16, 9), 1280, false);
            Globals.InitSystems();
            GameStateController.BeginStartSequence(null);
            UpdateManager.StartUpdateLoop();
            Globals.RenderWindow.Run();
        }
    }
}
