using System;
using System.Collections.Generic;
using System.IO;

namespace TE
{
    /// <summary>
    /// Watches a folder and its subfolders for created, changed and renamed files. The changes are
    /// gathered as they come and handed to the callback, each file once, when NotifyChanges is
    /// called, on the caller's thread.
    /// </summary>
    public class FileSystemChangeWatcher
    {
        private readonly FileSystemWatcher watcher;
        private readonly Action<string> onChangedFile;
        private readonly List<string> changedFiles = new List<string>();

        public FileSystemChangeWatcher(string path, Action<string> onChangedFile)
        {
            this.onChangedFile = onChangedFile;
            this.watcher = new FileSystemWatcher(path);
            this.watcher.IncludeSubdirectories = true;
            this.watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.Size;
            this.watcher.Changed += (sender, e) => this.Add(e.FullPath);
            this.watcher.Created += (sender, e) => this.Add(e.FullPath);
            this.watcher.Renamed += (sender, e) => this.Add(e.FullPath);
            this.watcher.EnableRaisingEvents = true;
        }

        private void Add(string fullPath)
        {
            lock (this.changedFiles)
            {
                if (!this.changedFiles.Contains(fullPath))
                    this.changedFiles.Add(fullPath);
            }
        }

        public void NotifyChanges()
        {
            string[] files;
            lock (this.changedFiles)
            {
                files = this.changedFiles.ToArray();
                this.changedFiles.Clear();
            }
            foreach (string file in files)
            {
                if (File.Exists(file))
                    this.onChangedFile(file);
            }
        }
    }
}
