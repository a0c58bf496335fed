/*
 * Keeps the global list of scenes together with the one marked current, and forwards entity,
 * update and list queries to the current scene. The first scene added becomes current. Removing
 * the current scene leaves none current until CurrentScene is set again. AddEntity, GetLightList
 * and GetUpdateList check for a missing current scene; the other forwarding methods expect one to
 * be set.
 */
using System.Collections.Generic;
using C5;

namespace TE
{
	public static class SceneManager
	{
        private static List<Scene> scenes = new List<Scene>();

        private static Scene currentScene;

        public static void AddScene(Scene scene)
        {
            scenes.Add(scene);

            // Later additions never replace an existing current scene.
            if (currentScene == null)
                CurrentScene = scene;
        }

        public static void RemoveScene(Scene scene)
        {
            if (scene != null)
            {
                // Halts the frame update in progress before the scene's entities are torn down.
                GameStateController.StopCurrentFrameUpdate();

                List<Entity> list = scene.GetEntityList();
                // Each entity in the scene is removed before the scene itself is dropped and
                // disposed.
                int count = list.Count;
                for (int i = 0; i < count; i++)
                    list[i].Remove();

                scenes.Remove(scene);
                // No other scene is promoted to current here.
                if (currentScene == scene)
                    currentScene = null;
                scene.Dispose();
            }
        }

        public static Scene CurrentScene
        {
            get
            {
                return currentScene;
            }
            set
            {
                currentScene = value;
            }
        }

        internal static void AddEntity(Entity entity)
        {
            if (currentScene != null)
                currentScene.AddEntity(entity);
            else
                Log.Write("Can't add entity. No scene is set as current in SceneManager.", DebugLevel.Warning);
        }

        internal static void RemoveEntity(Entity entity)
        {
            currentScene.RemoveEntity(entity);
        }

        internal static void Update(float realDeltatime, float preciseRealDeltatime, float deltatime, float preciseDeltatime)
        {
            currentScene.Update(realDeltatime, preciseRealDeltatime, deltatime, preciseDeltatime);
        }

        /// <summary>
        /// Returns the Entity list of the current scene.
        /// </summary>
        public static List<Entity> GetEntityList()
        {
            return currentScene.GetEntityList();
        }

        public static SortedArray<Entity> GetDrawList()
        {
            return currentScene.GetDrawList();
        }

        public static SortedArray<Light> GetLightList()
        {
            // With no current scene this returns an empty light list, while GetUpdateList returns
            // null in the same case, so callers of that method must handle null.
            if (currentScene != null)
                return currentScene.GetLightList();
            else
                return new SortedArray<Light>();
        }

        public static SortedArray<Entity> GetUpdateList()
        {
            if (currentScene == null)
                return null;
            return currentScene.GetUpdateList();
        }
	}
}
