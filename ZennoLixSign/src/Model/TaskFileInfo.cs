/*
 * This file loads template task files, which are zip archives, by extracting each into a per-task
 * folder under the data directory and reading its info XML into read-only properties. LoadSysTask
 * and LoadUserTask compute the folder and extract only when needed. They then check the thumbnail
 * and index page and parse the info file, trying the namespaced layout first and the older root
 * layout second. Two static caches map extracted folders to an in-use flag: they are seeded from
 * disk as not in use, each successful load marks its folder in use, and ReleaseCache deletes the
 * folders still marked free.
 */
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Utility;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;

namespace ZennoLix.Sign.Model
{
    public class TaskFileInfo
    {
        /// <summary>
        /// Chooses how the unzip folder is named and whether an existing folder is re-extracted
        /// when it fails validation.
        /// </summary>
        private enum TaskType
        {
            UNKNOWN = 0x0,
            USER = 0x1,
            SYSLOC = 0x2,
        }

        /// <summary>
        /// Bit flags OR-ed together while parsing designtype tokens, so one task can belong to
        /// several categories.
        /// </summary>
        [Flags]
        public enum DesignType
        {
            Unknow = 0x0,
            EmptyLayout = 0x1,
            Education = 0x2,
            Hospitality = 0x4,
            Retail = 0x8,
            QSR = 0x10,
        }

        private string _unzipPath = string.Empty;
        private Guid _uuid = Guid.Empty;
        private string _name = string.Empty;
        private string _version = string.Empty;
        private string _tskfilepath = string.Empty;
        private TemplateSpecialType _specialType = TemplateSpecialType.None;
        private DesignType _design_category;
        private Size _resolution = Size.Empty;
        /// <summary>
        /// -1 means no emptylayout count was read.
        /// </summary>
        private int _zone_count = -1;
        private List<string> _productfilterkey = new List<string>();
        private List<string> _searchKey = new List<string>();

        public static readonly string STR_UNZIP_DIR = "TaskUnzip";

        public static readonly string STR_SYSUNZIP = "SysUnzip";
        public static readonly string STR_USERUNZIP = "UserUnzip";

        private static readonly string XML_INFO_FILE_NAMESPACE_V1 = "http://schemas.signapps.org/sign-config-file-1.0";

        /// <summary>
        /// Key is a full extracted folder path; value is true once a load in this process has used
        /// that folder. Each cache is null until the first load of its kind.
        /// </summary>
        private static Dictionary<string, bool> s_CacheUserTaskUnzipDir = null;
        private static Dictionary<string, bool> s_CacheSysTaskUnzipDir = null;

        public string UnzipPath
        {
            get { return _unzipPath; }
            private set { _unzipPath = value; }
        }

        public Guid UUID
        {
            get { return _uuid; }
            private set { _uuid = value; }
        }

        public string Name
        {
            get { return _name; }
            private set { _name = value; }
        }

        public string Version
        {
            get { return _version; }
            private set { _version = value; }
        }

        public string TaskFile
        {
            get { return _tskfilepath; }
            private set { _tskfilepath = value; }
        }

        public string ThumbnailPath
        {
            get { return System.IO.Path.Combine(UnzipPath, Presentation.STR_TNUMBNAIL); }
        }

        public TemplateSpecialType TemplateSpecialType
        {
            get { return _specialType; }
            set { _specialType = value; }
        }

        /// <summary>
        /// When the info file gave no resolution, the size is read from the thumbnail image. That
        /// result is not stored, so each such call reads the image again.
        /// </summary>
        public Size Resolution
        {
            get
            {
                if (!_resolution.IsEmpty)
                    return _resolution;

                Size sz = new Size();
                CommonAPIs.GetImageResolution(new Uri(ThumbnailPath), out sz);
                return sz;
            }

            private set
            {
                _resolution = value;
            }
        }

        public bool IsEmptyLayout
        {
            get { return HasDesignType(DesignType.EmptyLayout); }
            private set
            {
                if (value)
                    DesignCategory |= DesignType.EmptyLayout;
                else
                    DesignCategory &= ~DesignType.EmptyLayout;
            }
        }

        public int ZoneCount
        {
            get { return _zone_count; }
            private set { _zone_count = value; }
        }

