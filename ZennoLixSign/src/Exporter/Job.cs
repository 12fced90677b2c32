/*
 * Runs the shared part of playlist export jobs: each job holds a source playlist, an export mode
 * and a lock-guarded list of target player GUIDs, and reports status changes and warnings through
 * events. CheckAndGetTranslateData reuses the provider's cached translation unless it is missing,
 * older than the playlist or made for another mode. Otherwise it translates, copies the output
 * into a timestamped cache folder, records it in the provider and deletes older folders.
 * ExportDataProvider keeps that cache per playlist GUID, passes FileID and ETag on to unchanged
 * content files, and saves or loads it as XML.
 */
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Model.Playloops;
using ZennoLix.Sign.Synchronizer;
using ExportMode = ZennoLix.Sign.Synchronizer.ExportMode;
using ZennoLix.Sign.Translator;
using ZennoLix.Sign.Utility;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;

namespace ZennoLix.Sign.Exporter
{
    /// <summary>
    /// Warning payload for export jobs; the constructor fixes Status to export_processing, and
    /// after construction only Cancel is publicly writable while Retry is writable within the
    /// assembly.
    /// </summary>
    internal class ExportWarningEventArgs : WarningEventArgs
    {
        private bool _retry = false;
        private string _message = string.Empty;
        private bool _iscancelable = true;
        private bool _cancel = true;
        private ProcessingStatus _status = ProcessingStatus.Unknown;

        internal ExportWarningEventArgs(string msg, bool iscancelable)
        {
            this.Message = msg;
            this.IsCancelable = iscancelable;
            this.Status = ProcessingStatus.export_processing;
        }

        public override string Message
        {
            get
            {
                return this._message;
            }
            protected set
            {
                this._message = value;
            }
        }

        public override bool IsCancelable
        {
            get
            {
                return this._iscancelable;
            }
            protected set
            {
                this._iscancelable = value;
            }
        }

        public override bool Cancel
        {
            get
            {
                return this._cancel;
            }
            // Writes are ignored when IsCancelable is false; since _cancel starts as true, such a
            // warning reports Cancel as true whatever a handler assigns.
            set
            {
                if (this.IsCancelable)
                    this._cancel = value;
            }
        }

        public override ProcessingStatus Status
        {
            get
            {
                return this._status;
            }
            protected set
            {
                this._status = value;
            }
        }

        public override bool Retry
        {
            get
            {
                return this._retry;
            }
            internal set
            {
                this._retry = value;
            }
        }
    }

    /// <summary>
    /// Base for export jobs, whose Do and Dispose are empty here; two separate locks guard separate
    /// state, _playerLocker the player list and _statusLocker the job status.
    /// </summary>
    public abstract class ExportBaseJob
    {
        private object _playerLocker = new object();
        private object _statusLocker = new object();

        public delegate void JobStatusChangeEventHandler(object sender, JobStatusChangeEventArgs args);

        public delegate void WarningPromptEventHandler(object sender, WarningEventArgs args);

        /// <summary>
        /// Backing delegates for the public events; the explicit add and remove accessors combine
        /// into these fields, and the raise methods read them directly.
        /// </summary>
        private event JobStatusChangeEventHandler JobStatusChangeEvent;
        private event WarningPromptEventHandler WarningPromptEvent;

        public event JobStatusChangeEventHandler JobStatusChanged
        {
            add { this.JobStatusChangeEvent = (JobStatusChangeEventHandler)Delegate.Combine(this.JobStatusChangeEvent, value); }
            remove { this.JobStatusChangeEvent = (JobStatusChangeEventHandler)Delegate.Remove(this.JobStatusChangeEvent, value); }
        }

        /// <summary>
        /// Raises JobStatusChanged synchronously on the calling thread; with no subscriber the
        /// notification is simply dropped.
        /// </summary>
        public void OnJobStatusChange(ExportJobStatus jobStatus, ExportMode mode, string description, string progress, string error)
        {
            if (JobStatusChangeEvent != null)
            {
                JobStatusChangeEvent(this, new JobStatusChangeEventArgs(jobStatus, mode, description, progress, error));
            }
        }

