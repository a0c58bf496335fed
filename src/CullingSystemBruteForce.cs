using System.Collections.Generic;
using TE.OpenGL;
#if LINUX || !MONOGAME
using C5;
#endif

namespace TE
{
    public class CullingSystemBruteForce : ICullingSystem
    {
        private FrustumCullerRadar renderCuller = new FrustumCullerRadar();
        private FrustumCullerRadar updateCuller = new FrustumCullerRadar();

        private List<Entity> entities = new List<Entity>(2000);
        private List<Entity> addedEntities = new List<Entity>(2000);
        private List<Entity> removedEntities = new List<Entity>(2000);

        private SortedArray<Entity> drawList = new SortedArray<Entity>(1000, new EntityZSorter());
        private SortedArray<Entity> updateList = new SortedArray<Entity>(1000, new EntityZSorter());
        private SortedArray<Light> lightList = new SortedArray<Light>(1000, new LightSorter());
        private List<LightAreaPolygon> lightAreaList = new List<LightAreaPolygon>(100);

        public CullingSystemBruteForce()
        {
            renderCuller.IsVisiblityCached = true;
        }

        public void AddEntity(Entity entity)
        {
            if (entity.IsAdded)
            {
                return; //already in system
            }

            addedEntities.Add(entity);
        }

        /// <summary>
        /// Removes entity once culling gets called again.
        /// Entity is still in internal lists and returns IsAdded == true until then.
        /// </summary>
        /// <param name="entity"></param>
        public void RemoveEntity(Entity entity)
        {
            removedEntities.Add(entity);
        }

        public void Update()
        {
            //add entities
            int count = addedEntities.Count;

            for (int i = 0; i < count; i++)
            {
                Entity entity = addedEntities[i];
                entities.Add(entity);
            }
            addedEntities.Clear();

            //remove entities
            count = removedEntities.Count - 1;
            for (int i = count; i >= 0; i--)
            {
                Entity entity = removedEntities[i];
                entities.Remove(entity);
            }
            removedEntities.Clear();

            //prepare frustum culler
            float fov = GraphicsManager.Camera.Fov;
            float ratio = GraphicsManager.Camera.Ratio;
            float nearPlaneZ = GraphicsManager.Camera.NearPlaneZ;
            float farPlaneZ = GraphicsManager.Camera.FarPlaneZ;

            renderCuller.SetCamInternals(fov, ratio, nearPlaneZ, farPlaneZ);
            renderCuller.SetCamDef(GraphicsManager.Camera.Position, GraphicsManager.Camera.Angle.Z);
            renderCuller.Update();

            //pull updateCull camera a bit back
            var pos = GraphicsManager.Camera.Position;
            pos.Z = pos.Z - 1000;

            updateCuller.SetCamInternals(fov, ratio, nearPlaneZ, farPlaneZ);
            updateCuller.SetCamDef(pos, GraphicsManager.Camera.Angle.Z);
            updateCuller.Update();

            //sort entities
            drawList.Clear();
            lightList.Clear();
            updateList.Clear();
            lightAreaList.Clear();

            count = entities.Count;

            for (int i = 0; i < count; i++)
            {
                Entity entity = entities[i];

                if (!Globals.inEditor)
                {
                    if (!entity.Enabled)
                    {
                        continue;
                    }
                }

                if (!entity.enabledInEditor)
                {
                    continue;
                }

                if (!entity.IsVisible)
                {
                    if (entity.isUpdatedAlways || entity.BoundingShape.IsInsideFrustum(updateCuller) != Intersection.False)
                    {
                        updateList.Add(entity);

                        LightAreaPolygon lightEntity = entity as LightAreaPolygon;
                        if (lightEntity != null)
                        {
                            lightAreaList.Add(lightEntity);
                        }
                    }

                    continue;
                }
                else
                {
                    IBoundingShape shape = entity.BoundingShape;
                    bool besideDrawing = false;
                    bool besideUpdating = false;

                    if (entity.isRenderedAlways)
                    {
                        drawList.Add(entity);
                        besideDrawing = true;
                    }

                    if (entity.isUpdatedAlways)
                    {
                        updateList.Add(entity);
                        besideUpdating = true;

                        LightAreaPolygon lightEntity = entity as LightAreaPolygon;
                        if (lightEntity != null)
                        {
                            lightAreaList.Add(lightEntity);
                        }
                    }

                    if (!besideDrawing && shape.IsInsideFrustum(renderCuller) != Intersection.False)
                    {
                        drawList.Add(entity);
                        besideDrawing = true;

                        //no need to cull two times
                        if (!besideUpdating)
                        {
                            updateList.Add(entity);
                        }
                    }
                    else if (!besideUpdating && shape.IsInsideFrustum(updateCuller) != Intersection.False)
                    {
                        updateList.Add(entity);
                    }

                    if (besideDrawing)
                    {
                        Light light = entity as Light;
                        if (light != null)
                        {
                            lightList.Add(light);
                        }
                    }
                }
            }
        }

        public List<Entity> GetEntityList()
        {
            List<Entity> newList = new List<Entity>();
            newList.AddRange(entities);

            int count = addedEntities.Count;
            for (int i = 0; i < count; i++)
            {
                Entity entity = addedEntities[i];
                newList.Add(entity);
            }

            return newList;
        }

        public SortedArray<Entity> GetDrawList()
        {
            return drawList;
        }

        public SortedArray<Entity> GetUpdateList()
        {
            return updateList;
        }

        public SortedArray<Light> GetLightList()
        {
            return lightList;
        }

        public List<LightAreaPolygon> GetLightAreaPolyList()
        {
            return lightAreaList;
        }

        public bool IsBoundingShapeVisible(IBoundingShape shape)
        {
            return shape.IsInsideFrustum(renderCuller) != Intersection.False;
        }
    }
}
