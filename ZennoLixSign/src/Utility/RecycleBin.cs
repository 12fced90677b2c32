using System;
using System.Collections.Generic;
using System.IO;

namespace ZennoLix.Utility
{
    /// <summary>
    /// Hands out temporary files in a private folder under the system temp path and deletes them
    /// all on Dispose.
    /// </summary>
    public class RecycleBin : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "RecycleBin-" + Guid.NewGuid().ToString("N"));
        private readonly List<FileInfo> _files = new List<FileInfo>();

        /// <summary>An empty file named after name (made unique) that lives until Dispose.</summary>
        public FileInfo AutoCreateTempFile(string name)
        {
            Directory.CreateDirectory(_dir);
            var file = new FileInfo(Path.Combine(_dir, Guid.NewGuid().ToString("N") + "-" + Path.GetFileName(name)));
            using (file.Create()) { }
            lock (_files) { _files.Add(file); }
            return file;
        }

        public void Dispose()
        {
            lock (_files)
            {
                _files.Clear();
                if (Directory.Exists(_dir))
                    Directory.Delete(_dir, true);
            }
        }
    }
}
