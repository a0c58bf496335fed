using System.Threading;

namespace TE
{
    internal static class ThreadManager
    {
        private static volatile int currentUpdateBufferId = 0;
        private static volatile int currentRenderBufferId = 1;

        private static volatile RendererState[] rendererStateBuffers = new RendererState[2];

        /// <summary>
        /// Render frame start signal from update thread to render thread.
        /// </summary>
        private static AutoResetEvent updateFrameStart = new AutoResetEvent(true);

        /// <summary>
        /// Internal update processing end signal from update thread to main thread.
        /// </summary>
        private static AutoResetEvent updateFrameEnd = new AutoResetEvent(false);

        internal static void Init()
        {
            rendererStateBuffers[0] = new RendererState();
            rendererStateBuffers[1] = new RendererState();
        }

        internal static void StartRenderingFrame()
        {
            //switch the buffers
            SwapBuffers();

            //start processing and send SoundManager and Renderer
            Globals.RenderWindow.OnStartFrame();

            //let the update thread know it may start updating
            updateFrameStart.Set();
        }

        internal static void StartUpdateProcessing()
        {
            //wait until render thread is finished
            updateFrameStart.WaitOne(99999999);

            //make sure all data was written
            Thread.MemoryBarrier();
        }

        internal static void SubmitUpdate()
        {
            //make sure all data was written before the render thread gets data
            Thread.MemoryBarrier();

            //sign to the main thread that the update is done.
            updateFrameEnd.Set();
        }

        internal static void Syncronize()
        {
            //wait until update is done
            updateFrameEnd.WaitOne(99999999);

            InputManager.Update(GameStateController.PreciseRealDeltaTime);
        }

        internal static void Reset()
        {
            updateFrameStart.Reset();
            updateFrameEnd.Reset();
            currentUpdateBufferId = 0;
            currentRenderBufferId = 1;
        }

        internal static void CleanUp()
        {
            updateFrameStart.Close();
            updateFrameEnd.Close();
        }

        internal static void SwapBuffers()
        {
            //swap id
            int oldUp = currentUpdateBufferId;
            currentUpdateBufferId = currentRenderBufferId;
            currentRenderBufferId = oldUp;

            if (SceneManager.CurrentScene != null)
            {
                SceneManager.CurrentScene.ParticleSystemManager.SwapBuffers();
            }
        }

        internal static RendererState CurrentRenderedState
        {
            get
            {
                return rendererStateBuffers[currentRenderBufferId];
            }
        }

        internal static RendererState CurrentUpdatedState
        {
            get
            {
                return rendererStateBuffers[currentUpdateBufferId];
            }
        }
    }
}
