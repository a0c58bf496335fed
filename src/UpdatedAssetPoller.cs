namespace TE
{
    /// <summary>
    /// Polls for updated files just to simplify the game loop a bit.
    /// </summary>
    public static class UpdatedAssetPoller
    {
        private static int fileUpdateCounter = 0;
        public static void LookForUpdatedAssets()
        {
            if (PrivateConfig.LookForUpdatedAssets)
            {
                fileUpdateCounter++;
                if (fileUpdateCounter > 10)
                {
                    fileUpdateCounter = 0;
                    //LookForUpdatedFiles all asset managers:
                    SoundManager.LookForFileChangesAndUpdateIfNeeded();
                    ShaderManager.LookForFileChangesAndUpdateIfNeeded();
                    AnimationManager.LookForUpdatedFilesAndUpdateIfNeeded();
                    MusicManager.LookForUpdatedFilesAndUpdateIfNeeded();
                    GraphicsManager.LookForFileChangesAndUpdateIfNeeded();
                }
            }
        }
    }
}
