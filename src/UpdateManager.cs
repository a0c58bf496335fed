using System;
using System.Globalization;
using System.Threading;


namespace TE {
    /// <summary>
    /// Mediates the timing of visual updating and other Entity.Update calling.
    /// </summary>
    public static class UpdateManager {
        /// <summary>
        /// A time counter that calculates the deltatimes on the main Update loop.
        /// </summary>
        static PrecisionTimer deltatimeTimer = new PrecisionTimer();

        /// <summary>
        /// The separate thread on which the Update loop is running.
        /// </summary>
        internal static Thread UpdateThread {
            get;
            set;
        }


        /// <summary>
        /// The time difference between the previous update and the one before that. Only updates when the rendering ends.
        /// </summary>
        internal static float DeltaTime {
            get;
            private set;
        }


        /// <summary>
        /// Ticks the deltatime counter.
        /// </summary>
        internal static void ResetDeltaTime() {
            // call this method to prevent the next delta time from being unnaturally large
            deltatimeTimer.GetDeltaSeconds();
        }


        /// <summary>
        /// Updates the deltatime and performs other logic-thread tasks on OnRenderFinished.
        /// </summary>
        internal static void OnRenderFinished() {
            if (ExitHelper.Exiting)
                return;

            // Synchronizes the main and the rendering threads to settle the buffers.
            ThreadManager.Syncronize();
            
            // Finishes any tasks that need to occur after the frame has been rendered.
            GraphicsManager.Renderer.PerformPostRenderTasks();

            // sets the deltatime
            DeltaTime = deltatimeTimer.GetDeltaSeconds();

            // allow the rendering thread to start rendering
            ThreadManager.StartRenderingFrame();
        }
        

        /// <summary>
        /// Exits some threads and resets some critical static values.
        /// </summary>
        internal static void OnExitGame() {
            ThreadManager.CleanUp();
        }

        /// <summary>
        /// Starts the thread the Updates are being run on. This updates everything that isn't the visual stuff,
        /// and that should be ran on a constant rate no matter the rendering.
        /// </summary>
        public static void StartUpdateLoop() {
            var updateStart = new ThreadStart(Run);
            UpdateThread = new Thread(updateStart);
            UpdateThread.IsBackground = true;
            UpdateThread.Start();
        }

        /// <summary>
        /// Invoked once when the update loop thread starts.
        /// </summary>
        public static event Action UpdateLoopStartCallBack;

        /// <summary>
        /// Invoked at the start of every update frame.
        /// </summary>
        public static event Action UpdateFrameStartCallBack;

        /// <summary>
        /// This method gets ran on another thread that updates all logic.
        /// </summary>
        private static void Update() {
            // let the rendering thread start processing the update logic.
            ThreadManager.StartUpdateProcessing();

            if (UpdateFrameStartCallBack != null)
                UpdateFrameStartCallBack();
            
            // finally, update game states, including the currently used scene and everything in it.
            GameStateController.OnUpdateFrame();

            // submits the update to the Renderer
            ThreadManager.SubmitUpdate();
        }
        /// <summary>
        /// The start of the logic thread.
        /// </summary>
        private static void Run() {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

            // fire up the respective callback, if one has been attached
            if (UpdateLoopStartCallBack != null)
                UpdateLoopStartCallBack();

            if (System.Diagnostics.Debugger.IsAttached) {
                while (!ExitHelper.Exiting) { 
                    Update();
                }
            }
            else {
                try {
                    while (!ExitHelper.Exiting) {
                        Update();
                    }
                }
                catch (Exception ex) {
                    Log.Write("An exception occured in engine update loop:", ex, DebugLevel.Error);
                }
            }
        }

        
        
        }
}