        /// <summary>
        /// True only when every bit of dtype is set; for example, Education|Retail needs both.
        /// Unknow is 0, so testing it is always true.
        /// </summary>
        public bool HasDesignType(DesignType dtype)
        {
            return (DesignCategory & dtype) == dtype;
        }

        private DesignType DesignCategory
        {
            get { return _design_category; }
            set { _design_category = value; }
        }

        private IEnumerable<string> ProductFilterKeys
        {
            get { return _productfilterkey; }
        }

        private IEnumerable<string> SearchKeys
        {
            get { return _searchKey; }
        }

        public static void ReleaseCache()
        {
            _release_cache(s_CacheUserTaskUnzipDir);
            _release_cache(s_CacheSysTaskUnzipDir);
        }

        /// <summary>
        /// Each existing folder whose flag is false is passed to DirectoryIO.Delete. Its parent
        /// follows if no subdirectories remain, and files in the parent are not counted. Flags are
        /// not reset and entries are not removed here.
        /// </summary>
        private static void _release_cache(Dictionary<string, bool> dir)
        {
            if (dir == null)
                return;

            bool inUse;
            string path;
            DirectoryInfo dinfo;
            DirectoryInfo parent;

            foreach (var kvp in dir)
            {
                inUse = kvp.Value;
                path = kvp.Key;

                if (inUse) // 使用中的 task 不動
                    continue;

                dinfo = new DirectoryInfo(path);
                if (!dinfo.Exists)
                    continue;

                parent = dinfo.Parent;
                DirectoryIO.Delete(dinfo.FullName);

                // 刪掉上層目錄如果為空
                if (parent.EnumerateDirectories().Count() == 0)
                    DirectoryIO.Delete(parent.FullName);
            }
        }

        /// <summary>
        /// The cache is built on first use so that folders already on disk are known. The task is
        /// then loaded under DataDir/TaskUnzip/SysUnzip, and null is returned when loading fails.
        /// </summary>
        public static TaskFileInfo LoadSysTask(string strTaskFilePath)
        {
            if (s_CacheSysTaskUnzipDir == null)
                _create_cache_sys_task_unzip_dir();

            string unzipDirPath = System.IO.Path.Combine(Settings.GetInstance().DataDir, STR_UNZIP_DIR, STR_SYSUNZIP);
            TaskFileInfo tfile = new TaskFileInfo();
            if (!tfile._loadTask(strTaskFilePath, unzipDirPath, TaskType.SYSLOC))
                return null;

            // Marking the folder only after a successful load keeps ReleaseCache from deleting a
            // folder that a live TaskFileInfo points to.
            s_CacheSysTaskUnzipDir[tfile.UnzipPath] = true;
            return tfile;
        }

        /// <summary>
        /// User tasks sit one level deeper, under parentRootID, which matches the two-level scan in
        /// _create_cache_user_task_unzip_dir.
        /// </summary>
        public static TaskFileInfo LoadUserTask(string strTaskFilePath, string parentRootID)
        {
            if (s_CacheUserTaskUnzipDir == null)
                _create_cache_user_task_unzip_dir();

            string unzipDirPath = System.IO.Path.Combine(Settings.GetInstance().DataDir, STR_UNZIP_DIR, STR_USERUNZIP, parentRootID);
            TaskFileInfo tfile = new TaskFileInfo();
            if (!tfile._loadTask(strTaskFilePath, unzipDirPath, TaskType.USER))
                return null;

            s_CacheUserTaskUnzipDir[tfile.UnzipPath] = true;
            return tfile;
        }

        /// <summary>
        /// Every existing folder at TaskUnzip/UserUnzip/&lt;parent&gt;/&lt;task&gt; is seeded with
        /// false. If the root is missing, the cache stays empty but non-null, so the disk is not
        /// scanned again.
        /// </summary>
        private static void _create_cache_user_task_unzip_dir()
        {
            s_CacheUserTaskUnzipDir = new Dictionary<string, bool>();

            DirectoryInfo root = new DirectoryInfo(System.IO.Path.Combine(Settings.GetInstance().DataDir,
                                                                          STR_UNZIP_DIR,
                                                                          STR_USERUNZIP));
            if (!root.Exists)
                return;

            foreach (var company_dir in root.EnumerateDirectories())
            {
                foreach (var task_dir in company_dir.EnumerateDirectories())
                    s_CacheUserTaskUnzipDir[task_dir.FullName] = false; // 先假設沒有任何地方在 using
            }
        }

