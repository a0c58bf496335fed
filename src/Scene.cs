/*
 * Holds one level's entities and lights by passing every add, remove and query on to the culling
 * system given at construction. It also owns the per-scene delay, interpolator and particle
 * managers. Update ticks the culler first and then the timers, and Dispose clears the particle
 * systems once.
 */
using System;
using C5;
using System.Collections.Generic;

namespace TE
{
    public class Scene : IDisposable
    {
        bool isDisposed;

        public bool AudioEnabled = true;

        public readonly DelayManager DelayManager = new DelayManager();
        public readonly InterpolatorManager InterpolatorManager = new InterpolatorManager();
        public readonly ParticleSystemManager ParticleSystemManager = new ParticleSystemManager();

        public string LevelName;

        ICullingSystem culler;

        /// <summary>
        /// Counts adds minus the removals that reached the culler; the culler's lists hold the
        /// entities themselves.
        /// </summary>
        uint entityCount;

        public NowShadowLayerColorsCanBeAskedDelegate ShadowLayerColorsCanBeAskedNotifier;

        public Scene(ICullingSystem culler)
        {
            this.culler = culler;
        }

        public Scene(ICullingSystem culler, string levelName)
        {
            this.culler = culler;
            LevelName = levelName;
        }

        public void AddEntity(Entity entity)
        {
            culler.AddEntity(entity);
            entityCount++;
        }

        public void RemoveEntity(Entity entity)
        {
            // An entity that is already removed returns early, so a repeated remove neither
            // reaches the culler nor lowers the count twice.
            if (entity.IsRemoved) return;

            culler.RemoveEntity(entity);
            entityCount--;
        }

        internal void Update(float realDeltatime, float preciseRealDeltatime, float deltatime, float preciseDeltatime)
        {
            // Culling lists are refreshed before delayed actions and interpolators run for this
            // frame.
            culler.Update();
            DelayManager.Update(preciseRealDeltatime, preciseDeltatime);
            InterpolatorManager.Update(preciseRealDeltatime, preciseDeltatime);
        }

        public uint EntityCount { get { return entityCount; } }

        public List<Entity> GetEntityList()
        {
            return culler.GetEntityList();
        }

        public SortedArray<Entity> GetDrawList()
        {
            return culler.GetDrawList();
        }

        public SortedArray<Light> GetLightList()
        {
            return culler.GetLightList();
        }

        public List<LightAreaPolygon> GetLightAreaPolyList()
        {
            return culler.GetLightAreaPolyList();
        }

        public SortedArray<Entity> GetUpdateList()
        {
            return culler.GetUpdateList();
        }

        public bool IsBoundingShapeVisible(IBoundingShape shape)
        {
            return culler.IsBoundingShapeVisible(shape);
        }

        public void Dispose()
        {
            // The flag makes any second call to Dispose do nothing.
            if (isDisposed == false)
            {
                ParticleSystemManager.RemoveAllSystems();
                isDisposed = true;
            }
        }
    }
}
