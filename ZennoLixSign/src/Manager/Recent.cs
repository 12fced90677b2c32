/*
 * Keeps a singleton list of recent device files and recent local files, both capped at the same
 * maximum and stored through RecentBase in the file given to Startup. Each path carries string
 * metadata: a unique name and serial count for local files, a well name for device files. Startup
 * must run before any other member, because both descriptions are null until it does.
 */
using System;
using System.IO;
using ZennoLix.Sign.Config;

namespace ZennoLix.Sign.Manager
{
    public class Recent : RecentBase
    {
        private static Recent c_Instance;
        public static Recent GetInstance()
        {
            if (c_Instance == null)
                c_Instance = new Recent();
            return c_Instance;
        }
        private Recent() { }

        RecentDescription m_DeviceFiles;
        RecentDescription m_LocalFiles;

        public void Startup(string file, int maxmedia)
        {
            m_LocalFiles = new RecentDescription("localFiles", maxmedia);
            m_DeviceFiles = new RecentDescription("deviceFiles", maxmedia);
            this.InitWithDescription(new[] { m_DeviceFiles, m_LocalFiles });
            this.SetFile(file, "http://schemas.britedex.org/ame-recent-1-0");
        }

        public void Save()
        {
            base.Save();
        }

        public void AddUniqueName(string path, string uniqueName)
        {
            base.Add(m_LocalFiles.Name, path);
            base.SetMeta(m_LocalFiles.Name, path, "uniqueName", uniqueName);
        }

        /// <summary>
        /// Exact, case-insensitive path match; empty when the path is not listed.
        /// </summary>
        public string GetUniqueName(string contentPath)
        {
            foreach (string i in base.GetItems(m_LocalFiles.Name))
            {
                if (contentPath.Equals(i, StringComparison.InvariantCultureIgnoreCase))
                    return base.GetItemMeta(m_LocalFiles.Name, i, "uniqueName");
            }
            return string.Empty;
        }

        public void AddSerialCount(string path, int count)
        {
            base.Add(m_LocalFiles.Name, path);
            // The key spelling must match the one GetSerialCount reads.
            base.SetMeta(m_LocalFiles.Name, path, "sreialCount", count.ToString());
        }

        /// <summary>
        /// Compares entries by file name alone, ignoring case. An exact path match returns its own
        /// count and true; otherwise count is the largest among same-named entries and the result
        /// is false. E.g. entries C:\a\x.mp4=3 and D:\b\x.mp4=5 queried with E:\x.mp4 give 5 and
        /// false; an unparseable value counts as 0.
        /// </summary>
        public bool GetSerialCount(string contentPath, out int count)
        {
            int maxcount = 0;
            foreach (string i in base.GetItems(m_LocalFiles.Name))
            {
                if (Path.GetFileName(contentPath).Equals(Path.GetFileName(i), StringComparison.InvariantCultureIgnoreCase))
                {
                    var check = base.GetItemMeta(m_LocalFiles.Name, i, "sreialCount");
                    Int32.TryParse(check, out count);
                    if (contentPath.Equals(i, StringComparison.InvariantCultureIgnoreCase))
                        return true;
                    else
                        maxcount = Math.Max(maxcount, count);
                }
            }
            count = maxcount;
            return false;
        }

        public void AddWellName(string path, string wellName)
        {
            base.Add(m_DeviceFiles.Name, path);
            base.SetMeta(m_DeviceFiles.Name, path, "wellName", wellName);
        }

        /// <summary>
        /// Same exact, case-insensitive lookup as GetUniqueName, but in the device list.
        /// </summary>
        public string GetWellName(string contentPath)
        {
            foreach (string i in base.GetItems(m_DeviceFiles.Name))
            {
                if (contentPath.Equals(i, StringComparison.InvariantCultureIgnoreCase))
                    return base.GetItemMeta(m_DeviceFiles.Name, i, "wellName");
            }
            return string.Empty;
        }
    }
}