        /// <summary>
        /// System task folders sit one level below SysUnzip, so a single scan covers them.
        /// </summary>
        private static void _create_cache_sys_task_unzip_dir()
        {
            s_CacheSysTaskUnzipDir = new Dictionary<string, bool>();
            DirectoryInfo root = new DirectoryInfo(System.IO.Path.Combine(Settings.GetInstance().DataDir,
                                                                          STR_UNZIP_DIR,
                                                                          STR_SYSUNZIP));
            if (!root.Exists)
                return;

            foreach (var directory in root.EnumerateDirectories())
                s_CacheSysTaskUnzipDir[directory.FullName] = false;
        }


        /// <summary>
        /// Returns only CreateZip's success flag; the failure reason text is discarded.
        /// </summary>
        public static bool CreateTaskFile(DirectoryInfo sourceDirectory, string taskFilename)
        {
            string reason;
            return CommonAPIs.CreateZip(new Uri(taskFilename), sourceDirectory, out reason);
        }

        /// <summary>
        /// Instances come only from the static loaders, which call _loadTask.
        /// </summary>
        private TaskFileInfo()
        {
            _clear_property();
        }

        /// <summary>
        /// Loading succeeds only when the path can be computed, extraction succeeds, the folder
        /// passes validation and the info file parses. TaskFile is set only in that case and then
        /// serves as the success flag. On failure, the folder is deleted and UnzipPath is reset.
        /// </summary>
        private bool _loadTask(string srcTskFilePath, string unzipRootFolderPath, TaskType type)
        {
            _clear_property();

            if (!_update_unzip_path(srcTskFilePath, unzipRootFolderPath, type))
                return false;

            // Validation runs after extraction as well, so a freshly extracted archive lacking the
            // thumbnail, the index page or the library key is rejected.
            if (_extract_task_file(srcTskFilePath, unzipRootFolderPath, type))
                if (_is_unzip_file_valid() && _load_info_file())
                    TaskFile = srcTskFilePath;

            if (string.IsNullOrEmpty(TaskFile))
            {
                if (Directory.Exists(UnzipPath))
                    DirectoryIO.Delete(UnzipPath);
                UnzipPath = string.Empty;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Extraction happens into a new folder, or into an existing user folder that fails
        /// validation. An existing system folder is reused, since its name already encodes the
        /// file's last write time.
        /// </summary>
        private bool _extract_task_file(string srcTskFilePath, string unzipRootFolderPath, TaskType type)
        {
            DirectoryInfo dinfo = new DirectoryInfo(UnzipPath);
            bool refreshDir = false;

            /// when taskFilePath file is change, then extract it to a new directory.
            if (!Directory.Exists(UnzipPath))
            {
                Directory.CreateDirectory(UnzipPath);
                refreshDir = true;
            }
            else if (TaskType.USER == type && !_is_unzip_file_valid())
                refreshDir = true;

            bool result = true;
            if (refreshDir)
            {
                string reason;
                // The failure reason from ExtractZip is discarded; only the flag reaches
                // _loadTask.
                result = CommonAPIs.ExtractZip(new Uri(srcTskFilePath), new DirectoryInfo(UnzipPath), out reason);
            }

            return result;
        }

        private bool _update_unzip_path(string srcTskFilePath,
                                        string unzipRootFolderPath,
                                        TaskType type)
        {
            if (!File.Exists(srcTskFilePath) || string.IsNullOrEmpty(unzipRootFolderPath))
                return false;

            if (type == TaskType.SYSLOC)
                UnzipPath = System.IO.Path.Combine(unzipRootFolderPath,
                     string.Format("{0}.{1}", System.IO.Path.GetFileNameWithoutExtension(srcTskFilePath),
                     ZennoLix.Utility.Id.NewFromTime(System.IO.File.GetLastWriteTime(srcTskFilePath)).ToString()));
            else
                UnzipPath = System.IO.Path.Combine(unzipRootFolderPath,
                     string.Format("{0}{1}", ZennoLix.Utility.Id.NewFromTime(System.IO.File.GetCreationTime(srcTskFilePath)).ToString(),
                     System.IO.Path.GetFileNameWithoutExtension(srcTskFilePath).Substring(0, Math.Min(4, System.IO.Path.GetFileNameWithoutExtension(srcTskFilePath).Length))));

            return true;
        }

        /// <summary>
        /// Resets every loaded field except TemplateSpecialType, which keeps its value.
        /// </summary>
        private void _clear_property()
        {
            UnzipPath = string.Empty;
            UUID = Guid.Empty;
            Name = string.Empty;
            Version = string.Empty;
            TaskFile = string.Empty;
            Resolution = Size.Empty;
            DesignCategory = DesignType.Unknow;
            ZoneCount = -1;
            _productfilterkey.Clear();
            _searchKey.Clear();
        }

        /// <summary>
        /// The namespaced v1 layout is tried first, and the v0 root layout is tried only when v1
        /// does not yield a UUID, Name and Version.
        /// </summary>
        private bool _load_info_file()
        {
            FileInfo info_file = new FileInfo(System.IO.Path.Combine(UnzipPath, Presentation.STR_INFO_XML));
            if (!info_file.Exists)
                return false;

            if (_load_info_file_v1(info_file))
                return true;

            return _load_info_file_v0(info_file);
        }

        /// <summary>
        /// A missing required node, a bad Guid or non-numeric text throws, and the catch clears
        /// UUID, Name and Version so the result is false. Lists and flags filled before the throw
        /// keep their entries.
        /// </summary>
        private bool _load_info_file_v1(FileInfo infofile)
        {
            try
            {
                XmlDocument xmldoc = new XmlDocument();
                // With no resolver, external DTDs and entities referenced by the file are not
                // fetched.
                xmldoc.XmlResolver = null;
                xmldoc.Load(infofile.FullName);
                XmlNamespaceManager nstable = new XmlNamespaceManager(xmldoc.NameTable);
                nstable.AddNamespace("sign", XML_INFO_FILE_NAMESPACE_V1);

                XmlNode root = xmldoc.SelectSingleNode("/sign:template", nstable);
                XmlNode node = null;

                // UUID
                node = root.SelectSingleNode("sign:uuid", nstable);
                UUID = new Guid(node.InnerText);

                // Version
                node = root.SelectSingleNode("sign:version", nstable);
                Version = node.InnerText;

                // Name
                node = root.SelectSingleNode("sign:name", nstable);
                Name = node.InnerText;

                // productfilterkey
                node = root.SelectSingleNode("sign:productfilterkey", nstable);
                if (node != null)
                {
                    foreach (var token in _get_token(node.InnerText))
                        _productfilterkey.Add(token);
                }

                // resolution
                node = root.SelectSingleNode("sign:resolution", nstable);
                if (node != null)
                {
                    XmlNode wnode = node.SelectSingleNode("sign:width", nstable);
                    XmlNode hnode = node.SelectSingleNode("sign:height", nstable);
                    Resolution = new Size(Convert.ToInt32(wnode.InnerText), Convert.ToInt32(hnode.InnerText));
                }

                // specialType
                node = root.SelectSingleNode("sign:specialType", nstable);
                if (node != null)
                    _specialType = (TemplateSpecialType)Enum.Parse(typeof(TemplateSpecialType), node.InnerText);

                // empty layout
                node = root.SelectSingleNode("sign:emptylayout", nstable);
                if (node != null)
                {
                    // The mere presence of emptylayout sets the flag, while its count child is
                    // required.
                    IsEmptyLayout = true;
                    XmlNode countnode = node.SelectSingleNode("sign:count", nstable);
                    ZoneCount = Convert.ToInt32(countnode.InnerText);
                }

                // design category
                node = root.SelectSingleNode("sign:designtype", nstable);
                if (node != null)
                {
                    DesignType dtype;
                    // Tokens that parse as a DesignType, ignoring case, are OR-ed into the
                    // category, and the rest become lowercase search keys. For example, 'retail,
                    // QSR, Cafe' sets Retail|QSR and adds 'cafe'. Numeric tokens also parse, so
                    // '3' sets EmptyLayout|Education.
                    foreach (var token in _get_token(node.InnerText))
                    {
                        dtype = DesignType.Unknow;
                        if (Enum.TryParse<DesignType>(token, true, out dtype))
                            DesignCategory |= dtype;
                        else
                            _searchKey.Add(token.ToLower());
                    }
                }
            }
            catch
            {
                UUID = Guid.Empty;
                Name = string.Empty;
                Version = string.Empty;
            }

            // v1 succeeds only when all three identifying fields were read.
            return UUID != Guid.Empty && !string.IsNullOrEmpty(Name) && !string.IsNullOrEmpty(Version);
        }

        /// <summary>
        /// Splits on commas only, trims each part and drops empty parts; for example, ' a, ,b '
        /// gives 'a' and 'b'.
        /// </summary>
        private IEnumerable<string> _get_token(string src)
        {
            List<string> result = new List<string>();
            string token;
            foreach (var part in src.Split(new char[] { ',' }))
            {
                // XML not trim whitespacewhen it loading
                token = part.Trim();
                if (!string.IsNullOrEmpty(token))
                    result.Add(token);
            }
            return result;
        }

        /// <summary>
        /// The older layout has no UUID, so success needs only Version and Name, and a failure
        /// clears just those two.
        /// </summary>
        private bool _load_info_file_v0(FileInfo fileinfo)
        {
            try
            {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.XmlResolver = null;
                xmldoc.Load(fileinfo.FullName);

                XmlNode root = xmldoc.SelectSingleNode("root");
                XmlNode node = null;

                #region version
                node = root.SelectSingleNode("version");
                Version = node.InnerText;
                #endregion

                #region name
                node = root.SelectSingleNode("name");
                Name = node.InnerText;
                #endregion

                #region resolution
                // In this layout the width and height sit under an orientation element.
                node = root.SelectSingleNode("orientation");
                if (node != null)
                {
                    XmlNode wnode = node.SelectSingleNode("width");
                    XmlNode hnode = node.SelectSingleNode("height");
                    Resolution = new Size(Convert.ToInt32(wnode.InnerText), Convert.ToInt32(hnode.InnerText));
                }
                #endregion

                #region empty layout
                node = root.SelectSingleNode("emptylayout");
                if (node != null)
                    IsEmptyLayout = Convert.ToBoolean(node.InnerText);
                #endregion

                #region productfilterkey
                node = root.SelectSingleNode("customizeinfo");
                if (node != null)
                {
                    XmlNode pknode = node.SelectSingleNode("productfilterkey");
                    // Keys are stored as split, keeping surrounding whitespace, and only all-blank
                    // keys are skipped. A customizeinfo element without productfilterkey throws.
                    string[] keys = pknode.InnerText.Split(',');
                    foreach (var key in keys)
                    {
                        if (key.Trim() != "")
                            _productfilterkey.Add(key);
                    }
                }
                #endregion
            }
            catch
            {
                Version = string.Empty;
                Name = string.Empty;
            }

            return !string.IsNullOrEmpty(Version) && !string.IsNullOrEmpty(Name);
        }

        /// <summary>
        /// A folder counts as valid only when the thumbnail and the index page exist and the page
        /// text contains TEMPLATE_LIB_KEY.
        /// </summary>
        private bool _is_unzip_file_valid()
        {
            if (!File.Exists(System.IO.Path.Combine(UnzipPath, Presentation.STR_TNUMBNAIL)))
                return false;

            string indexfile = System.IO.Path.Combine(UnzipPath, Presentation.STR_INDEX_HTML);
            if (!File.Exists(indexfile))
                return false;

            return File.ReadAllText(indexfile).Contains(Presentation.TEMPLATE_LIB_KEY);
        }

        /// <summary>
        /// A task with no product keys is never filtered out. Otherwise it is filtered out unless
        /// one of its keys equals productfilterKey exactly, with case counting.
        /// </summary>
        public bool IsFilterOut(string productfilterKey)
        {
            if (ProductFilterKeys.Count() <= 0)
                return false;

            return !ProductFilterKeys.Contains(productfilterKey);
        }
    }
}
