/*
 * Loads skeleton animations from the animations folder into a static table keyed by each loaded
 * animation's own name, not by its path. FindAndLoadAssets fills the table at start-up, and Init
 * sets up a watcher that sends changed files through the same HandleFile path. A later file with
 * the same name replaces the earlier one. When the folder is missing, nothing loads and polling
 * does nothing.
 */
using System.Collections.Generic;
using System.IO;

namespace TE
{
    /// <summary>
    /// Loads the skeleton animation files of the data folder's Animations folder, keyed by file name
    /// without extension, and reloads a file that changes while the game runs.
    /// </summary>
    public static class AnimationManager
    {
        /// <summary>
        /// Keyed by SkeletonAnimation.name as read from the file, so two files giving the same name
        /// share one entry and the last loaded wins.
        /// </summary>
        private static readonly Dictionary<string, SkeletonAnimation> animations = new Dictionary<string, SkeletonAnimation>();
        private static FileSystemChangeWatcher watcher;

        public static void Init()
        {
            // Clearing here means a repeated Init drops every animation until FindAndLoadAssets
            // runs again.
            animations.Clear();
            if (Directory.Exists(FileHandling.PathAnimations))
            {
                // Without the folder the watcher stays null, which
                // LookForUpdatedFilesAndUpdateIfNeeded checks for.
                watcher = new FileSystemChangeWatcher(FileHandling.PathAnimations, HandleFile);
            }
        }

        public static void FindAndLoadAssets()
        {
            if (!Directory.Exists(FileHandling.PathAnimations))
            {
                Log.Write("No animations folder " + FileHandling.PathAnimations, DebugLevel.Warning);
                return;
            }
            foreach (string file in Directory.GetFiles(FileHandling.PathAnimations, "*" + FileHandling.FileExtensionAnimation, SearchOption.AllDirectories))
            {
                HandleFile(file);
            }
            Log.Write("Loaded " + animations.Count + " animations.");
        }

        public static SkeletonAnimation GetSkeletonAnimation(string name)
        {
            SkeletonAnimation animation;
            // A missing name only logs a warning and returns the default value, so callers must
            // handle that.
            if (!animations.TryGetValue(name, out animation))
            {
                Log.Write("Animation '" + name + "' not found.", DebugLevel.Warning);
            }
            return animation;
        }

        public static void LookForUpdatedFilesAndUpdateIfNeeded()
        {
            if (watcher != null)
            {
                watcher.NotifyChanges();
            }
        }

        private static void HandleFile(string file)
        {
            // The watcher hands over any changed file, so both the search filter and the extension
            // are checked again here.
            if (FileHandling.IsIncludedToFileSearch(file) && Path.GetExtension(file) == FileHandling.FileExtensionAnimation)
            {
                SkeletonAnimation animation = SkeletonAnimation.LoadFromFile(file);
                animations[animation.name] = animation;
            }
        }
    }
}