        public event WarningPromptEventHandler WarningPrompted
        {
            add { this.WarningPromptEvent = (WarningPromptEventHandler)Delegate.Combine(this.WarningPromptEvent, value); }
            remove { this.WarningPromptEvent = (WarningPromptEventHandler)Delegate.Remove(this.WarningPromptEvent, value); }
        }

        /// <summary>
        /// Returns false when no handler is attached, so the caller can tell the warning went
        /// unseen; handlers answer by setting Cancel or Retry on args, which can be read after this
        /// returns.
        /// </summary>
        public bool InvokeWarning(WarningEventArgs args)
        {
            if (WarningPromptEvent != null)
            {
                WarningPromptEvent(this, args);
                return true;
            }
            return false;
        }

        public object Result { get { return _result; } }
        public ExportMode ExportMode { get { return _exportMode; } }
        public Playlist Source { get { return _source; } }

        public ExportJobStatus JobStatus
        {
            get
            {
                lock (this._statusLocker)
                {
                    return this._jobStatus;
                }
            }
            // Only a real change raises JobStatusChanged, and it does so while _statusLocker is
            // held: a handler on the same thread may read JobStatus because the lock is reentrant,
            // but other threads wait until every handler returns.
            set
            {
                lock (this._statusLocker)
                {
                    if (this._jobStatus != value)
                    {
                        this._jobStatus = value;
                        this.OnJobStatusChange(this._jobStatus, this._exportMode, null, null, null);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a copy taken under the lock, so callers can enumerate it while players are added
        /// or removed.
        /// </summary>
        public IEnumerable<Guid> ExportPlayers
        {
            get
            {
                lock (this._playerLocker)
                {
                    return this._exportPlayers.ToList<Guid>();
                }
            }
        }

        /// <summary>
        /// AddPlayer never adds a GUID already present, but the list built by the players
        /// constructor copies its sequence as given.
        /// </summary>
        private List<Guid> _exportPlayers;
        private ExportJobStatus _jobStatus;
        /// <summary>
        /// Set only by the Uri constructor; null for jobs built any other way.
        /// </summary>
        protected Uri _exportLocation;
        protected ExportDataProvider _dataProvider;
        protected Playlist _source;
        protected ExportMode _exportMode;
        protected object _result;
        /// <summary>
        /// Folder under Settings DataDir that holds each playlist's translation cache, as built by
        /// _get_cache_path.
        /// </summary>
        public static readonly string DIR_CACHE_DATA_ROOT = "Sync";

        /// <summary>
        /// A job built without players (the Uri one) starts with an empty player list.
        /// </summary>
        public ExportBaseJob(Playlist source, ExportMode exportMode, ExportDataProvider dataProvider)
        {
            this._exportPlayers = new List<Guid>();
            this._source = source;
            this._exportMode = exportMode;
            this._dataProvider = dataProvider;
        }

        public ExportBaseJob(Playlist source, Uri location, ExportMode exportMode, ExportDataProvider dataProvider) : this(source, exportMode, dataProvider)
        {
            this._exportLocation = location;
        }

        /// <summary>
        /// Copies the given GUIDs into a new list, so later changes to the caller's collection do
        /// not affect the job.
        /// </summary>
        public ExportBaseJob(Playlist source, IEnumerable<Guid> exportPlayers, ExportMode exportMode, ExportDataProvider dataProvider) : this(source, exportMode, dataProvider)
        {
            this._exportPlayers = new List<Guid>(exportPlayers);
        }


        public virtual void Do() { }
        public virtual void Dispose() { }

        /// <summary>
        /// Folds another request into this job when the mode matches and the status is still
        /// Waiting, Translating or Exporting; only GUIDs not yet present are added. A false result
        /// leaves the job unchanged.
        /// </summary>
        public virtual bool Merge(ExportMode exportMode, IEnumerable<Guid> exportPlayers)
        {
            if (exportMode == this._exportMode)
            {
                if (this.JobStatus == ExportJobStatus.Waiting || this.JobStatus == ExportJobStatus.Translating || this.JobStatus == ExportJobStatus.Exporting)
                {
                    this.AddPlayer(exportPlayers);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Drops every player and sets status to Cancel, which raises JobStatusChanged if the
        /// status differed.
        /// </summary>
        public virtual void Cancel()
        {
            this.RemoveAllPlayers();
        }

        /// <summary>
        /// Returns only the GUIDs that were actually in the job; removing the last one sets status
        /// to Cancel.
        /// </summary>
        public virtual IEnumerable<Guid> Cancel(IEnumerable<Guid> playerIDs)
        {
            return this.RemovePlayer(playerIDs);
        }

        /// <summary>
        /// Translates first when there is no cached entry, when the entry is older than the
        /// playlist's UpdatedTime, or when it was made for a different export mode; for example, a
        /// USB-mode translation is redone for a job in any other mode.
        /// </summary>
        protected TranslatedData CheckAndGetTranslateData()
        {
            bool needTrans = false;
            TranslatedData transedData = null;
            if (!this._dataProvider.Get(this._source.GUID, out transedData))
            {
                needTrans = true;
            }
            else
            {
                if (transedData.TranslateTime < this._source.UpdatedTime || transedData.LastExportMode != _exportMode)
                    needTrans = true;
            }

            if (needTrans)
            {
                // Setting the status raises JobStatusChanged with Translating before the slow work
                // starts.
                JobStatus = ExportJobStatus.Translating;
                // The provider is re-read only when _translate returns true; otherwise the earlier
                // value is returned, which is null when there was no entry.
                if (this._translate())
                {
                    this._dataProvider.Get(this._source.GUID, out transedData);
                }
            }
            return transedData;
        }

        /// <summary>
        /// Adds each GUID not already present and returns just those, so a GUID repeated in the
        /// input is added once.
        /// </summary>
        protected virtual IEnumerable<Guid> AddPlayer(IEnumerable<Guid> playerIDs)
        {
            var addedIDs = new List<Guid>();

            lock (_playerLocker)
            {
                foreach (var guid in playerIDs)
                {
                    if (!this._exportPlayers.Contains(guid))
                    {
                        this._exportPlayers.Add(guid);
                        addedIDs.Add(guid);
                    }
                }
            }
            return addedIDs;
        }

        /// <summary>
        /// The snapshot and the clear happen in one locked step, so the returned GUIDs are exactly
        /// those removed; the status change follows after the lock is released.
        /// </summary>
        protected IEnumerable<Guid> RemoveAllPlayers()
        {
            List<Guid> players = null;
            lock (_playerLocker)
            {
                players = this._exportPlayers.ToList<Guid>();
                this._exportPlayers.Clear();
            }

            this.JobStatus = ExportJobStatus.Cancel;

            return players;
        }

        protected virtual IEnumerable<Guid> RemovePlayer(IEnumerable<Guid> playerIDs)
        {
            var removedIDs = new List<Guid>();
            lock (_playerLocker)
            {
                foreach (var guid in playerIDs)
                {
                    if (this._exportPlayers.Contains(guid))
                    {

                        if (this._exportPlayers.Remove(guid))
                        {
                            removedIDs.Add(guid);
                        }
                    }
                }
            }

            // The count is read outside the player lock; a job that lost no player here (a USB
            // job has none) keeps its status.
            if (removedIDs.Count > 0 && this._exportPlayers.Count == 0)
            {
                this.JobStatus = ExportJobStatus.Cancel;
            }
            return removedIDs;
        }

        /// <summary>
        /// Copies the translator's files into a cache folder named by the current time as
        /// yyyyMMddHHmmss, so two calls within the same second share one folder. Any exception in
        /// the copy stage returns false; when a copy step fails, the provider entry and the older
        /// folders are left as they were.
        /// </summary>
        private bool _translate()
        {
            var transResult = new TranslateResult();
            if (PlaylistBaseTranslator.Translate(this._source, this._exportMode, ref transResult, this._source.GetPlaylistCacheFolderName()))
            {

                try
                {
                    var timeStamp = DateTime.Now.ToString("yyyyMMddHHmmss");
                    var cacheRootPath = this._get_cache_path(this.Source);
                    var transRootPath = new Uri(System.IO.Path.Combine(cacheRootPath.LocalPath, timeStamp));
                    List<TransFileInfo> fileScript, fileContent;
                    // Script files are copied first; content files are copied only if every script
                    // file copied.
                    if (_copy_file(transResult.ScriptFiles, transRootPath, out fileScript) && _copy_file(transResult.ContentFiles, transRootPath, out fileContent))
                    {
                        this._dataProvider.Update(this._source,
                            new TranslateResult { ScriptFiles = fileScript.ToArray(), ContentFiles = fileContent.ToArray(), ContentDir = transResult.ContentDir },
                            this._exportMode);
                        // Runs only after the provider entry is replaced; the folder just written
                        // survives because its name equals the timestamp, which is all digits, so
                        // lower-casing does not change it.
                        foreach (var dir in System.IO.Directory.GetDirectories(cacheRootPath.LocalPath))
                        {
                            var dirInfo = new DirectoryInfo(dir);
                            if (dirInfo.Name.ToLower() != timeStamp)
                            {
                                DirectoryIO.Delete(dir);
                            }
                        }
                    }
                }
                catch { return false; }
            }
            return true;
        }

        /// <summary>
        /// Builds DataDir\Sync\&lt;playlist cache folder name&gt;; a null playlist throws
        /// ArgumentNullException.
        /// </summary>
        private Uri _get_cache_path(Playlist plst)
        {
            if (plst == null)
                throw new ArgumentNullException();
            return new Uri(System.IO.Path.Combine(Settings.GetInstance().DataDir, DIR_CACHE_DATA_ROOT, plst.GetPlaylistCacheFolderName()));
        }

        /// <summary>
        /// Copies each file into destPath under its TransedValue name and returns the new location
        /// in outputFiles, creating destPath if needed. Video files are not copied and keep their
        /// original source path. The first failed copy returns false, with outputFiles holding only
        /// the files handled so far.
        /// </summary>
        private bool _copy_file(IEnumerable<TransFileInfo> srcFile, Uri destPath, out List<TransFileInfo> outputFiles)
        {
            outputFiles = new List<TransFileInfo>();
            if (!System.IO.Directory.Exists(destPath.LocalPath))
            {
                System.IO.Directory.CreateDirectory(destPath.LocalPath);
            }
            foreach (var fileInfo in srcFile)
            {
                var transFile = fileInfo.TransedValue;
                if (this._is_video_file(fileInfo.SourceFile))
                {
                    outputFiles.Add(new TransFileInfo(fileInfo.SourceFile, transFile));
                    continue;
                }
                var destFile = System.IO.Path.Combine(destPath.LocalPath, transFile);
                using (var fileCopyer = new CopyFileExecutor(this, fileInfo.SourceFile, destFile, true))
                {
                    if (!fileCopyer.CopyFile()) return false;
                    outputFiles.Add(new TransFileInfo(destFile, transFile));
                }
            }
            return true;
        }

        /// <summary>
        /// Compares the lower-cased extension without its dot against
        /// VideoPlayitem.SupportFileExtension; Clip.MP4 gives mp4, and a file with no extension
        /// gives an empty string.
        /// </summary>
        private bool _is_video_file(string file)
        {
            var ext = System.IO.Path.GetExtension(file).ToLower();
            if (ext.StartsWith("."))
                ext = ext.Substring(1);
            return VideoPlayitem.SupportFileExtension.Contains(ext);
        }
    }



    /// <summary>
    /// Keeps one TranslatedData per playlist GUID in a concurrent map and persists it to the XML
    /// file at _dataUri; a null _dataUri makes Save and Load do nothing.
    /// </summary>
    public class ExportDataProvider
    {
        private Uri _dataUri;
        private System.Collections.Concurrent.ConcurrentDictionary<Guid, TranslatedData> _exportDatas = new System.Collections.Concurrent.ConcurrentDictionary<Guid, TranslatedData>();

        public ExportDataProvider(Uri dataUri)
        {
            this._dataUri = dataUri;
        }

        /// <summary>
        /// Records the upload ID and ETag for the file whose TransedValue matches fileName ignoring
        /// case, searching script files first and then content files; nothing changes when the
        /// playlist has no entry or no file matches.
        /// </summary>
        public void Update(Playlist plst, string fileName, string fileID, string fileTag)
        {
            TranslatedData data;
            if (this._exportDatas.TryGetValue(plst.GUID, out data))
            {
                var s = data.Data.ScriptFiles.FirstOrDefault(i => i.TransedValue.Equals(fileName, StringComparison.OrdinalIgnoreCase));
                if (s != null)
                {
                    s.FileID = fileID;
                    s.ETag = fileTag;
                }
                else
                {
                    var f = data.Data.ContentFiles.FirstOrDefault(i => i.TransedValue.Equals(fileName, StringComparison.OrdinalIgnoreCase));
                    if (f != null)
                    {
                        f.FileID = fileID;
                        f.ETag = fileTag;
                    }
                }
            }
        }


        /// <summary>
        /// Before the entry is replaced, each old content file is paired with a new one that has
        /// the same extension and the same name up to its last inner dot. When last write time and
        /// size also agree, the new file inherits the old FileID and ETag. A null transResult
        /// leaves the entry as it was.
        /// </summary>
        public void Update(Playlist plst, TranslateResult transResult, ExportMode transMode)
        {
            if (transResult == null)
                return;

            TranslatedData transedData;
            if (this._exportDatas.TryGetValue(plst.GUID, out transedData))
            {
                if( transedData.Data != null)
                {
                    var oldResult = transedData.Data;
                    // This list holds the same TransFileInfo objects as transResult.ContentFiles,
                    // so IDs set below show up in the stored result, while matched files are
                    // removed here so they are not paired twice.
                    var newfiles = new List<TransFileInfo>(transResult.ContentFiles);
                    foreach (var item in oldResult.ContentFiles)
                    {
                        var name1 = System.IO.Path.GetFileNameWithoutExtension(item.SourceFile);
                        var ext1 = System.IO.Path.GetExtension(item.SourceFile);

                        // Example: clip.720.mp4 gives name1 clip.720, ext1 .mp4 and valueName1
                        // clip, so it pairs with clip.1080.mp4; a name whose only dot is at index
                        // 0 is not stripped.
                        var dotIndex = name1.LastIndexOf('.');
                        var valueName1 = dotIndex > 0 ? name1.Substring(0, dotIndex) : name1;

                        foreach (var newfile in newfiles)
                        {
                            var name2 = System.IO.Path.GetFileNameWithoutExtension(newfile.SourceFile);
                            var ext2 = System.IO.Path.GetExtension(newfile.SourceFile);
                            dotIndex = name2.LastIndexOf('.');
                            var valueName2 = dotIndex > 0 ? name2.Substring(0, dotIndex) : name2;

                            if (ext1.Equals(ext2, StringComparison.OrdinalIgnoreCase)
                                && valueName1.Equals(valueName2, StringComparison.OrdinalIgnoreCase))
                            {
                                if (item.SourceFileLastWriteTime.Equals(newfile.SourceFileLastWriteTime)
                                    &&item.SourceFileSize == newfile.SourceFileSize )
                                {
                                    newfile.FileID = item.FileID;
                                    newfile.ETag = item.ETag;
                                    // Removing while enumerating works here only because the loop
                                    // breaks right afterwards.
                                    newfiles.Remove(newfile);
                                    break;
                                }
                            }
                        }
                    }
                }
               
            }
            // The entry is replaced with the current time as TranslateTime even when nothing was
            // carried over.
            this._exportDatas[plst.GUID] = new TranslatedData()
            {
                Source = plst,
                Data = transResult,
                TranslateTime = DateTime.Now,
                LastExportMode = transMode
            };
        }

        public bool Get(Guid id, out TranslatedData data)
        {
            return this._exportDatas.TryGetValue(id, out data);
        }

        /// <summary>
        /// Rewrites the whole file at _dataUri from the in-memory map: a version element plus one
        /// TranslatedData element holding a Data child per playlist.
        /// </summary>
        public void Save()
        {
            if (this._dataUri == null)
                return;

            XmlDocument xmldoc = new XmlDocument();
            //初始化配置文件
            string xmlStr = "<root>\r\n" +
                                    "<version>" + CONFIG_VERSION + "</version>\r\n" +
                                "</root>";
            xmldoc.LoadXml(xmlStr);

            XmlNode root = xmldoc.SelectSingleNode("root");
            _save_translated_data(xmldoc, root);
            xmldoc.Save(this._dataUri.LocalPath);
        }

        private void _save_translated_data(XmlDocument xmldoc, XmlNode root)
        {
            if (root == null || xmldoc == null)
                return;

            XmlElement translated_datas = xmldoc.CreateElement(XML_TRANSLATED_DATA);
            foreach (var kvp in this._exportDatas)
            {
                var transResult = kvp.Value.Data;

                XmlElement translated_data = xmldoc.CreateElement(XML_TRANSLATED_DATA_UNIT);
                translated_data.SetAttribute(XML_TRANSLATED_DATA_UNIT_ID, kvp.Key.ToString());
                // The round-trip o format keeps the full time, and Load parses it back with the
                // invariant culture.
                translated_data.SetAttribute(XML_TRANSLATED_DATA_UNIT_TIME, kvp.Value.TranslateTime.ToString("o", CultureInfo.InvariantCulture));
                translated_data.SetAttribute(XML_TRANSLATED_DATA_MODE, kvp.Value.LastExportMode.ToString());

                StringBuilder result = new StringBuilder();
                // A serialization error is swallowed, and the Data element is still appended with
                // no inner content.
                try
                {
                    using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(result, new XmlWriterSettings { OmitXmlDeclaration = true }))
                    {
                        XmlSerializer xmlSZ = new XmlSerializer(transResult.GetType());
                        xmlSZ.Serialize(writer, transResult);
                        translated_data.InnerXml = result.ToString();
                    }
                }
                catch (Exception)
                { }

                translated_datas.AppendChild(translated_data);
            }
            root.AppendChild(translated_datas);
        }


        /// <summary>
        /// A missing file, root or TranslatedData element leaves the map unchanged, and entries
        /// whose playlist PlaylistManager no longer returns are skipped. Any exception ends loading
        /// silently; because the map is cleared first, entries read before the failure stay and the
        /// rest are lost.
        /// </summary>
        public void Load()
        {
            try{
            if (this._dataUri == null)
                return;

            if (!System.IO.File.Exists(this._dataUri.LocalPath))
                return;

            XmlDocument xmldoc = new XmlDocument();
            // With no resolver set, no DTDs or external entities are fetched while the file is
            // read.
            xmldoc.XmlResolver = null;
            xmldoc.Load(this._dataUri.LocalPath);

            var root = xmldoc.SelectSingleNode("root");
            if (root == null)
                return;

            var datas = root.SelectSingleNode(XML_TRANSLATED_DATA);
            if (datas == null)
                return;
            
            this._exportDatas.Clear();
            foreach (XmlNode dataNode in datas.SelectNodes(XML_TRANSLATED_DATA_UNIT))
            {
                var guid = new Guid(dataNode.Attributes[XML_TRANSLATED_DATA_UNIT_ID].Value);
                var time = Convert.ToDateTime(dataNode.Attributes[XML_TRANSLATED_DATA_UNIT_TIME].Value,CultureInfo.InvariantCulture);
                // An entry without a mode attribute is taken as USB.
                var mode = ExportMode.USB;
                if (dataNode.Attributes[XML_TRANSLATED_DATA_MODE] != null)
                {
                    mode = (ExportMode)System.Enum.Parse(typeof(ExportMode), dataNode.Attributes[XML_TRANSLATED_DATA_MODE].Value);
                }
                
                var plst = PlaylistManager.GetInstance().GetPlaylist(guid);
                if (plst != null)
                {
                    TranslateResult result = null;
                    using (StringReader sr = new StringReader(dataNode.InnerXml))
                    {
                        XmlSerializer xmlDZ = new XmlSerializer(typeof(TranslateResult));
                        result = xmlDZ.Deserialize(sr) as TranslateResult;
                    }
                    this._exportDatas[guid] = new TranslatedData { Source = plst, TranslateTime = time, Data = result, LastExportMode = mode };
                }
            }
            }
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// These names define the file's layout; renaming one makes Load ignore or fail on files
        /// already written.
        /// </summary>
        private static readonly string CONFIG_VERSION = "1.0.0";
        private static readonly string XML_TRANSLATED_DATA = "TranslatedData";
        private static readonly string XML_TRANSLATED_DATA_UNIT = "Data";
        private static readonly string XML_TRANSLATED_DATA_UNIT_ID = "sourceid";
        private static readonly string XML_TRANSLATED_DATA_UNIT_TIME = "time";
        private static readonly string XML_TRANSLATED_DATA_MODE = "mode";
    }
}
