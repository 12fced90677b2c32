/*
 * Copies and deletes directory trees through static wrappers around private helpers. Copy creates
 * the destination, overwrites same-named files and recurses into subdirectories only when asked. A
 * missing source is ignored without error. Delete removes the tree, swallows every exception and
 * briefly polls until the directory stops reporting as existing.
 */
using System;
using System.IO;
using System.Threading;

namespace ZennoLix.Sign.Utility
{
    public class DirectoryIO
    {
        public static void Copy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            _directoryCopy(sourceDirName, destDirName, copySubDirs);
        }

        public static void Delete(string strDirName)
        {
            _directoryDelete(strDirName);
        }

        private static void _directoryCopy(
            string sourceDirName, string destDirName, bool copySubDirs)
        {        
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);

            // A missing source returns without creating the destination.
            if (!dir.Exists)
                return;

            // CreateDirectory also creates any missing parent directories of the destination.
            if (!Directory.Exists(destDirName)) 
                Directory.CreateDirectory(destDirName);

            // Get the files in the directory and copy them to the new location.
            var files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string strFileDest = Path.Combine(destDirName, file.Name);
                // Overwrite is true, so existing files at the destination are replaced without
                // error.
                file.CopyTo(strFileDest, true);
            }

            // If copying subdirectories, copy them and their contents to new location. 
            if (copySubDirs)
            {
                var dirs = dir.GetDirectories();
                foreach (DirectoryInfo subdir in dirs)
                {
                    string strSubDirDest = Path.Combine(destDirName, subdir.Name);
                    // Passes copySubDirs, which is true here, so the whole tree is copied, each
                    // level's files before its subdirectories.
                    _directoryCopy(subdir.FullName, strSubDirDest, copySubDirs);
                }
            }
        }

        private static void _directoryDelete(string strDirName)
        {
            var dir = new DirectoryInfo(strDirName);

            if (dir.Exists)
            {
                try
                {
                    // Order is files, then subdirectories recursively, then the directory itself.
                    foreach (var file in dir.GetFiles())
                        file.Delete();

                    foreach (var subDir in dir.GetDirectories())
                        subDir.Delete(true);

                    dir.Delete(true);

                    // Directory.Exists can still report the directory briefly after Delete
                    // returns, so this checks up to 100 times, yielding with Sleep(0) between
                    // checks, and returns whether or not it is gone.
                    int nWait = 100;
                    while (Directory.Exists(strDirName) && nWait-- > 0)
                        Thread.Sleep(0);
                }
                catch (Exception) {}
            }
        }
    }
}
