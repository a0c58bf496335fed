using System.Collections.Generic;
using System.Threading;

namespace TE
{
    /// <summary>
    /// Owns a scene's particle systems. The update thread creates, removes and updates them and
    /// hands the active ones to the frame's RendererState; SwapBuffers, called between frames,
    /// gives each system's freshly updated vertices to the render thread. A removed system's
    /// vertex buffer is freed on the render thread after the frame that may still draw it.
    /// </summary>
    public class ParticleSystemManager
    {
        static int unreleasedSystemCount;

        readonly List<ParticleSystem> systems = new List<ParticleSystem>();

        /// <summary>
        /// Systems created in any scene whose buffers are not yet freed.
        /// </summary>
        public static int UnreleasedSystemCount
        {
            get { return unreleasedSystemCount; }
        }

        public ParticleSystem CreateSystem(ParticleSystemSettings settings)
        {
            ParticleSystem system = new ParticleSystem();
            system.Init(settings);
            lock (systems)
            {
                systems.Add(system);
            }
            Interlocked.Increment(ref unreleasedSystemCount);
            return system;
        }

        public void RemoveSystem(ParticleSystem system)
        {
            lock (systems)
            {
                if (!systems.Remove(system))
                    return;
            }
            system.Active = false;
            system.CanBeReleased = true;
            GraphicsManager.Renderer.AddPreRenderTask(new PreRenderTask(null, () =>
            {
                system.Dispose();
                Interlocked.Decrement(ref unreleasedSystemCount);
            }));
        }

        public void RemoveAllSystems()
        {
            ParticleSystem[] all;
            lock (systems)
            {
                all = systems.ToArray();
            }
            foreach (ParticleSystem system in all)
            {
                RemoveSystem(system);
            }
        }

        /// <summary>
        /// Runs the active systems for this update frame and lists them for drawing.
        /// </summary>
        internal void Update(float deltaTime, RendererState state)
        {
            lock (systems)
            {
                for (int i = 0; i < systems.Count; i++)
                {
                    ParticleSystem system = systems[i];
                    if (system.Active)
                    {
                        system.Update(deltaTime);
                        state.particleSystems.Add(system);
                    }
                }
            }
        }

        internal void SwapBuffers()
        {
            lock (systems)
            {
                for (int i = 0; i < systems.Count; i++)
                {
                    systems[i].SwapBuffers();
                }
            }
        }
    }
}
