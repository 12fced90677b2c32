/*
 * Keeps one playlist as a folder holding config.xml plus one .tsk archive per presentation, and
 * holds an in-memory tree of time slots, slides, activities and presentations. Load reads
 * config.xml and rebuilds the tree through version-specific loaders. Save writes the tree and
 * settings back, repacks changed presentations on background tasks and deletes .tsk files that are
 * no longer referenced. Component notifications arrive through Update and set ContentChanged,
 * which Save uses to renew UpdatedTime and UpdatedKey. Duplicate, ContentSnapshoot and Backup
 * reuse the same tree walk, and Backup reports its progress through BackupProgressUpdated.
 */
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using ZennoLix.Localization;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Manager.Backup;
using ZennoLix.Sign.Utility;
using ZennoLix.Utility;
using Microsoft.WindowsAPICodePack.Shell;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;

namespace ZennoLix.Sign.Model
{
    /// <summary>
    /// Components receive the playlist through Attach(this), and their notifications come back
    /// through the Update override below.
    /// </summary>
    public class Playlist : Observer
    {
        public delegate void BackupProgressUpdateEventHandler(object sender, PlaylistBackupEventArgs args);

        public delegate void LEDSettingUpdateEventHandler(object sender, LEDSettingUpdateEventArgs args);

        /// <summary>
        /// Taken only by the ContentSnapshoot getter, so two snapshot requests cannot run Save and
        /// the deep copy at the same time; a direct call to Save does not take this lock.
        /// </summary>
        private object locksave = new object();

        /// <summary>
        /// Longest name the Name setter keeps; the Volume setter also uses it as its upper bound,
        /// which gives a volume range of 0 to 100.
        /// </summary>
        private const int MAX_PLAYLIST_NAME_LENGTH = 100;

        /// <summary>
        /// Settings document inside the playlist folder, read by Load and written by Save.
        /// </summary>
        private static readonly string STR_CONFIG_FILENAME = "config.xml";

        /// <summary>
        /// Written into every saved config.xml; Load chooses a time slot loader by comparing the
        /// stored version with 1.0.0, 1.0.1 and 1.0.2.
        /// </summary>
        private static readonly string STR_CONFIG_VERSION = "1.0.2";

        /// <summary>
        /// Playlist folder. An empty value makes Load and Save return false and makes
        /// GetPlaylistCacheFolderName return an empty string.
        /// </summary>
        private string _dirpath = string.Empty;

        private string _name = string.Empty;

        /// <summary>
        /// Stays Guid.Empty when the playlist is built from a folder path alone, until Load reads
        /// root/guid.
        /// </summary>
        private Guid _id = Guid.Empty;

        private PlaylistFuncFilter _funcFilter = PlaylistFuncFilter.NoFuncFilter;

        private TemplateSpecialType _templateSpecialType = TemplateSpecialType.None;

        /// <summary>
        /// Renewed by Save only while ContentChanged is set, so saving an unchanged playlist keeps
        /// the same time.
        /// </summary>
        private DateTime _updatedTime = DateTime.Now;

        /// <summary>
        /// Renewed together with _updatedTime whenever Save sees ContentChanged; snapshots copy it
        /// unchanged.
        /// </summary>
        private Guid _updatedKey = Guid.NewGuid();

        private Component _content;

        /// <summary>
        /// Dirty flag set by the setting properties, AddTimeSlot, RemoveTimeSlot and Update, and
        /// cleared by Save, Load and ReleaseMemoryCachedData.
        /// </summary>
        private bool _contentChanged;

        private bool _isRS232Enabled;

        private string _selectRS232ProtcolName = string.Empty;

        private bool _enableLED;

        private LEDMode _ledMode = LEDMode.ByContent;

        private LEDPlaylistMode _ledPlaylistMode = LEDPlaylistMode.Static;

        private double _ledRandomInterval = 7d;

        private double _ledStaticBlinkInterval = 0.5;

        private bool _ledStaticBlinkEnable;

        /// <summary>
        /// Color text in the form BrushConverter produces; LEDStaticColor converts to and from it.
        /// </summary>
        private string _ledStaticColorText = "#FFFF0000";

        /// <summary>
        /// Ids of the players assigned to this playlist. AddPlayer keeps the list free of
        /// duplicates, and Save writes it as one comma-separated value.
        /// </summary>
        private List<Guid> _player = new List<Guid>();

        private int _volume = 100;

        /// <summary>
        /// Raised only when ContentChanged actually flips, in either direction.
        /// </summary>
        public event EventHandler ContentChangedEvent;

        public event EventHandler ThumbnailChanged;

        /// <summary>
        /// Raised only by the IsLEDEnable and LEDMode setters. Load writes the LED fields directly
        /// and does not raise it.
        /// </summary>
        public event LEDSettingUpdateEventHandler LEDSettingUpdated;

        public event BackupProgressUpdateEventHandler BackupProgressUpdated;

        /// <summary>
        /// The name goes through the Name property, so an over-long name is cut to 100 characters.
        /// Nothing is read from disk here.
        /// </summary>
        public Playlist(Guid id, string name, string dirpath, PlaylistFuncFilter funcFilter, TemplateSpecialType specialType = TemplateSpecialType.None)
        {
            this._id = id;
            this._funcFilter = funcFilter;
            this.Name = name;
            this._dirpath = dirpath;
            this._templateSpecialType = specialType;
        }

        /// <summary>
        /// Leaves the id, name and content empty; Load must be called afterwards to fill them from
        /// config.xml in the folder.
        /// </summary>
        public Playlist(string dirpath)
        {
            this._dirpath = dirpath;
        }

        /// <summary>
        /// Checks for subscribers first, because invoking a delegate field with no handlers would
        /// throw.
        /// </summary>
        private void OnLEDSettingUpdated(bool isEnabled, LEDMode newMode)
        {
            if (LEDSettingUpdated != null)
            {
                this.LEDSettingUpdated(this, new LEDSettingUpdateEventArgs(isEnabled, newMode));
            }
        }

        /// <summary>
        /// Messages default to InProgress; Backup passes Fail or Success only in its final report.
        /// </summary>
        private void OnBackupProgressChanged(string message, BackupStatus status = BackupStatus.InProgress)
        {
            if (BackupProgressUpdated != null)
            {
                this.BackupProgressUpdated(this, new PlaylistBackupEventArgs(status, message));
            }
        }

        /// <summary>
        /// Builds a new playlist in the folder given by path. That folder must already exist,
        /// because .tsk files are copied into it and Save lists it. The time slot, slide and
        /// activity tree is rebuilt with each object's Duplicate method. Every presentation that is
        /// not screen-off gets a fresh Guid: its .tsk file is copied under the new name and
        /// reloaded, so the copy unpacks its own files. The result is saved before it is returned.
        /// </summary>
        public Playlist Duplicate(Guid id, string name, Uri path)
        {
            // The duplicate gets a new id and folder but keeps the function filter, the template
            // special type and volume. LED and RS232 settings are not copied and stay at their defaults.
            Playlist duplicate = new Playlist(id, name, path.LocalPath, this._funcFilter, this._templateSpecialType);
            duplicate.Volume = this.Volume;

            if (this.Content != null)
            {
                //TimeSlot
                for (int tslChildIdx = 0; tslChildIdx < this.Content.ChildCount; tslChildIdx++)
                {
                    TimeSlotSetting tslObj = this.Content.GetChild(tslChildIdx) as TimeSlotSetting;
                    TimeSlotSetting tslDuplicate = tslObj.Duplicate();

                    //Slide
                    if (tslObj.Content != null)
                    {
                        // New containers are created for each level so that the duplicate shares
                        // no child lists with the source tree.
                        Composite slideListDuplicate = new Composite();
                        slideListDuplicate.Attach(duplicate);
                        tslDuplicate.Content = slideListDuplicate;

                        for (int slideChildIdx = 0; slideChildIdx < tslObj.Content.ChildCount; slideChildIdx++)
                        {
                            SlideSetting slideObj = tslObj.Content.GetChild(slideChildIdx) as SlideSetting;
                            SlideSetting slideDuplicate = slideObj.Duplicate();

                            //Activity
                            Composite activityDuplicateList = new Composite();
                            slideListDuplicate.Attach(duplicate);
                            slideDuplicate.Content = activityDuplicateList;

                            for (int activityChildIdx = 0; activityChildIdx < slideObj.Content.ChildCount; activityChildIdx++)
                            {
                                Decorator actObj = slideObj.Content.GetChild(activityChildIdx) as Decorator;

                                Decorator actDuplicate = null;
                                // Only the two known activity kinds can be copied. Any other
                                // Decorator stops the whole duplication with
                                // NotSupportedException.
                                if (actObj is DefaultActivitySetting)
                                {
                                    actDuplicate = ((DefaultActivitySetting)actObj).Duplicate();
                                }
                                else if (actObj is InteractivitySetting)
                                {
                                    actDuplicate = ((InteractivitySetting)actObj).Duplicate();
                                }
                                if (actDuplicate == null)
                                {
                                    throw new NotSupportedException();
                                }

                                //Presentation
                                Presentation pptObj = actObj.Content as Presentation;
                                if (pptObj != null)
                                {
                                    // The screen-off sentinel is shared rather than copied,
                                    // because it has no .tsk file.
                                    if (pptObj.IsScreenOff)
                                    {
                                        actDuplicate.Content = Presentation.ScreenOff;
                                    }
                                    else
                                    {
                                        // When the source .tsk file is missing, no presentation is
                                        // assigned to the copied activity here, and the activity
                                        // is still added.
                                        string srcTskFilePath = Path.Combine(this.DirPath, pptObj.UUID.ToString() + ".tsk");
                                        if (File.Exists(srcTskFilePath))
                                        {
                                            //copy tsk file with a new id
                                            Guid newPptId = Guid.NewGuid();
                                            string targetTskFilePath = Path.Combine(duplicate.DirPath, newPptId.ToString() + ".tsk");
                                            File.Copy(srcTskFilePath, targetTskFilePath, true);

                                            // The cache name handed to LoadUserTask is the string
                                            // of Id.NewFromTime for the duplicate's UpdatedTime,
                                            // not GetPlaylistCacheFolderName as Load uses.
                                            Id cacheId = Id.NewFromTime(duplicate.UpdatedTime);
                                            TaskFileInfo tskInfo = TaskFileInfo.LoadUserTask(targetTskFilePath, cacheId.ToString());
                                            if (tskInfo == null)
                                                continue;

                                            // The new Presentation points at the folder
                                            // LoadUserTask unpacked and carries newPptId, so the
                                            // duplicate's Save looks for <newPptId>.tsk in its own
                                            // folder.
                                            actDuplicate.Content = new Presentation(new Uri(tskInfo.UnzipPath), newPptId, tskInfo.IsEmptyLayout, tskInfo.TemplateSpecialType);
                                        }
                                    }
                                }

                                //Add activity duplicate object
                                activityDuplicateList.Add(actDuplicate);
                            }

                            //Add slide duplicate object
                            slideListDuplicate.Add(slideDuplicate);
                        }

                        //Add time slot duplicate object
                        duplicate.AddTimeSlot(tslDuplicate);
                    }
                }
            }

            // Writes config.xml for the duplicate and deletes any .tsk file in its folder that the
            // copied tree does not reference.
            duplicate.Save();
            return duplicate;
        }

        /// <summary>
        /// 移除 Playlist 內含 Presentation 中無效的檔案
        /// </summary>
        /// <returns>被移除的檔案路徑</returns>
        public IEnumerable<string> RemoveInvalidFile()
        {
            List<string> invalidFileList = new List<string>();
            // Each presentation drops its own invalid files and returns their Uris; the local
            // paths are merged here.
            foreach (var ppt in GetAllPresentation())
            {
                IEnumerable<Uri> tmpList = ppt.RemoveInvalidFile();
                foreach (Uri uri in tmpList)
                    invalidFileList.Add(uri.LocalPath);
            }
            // Distinct reports a file only once, even when several presentations listed it.
            return invalidFileList.Distinct();
        }

        /// <summary>
        /// 先檢查檔案是否存在, 若存在刪檔案
        /// 將所有檔案壓縮後存入備份資料夾
        /// 刪除新增資料夾
        /// </summary>
        /// <param name="backupName">備份檔名</param> 
        /// <param name="backupFolder">備份資料夾O (full path)</param> 
        /// <returns>
        /// return true  => 備份成功
        /// return false => 備份失敗
        /// </returns>
        public bool Backup(string backupName, string backupFolder)
        {
            // Works on a sibling copy of the playlist folder, so the live playlist is only read.
            // For each presentation, the media listed in its unpacked content.xml are copied into
            // UserResource/backup inside the extracted .tsk, content.xml is pointed at those
            // copies, and the .tsk is repacked. The whole copy is then zipped to
            // <backupFolder>/<backupName>.pls. Every failure reports Fail through
            // BackupProgressUpdated and returns false, and the finally block removes the temporary
            // folder in every case.
            LangManager lang = LangManager.GetInstance();

            if (string.IsNullOrEmpty(_dirpath) || !Directory.Exists(_dirpath) )
            {
                OnBackupProgressChanged("Playlist location is missing.", BackupStatus.Fail);
                return false;
            }

            // For example, a playlist folder named P1 is copied next to itself as P1-backup, and
            // the finally block deletes that copy whether or not the backup succeeds.
            string playlistBackupPath = _dirpath + "-backup";
            // Maps each presentation UUID to the absolute media paths found in its content.xml. An
            // entry is created even when nothing is found, so the later loop still extracts and
            // repacks that presentation's .tsk.
            Dictionary<Guid, List<Uri>> backupFileMap = new Dictionary<Guid, List<Uri>>();
            try
            {
                //Copy Playlist to new location
                string errMsg;
                // On failure the error text from the copy is reported as is and nothing has been
                // zipped yet.
                if(!CommonAPIs.CopyAllDirectory(_dirpath, playlistBackupPath, out errMsg, true, true))
                {
                    OnBackupProgressChanged(errMsg, BackupStatus.Fail);
                    return false;
                }

                //get image file path of presentation content
                XNamespace xsiNS = "http://www.w3.org/2001/XMLSchema-instance";
                foreach (Presentation ppt in GetAllPresentation())
                {
                    backupFileMap[ppt.UUID] = new List<Uri>();

                    // Media paths are read from the presentation's current unpacked folder, not
                    // from the .tsk in the copy. A missing folder or content.xml leaves this
                    // presentation's list empty.
                    string presentationPath = ppt.FullPath;
                    if (!Directory.Exists(presentationPath))
                        continue;

                    string contentPath = Path.Combine( presentationPath , "UserResource","content.xml");
                    if (!File.Exists(contentPath))
                        continue;

                    string contentTxt = File.ReadAllText(contentPath, System.Text.Encoding.UTF8);
                    XElement rootElm = XElement.Parse(contentTxt);
                    var eachPlayitemElms = rootElm.Descendants("Playitem");
                    if (eachPlayitemElms == null)
                        continue;

                    foreach (XElement playitemElm in eachPlayitemElms)
                    {
                        XAttribute xsiTypeAttr = playitemElm.Attribute(xsiNS + "type");
                        // Playitems without xsi:type and image playitems are skipped, so only the
                        // other media kinds are gathered for copying.
                        if (xsiTypeAttr == null ||
                            xsiTypeAttr.Value.Equals("ImagePlayitem", StringComparison.OrdinalIgnoreCase))
                            continue;

                        // get file path of any media item
                        XElement fileElm = playitemElm.Element("filepath");
                        if (fileElm == null)
                            continue;

                        //get full path
                        string filePath = (fileElm.Value.StartsWith(".")) ?
                                            presentationPath + fileElm.Value.Substring(1) :
                                            fileElm.Value;
                        backupFileMap[ppt.UUID].Add(new Uri(filePath));
                    }
                }

                //Extract tsk file & copy media file to backup location
                foreach (var filePathPair in backupFileMap)
                {
                    // Presentations with no matching .tsk in the copied folder are skipped without
                    // an error.
                    string taskFilePath = Path.Combine(playlistBackupPath, filePathPair.Key.ToString() + ".tsk");
                    if (!File.Exists(taskFilePath))
                        continue;

                    //extract tsk file
                    string destFolder = Path.Combine(playlistBackupPath, filePathPair.Key.ToString());
                    OnBackupProgressChanged(string.Format(lang.Text("Text.Playlist.ExtractPresentation"), filePathPair.Key.ToString()));
                    // The .tsk is unpacked into a folder named after the presentation id next to
                    // it. The archive itself is deleted once the backup folder is ready, and
                    // rebuilt from that folder further on.
                    bool isOK = CommonAPIs.ExtractZip(new Uri(taskFilePath), new DirectoryInfo(destFolder), out errMsg);
                    if (!isOK)
                    {
                        OnBackupProgressChanged(string.Format(lang.Text("Text.Playlist.ExtractPresentationFail"), filePathPair.Key.ToString()) + " ( " + errMsg + " )", BackupStatus.Fail);
                        return false;
                    }

                    //create backup foldre
                    string backupFolderPath = Path.Combine(playlistBackupPath, filePathPair.Key.ToString(), "UserResource", "backup");
                    // Any existing UserResource/backup folder is removed first, so only the files
                    // copied in this run end up in it.
                    if (Directory.Exists(backupFolderPath))
                        Directory.Delete(backupFolderPath, true);

                    Directory.CreateDirectory(backupFolderPath);
                    File.Delete(taskFilePath);

                    //copy media files to backup floder
                    foreach (Uri eachUri in filePathPair.Value)
                    {
                        string fileName = Path.GetFileName(eachUri.LocalPath);
                        string targetFilePath = Path.Combine(backupFolderPath, fileName);
                        OnBackupProgressChanged(string.Format(lang.Text("Text.Global.CopyFile"), fileName));
                        // Only the file name is kept in the target, which matches the relative
                        // path written into content.xml below. After each copy the thread waits
                        // one second before checking that the target exists, and a missing target
                        // ends the backup with Fail.
                        File.Copy(eachUri.LocalPath, targetFilePath, true);
                        System.Threading.Thread.Sleep(1000);
                        if (!File.Exists(targetFilePath))
                        {
                            OnBackupProgressChanged(string.Format(lang.Text("Text.Global.CopyFileFail"), eachUri.LocalPath), BackupStatus.Fail);
                            return false;
                        }
                    }
                    
                    //update contetn.xml
                    if (filePathPair.Value.Count() > 0)
                    {
                        string contentFilePath = Path.Combine(playlistBackupPath, filePathPair.Key.ToString(), "UserResource", "content.xml");
                        string contentTxt = File.ReadAllText(contentFilePath, System.Text.Encoding.UTF8);
                        XElement rootElm = XElement.Parse(contentTxt);
                        IEnumerable<XElement> fileElms = rootElm.Descendants("filepath");
                        foreach (var fileElm in fileElms)
                        {
                            try
                            {
                                Uri uri = new Uri(fileElm.Value);
                                string savePath = Path.Combine(".", "UserResource", "backup", Path.GetFileName(uri.LocalPath));
                                fileElm.SetValue(savePath);
                            }
                            catch
                            { }
                        }
                        rootElm.Save(contentFilePath);
                    }

                    //compress
                    OnBackupProgressChanged(string.Format(lang.Text("Text.Playlist.CompressPresentation"), filePathPair.Key.ToString()));
                    // The folder is zipped back to the same .tsk path that was deleted above, so
                    // the copied playlist again holds one archive per presentation.
                    if (!CommonAPIs.CreateZip(new Uri(taskFilePath), new DirectoryInfo(Path.Combine(playlistBackupPath, filePathPair.Key.ToString())), out errMsg))
                    {
                        OnBackupProgressChanged(string.Format(lang.Text("Text.Playlist.CompressPresentationFail"), filePathPair.Key.ToString()) + " ( " + errMsg + " )", BackupStatus.Fail);
                        return false;
                    }

                    //remove subdirectory
                    Directory.Delete(Path.Combine(playlistBackupPath, filePathPair.Key.ToString()), true);
                }
                //End - for

                OnBackupProgressChanged(lang.Text("Text.Playlist.CompressAll"));
                //compress playlist
                string backupFilePath = Path.Combine(backupFolder, backupName + ".pls");
                if (!CommonAPIs.CreateZip(new Uri( backupFilePath), new DirectoryInfo(playlistBackupPath),out errMsg))
                {
                    OnBackupProgressChanged(errMsg, BackupStatus.Fail);
                    return false;
                }

                //remove folder
                Directory.Delete(playlistBackupPath, true);
                OnBackupProgressChanged(backupFilePath, BackupStatus.Success);
            }
            catch (Exception ex)
            {
                OnBackupProgressChanged(ex.Message, BackupStatus.Fail);
                return false;
            }
            finally
            {
                if (Directory.Exists(playlistBackupPath))
                    Directory.Delete(playlistBackupPath, true);

                // Clearing only releases the gathered lists and does not affect any file.
                if (backupFileMap.Count() > 0)
                {
                    foreach (List<Uri> eachList in backupFileMap.Values)
                        eachList.Clear();
                    backupFileMap.Clear();
                }   
            }

            return true;
        }

        /// <summary>
        /// 更新 Playlist 內含 Presentation 中的實際檔案檔頭存取時間
        /// </summary>
        /// <returns>不為null：更新失敗的string</returns>
        public IEnumerable<string> UpdateFileModifyTime()
        {
            // Collects the paths that a presentation could not update and returns them without
            // duplicates. Save calls this on every save and ignores the result.
            List<string> errorFileList = new List<string>();
            foreach (var ppt in GetAllPresentation())
            {
                IEnumerable<Uri> tmpList = ppt.UpdateFileModifyTime();
                foreach (Uri uri in tmpList)
                    errorFileList.Add(uri.LocalPath);
            }
            return errorFileList.Distinct();
        }

        /// <summary>
        /// 取得該播放裡面第一個投影片內容
        /// </summary>
        /// <returns></returns>
        public Presentation GetFirstPresentation()
        {
            // Walks time slots, then slides, then activities in child order and returns the first
            // activity content that is a Presentation; the screen-off sentinel counts here.
            // Returns null when no activity holds one.
            Presentation ppt = null;

            List<TimeSlotSetting> allTimeSlot = Component.GetComponentList<TimeSlotSetting>(Content);
            foreach (TimeSlotSetting timeSlot in allTimeSlot)
            {
                List<SlideSetting> allSlide = Component.GetComponentList<SlideSetting>(timeSlot.Content);
                foreach (SlideSetting slide in allSlide)
                {
                    List<Decorator> allActivity = Component.GetComponentList<Decorator>(slide.Content);
                    foreach (Decorator decorator in allActivity)
                    {
                        Presentation act = decorator.Content as Presentation;
                        if (act != null)
                        {
                            ppt = act;
                            return ppt;
                        }
                    }
                }
            }

            return ppt;
        }

        /// <summary>
        /// 取得該播放裡面所有的投影片內容
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Presentation> GetAllPresentation()
        {
            // Uses the same walk as GetFirstPresentation but gathers every match in order. A
            // presentation used by several activities appears once per activity, and screen-off
            // sentinels are included.
            List<Presentation> pptList = new List<Presentation>();

            List<TimeSlotSetting> allTimeSlot = Component.GetComponentList<TimeSlotSetting>(Content);
            foreach (TimeSlotSetting timeSlot in allTimeSlot)
            {
                List<SlideSetting> allSlide = Component.GetComponentList<SlideSetting>(timeSlot.Content);
                foreach (SlideSetting slide in allSlide)
                {
                    List<Decorator> allActivity = Component.GetComponentList<Decorator>(slide.Content);
                    foreach (Decorator decorator in allActivity)
                    {
                        Presentation act = decorator.Content as Presentation;
                        if (act != null)
                            pptList.Add(act);
                    }
                }
            }

            return pptList;
        }

        public string DirPath
        {
            get {
                return this._dirpath;
            }
        }
        
        public Guid GUID
        {
            get {
                return this._id;
            }
        }

        public TemplateSpecialType TemplateSpecialType
        {
            get
            {
                return this._templateSpecialType;
            }
            set
            {
                this._templateSpecialType = value;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // A name over 100 characters keeps its first 100; for example, a 120-character
                // name is stored as characters 0 to 99. Setting the name does not touch
                // ContentChanged.
                string tmpName = value;
                if (tmpName.Length > MAX_PLAYLIST_NAME_LENGTH)
                    tmpName = tmpName.Substring(0, MAX_PLAYLIST_NAME_LENGTH);
                _name = tmpName;
            }
        }

        /// <summary>
        /// Written only by Save, Load and the snapshot copy; the private setter lets
        /// _get_content_snapshoot carry the source's value over.
        /// </summary>
        public DateTime UpdatedTime
        {
            get
            {
                return this._updatedTime;
            }
            private set
            {
                this._updatedTime = value;
            }
        }

        public Guid UpdatedKey
        {
            get
            {
                return this._updatedKey;
            }
            private set
            {
                this._updatedKey = value;
            }
        }

        public Component Content
        {
            get
            {
                return this._content;
            }
            // Replacing the content detaches the playlist from the old component but does not
            // attach it to the new one; _addTimeSlot attaches the root it creates. Assigning the
            // same instance again does nothing, and assigning content does not set ContentChanged.
            set
            {
                if(this._content != value)
                {
                    if (this._content != null)
                    {
                        this._content.Detach(this);
                    }
                    this._content = value;
                }
            }
        }

        public System.Drawing.Image Thumbnail
        {
            get
            {
                System.Drawing.Image img = null;
                // The thumbnail comes from the root content, so it is null until a first time slot
                // has been added.
                if(this.Content != null)
                {
                    img = this.Content.Thumbnail;
                }
                return img;
            }
        }

        public ReadOnlyCollection<Guid> PlayersID
        {
            get
            {
                // Wraps the live list, so later AddPlayer or RemovePlayer calls show through a
                // collection returned earlier.
                return new ReadOnlyCollection<Guid>(this._player);
            }
        }

        public bool ContentChanged
        {
            get
            {
                return this._contentChanged;
            }
            private set
            {
                // Raises ContentChangedEvent only when the value really changes, so a series of
                // edits before a save notifies only once.
                if(this._contentChanged != value)
                {
                    this._contentChanged = value;
                    if(this.ContentChangedEvent != null)
                    {
                        this.ContentChangedEvent(this, new EventArgs());
                    }
                }
            }
        }

        public string SelectedRS232ProtcolName
        {
            get
            {
                return _selectRS232ProtcolName;
            }
            set
            {
                // Unlike the other setters, this one marks the playlist changed even when the same
                // name is assigned again.
                _selectRS232ProtcolName = value;
                ContentChanged = true;
            }
        }

        public bool IsRS232Enable
        {
            get
            {
                return _isRS232Enabled;
            }
            set
            {
                if(_isRS232Enabled!=value)
                {
                    _isRS232Enabled = value;
                    ContentChanged = true;
                }
            }
        }

        public bool IsLEDEnable
        {
            get
            {
                return _enableLED;
            }
            set
            {
                // Raises LEDSettingUpdated with the current mode after ContentChanged has been
                // set.
                if (_enableLED != value)
                {
                    _enableLED = value;
                    ContentChanged = true;
                    OnLEDSettingUpdated(_enableLED, _ledMode);
                }
            }
        }

        public LEDMode LEDMode
        {
            get
            {
                return _ledMode;
            }
            set
            {
                // A new mode raises LEDSettingUpdated with the current enabled state.
                if (_ledMode != value)
                {
                    _ledMode = value;
                    ContentChanged = true;
                    OnLEDSettingUpdated(_enableLED, _ledMode);
                }
            }
        }

        public LEDPlaylistMode LEDPlaylistMode
        {
            get
            {
                return _ledPlaylistMode;
            }
            set
            {
                if (_ledPlaylistMode != value)
                {
                    _ledPlaylistMode = value;
                    ContentChanged = true;
                }
            }
        }
        
        /// <summary>
        /// Saved only while LEDPlaylistMode is Random, and Load reads it back only in that mode.
        /// </summary>
        public double LEDRandomInterval
        {
            get
            {
                return _ledRandomInterval;
            }
            set
            {
                if (_ledRandomInterval != value)
                {
                    _ledRandomInterval = value;
                    ContentChanged = true;
                }
            }
        }

        /// <summary>
        /// Like the color and the blink flag, saved and loaded only while LEDPlaylistMode is
        /// Static.
        /// </summary>
        public double LEDStaticBlinkInterval
        {
            get
            {
                return _ledStaticBlinkInterval;
            }
            set
            {
                if (_ledStaticBlinkInterval != value)
                {
                    _ledStaticBlinkInterval = value;
                    ContentChanged = true;
                }
            }
        }

        public bool LEDStaticBlinkEnable
        {
            get
            {
                return _ledStaticBlinkEnable;
            }
            set
            {
                if (_ledStaticBlinkEnable != value)
                {
                    _ledStaticBlinkEnable = value;
                    ContentChanged = true;
                }
            }
        }


        public string LEDStaticColorText
        {
            get
            {
                return _ledStaticColorText;
            }
        }

        public System.Windows.Media.Brush LEDStaticColor
        {
            get
            {
                // Builds a new brush from the stored text on every read; the result is null when
                // the converter does not yield a SolidColorBrush.
                System.Windows.Media.BrushConverter convert = new System.Windows.Media.BrushConverter();
                return convert.ConvertFromString(_ledStaticColorText) as System.Windows.Media.SolidColorBrush;
            }
            set
            {
                System.Windows.Media.BrushConverter convert = new System.Windows.Media.BrushConverter();
                string tmp = convert.ConvertToString(value);

                // The brush is turned back into text and compared without regard to case, so
                // assigning an equal color leaves ContentChanged alone.
                if (!_ledStaticColorText.Equals(tmp,StringComparison.OrdinalIgnoreCase))
                {
                    _ledStaticColorText = tmp;
                    ContentChanged = true;
                }
            }
        }

        public int Volume
        {
            get
            {
                return _volume;
            }
            set
            {
                // Values outside 0 to 100 are ignored and the current volume stays. An accepted
                // value always sets ContentChanged, even when it equals the current one.
                if (value >= 0 && value <= MAX_PLAYLIST_NAME_LENGTH)
                {
                    _volume = value;
                    ContentChanged = true;
                }
            }
        }

        public PlaylistFuncFilter FuncFilter
        {
            get
            {
                return this._funcFilter;
            }
        }
        
        /// <summary>
        /// Releases the cached data of the whole tree and clears ContentChanged, so a following
        /// Save keeps the existing UpdatedTime and UpdatedKey.
        /// </summary>
        public void ReleaseMemoryCachedData()
        {
            if (this.Content != null)
            {
                this.Content.ReleaseCache();
            }
            this.ContentChanged = false;
        }
        
        public override void Update(Subject theChangedSubject, object param)
        {
            IPresentationDataChanged desc = param as IPresentationDataChanged;
            // Thumbnail notifications only raise ThumbnailChanged and do not mark the playlist
            // changed. Every other notification sets ContentChanged, including one whose param is
            // not an IPresentationDataChanged.
            if (desc != null && desc.ChangedType == ChangedType.Thumbnail)
            {
                if (this.ThumbnailChanged != null)
                {
                    this.ThumbnailChanged(this, new EventArgs());
                }
                return;
            }
            this.ContentChanged = true;
        }

        public bool Delete(bool removeCacheOnly=false)
        {
            try
            {
                // The cache folder is removed first because its name comes from the playlist
                // folder's creation time, which can no longer be read once that folder is gone.
                // Any exception makes the method return false, possibly after the cache is already
                // deleted.
                string cacheFolderPath = Path.Combine(ZennoLix.Sign.Manager.Settings.GetInstance().DataDir, TaskFileInfo.STR_UNZIP_DIR, TaskFileInfo.STR_USERUNZIP,this.GetPlaylistCacheFolderName());
                if(Directory.Exists(cacheFolderPath))
                    Directory.Delete(cacheFolderPath,true);

                if(!removeCacheOnly)
                    Directory.Delete(this.DirPath, true);

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reads config.xml and replaces the in-memory state. version, guid, name, updatedTime,
        /// updatedKey and player are required; volume, RS232, Lightbar, TemplateSpecialType and
        /// FuncFilter are optional and keep their current values when absent. Any exception, such
        /// as a malformed guid or date, gives false, and fields set before that point stay changed.
        /// </summary>
        public bool Load()
        {
            CultureInfo culture = CultureInfo.InvariantCulture;

            if (this._dirpath == string.Empty) return false;

            string configFilePath = Path.Combine(this._dirpath, Playlist.STR_CONFIG_FILENAME);
            if (!File.Exists(configFilePath)) return false;

            try
            {
                XmlDocument xdoc = new XmlDocument();
                xdoc.Load(configFilePath);

                XmlNode xnode = null;

                if ((xnode = xdoc.SelectSingleNode("root/version")) == null) return false;
                var version = xnode.InnerText;

                if ((xnode = xdoc.SelectSingleNode("root/guid")) == null) return false;
                this._id = new Guid( xnode.InnerText);

                if ((xnode = xdoc.SelectSingleNode("root/name")) == null) return false;
                this.Name = xnode.InnerText;

                if ((xnode = xdoc.SelectSingleNode("root/updatedTime")) == null) return false;
                // Parsed with the invariant culture, matching the "o" round-trip format Save
                // writes.
                this._updatedTime = Convert.ToDateTime(xnode.InnerText, culture);

                if ((xnode = xdoc.SelectSingleNode("root/updatedKey")) == null) return false;
                this._updatedKey = new Guid(xnode.InnerText);

                if ((xnode = xdoc.SelectSingleNode("root/player")) == null) return false;
                this._player.Clear();
                // An empty player element splits into one empty string, which TryParse rejects, so
                // the list ends up empty. Any other unparsable entry is skipped as well.
                foreach (var s in xnode.InnerText.Split(new char[] { ',' }))
                {
                    Guid tmp;
                    if(Guid.TryParse(s, out tmp))
                        this._player.Add(tmp);
                }

                //Volume
                if ((xnode = xdoc.SelectSingleNode("root/volume")) != null)
                    Volume = Convert.ToInt32(xnode.InnerText);

                //RS232
                if ((xnode = xdoc.SelectSingleNode("root/RS232Enable")) != null)
                    IsRS232Enable = Convert.ToBoolean( xnode.InnerText);
                // Volume, the RS232 flag and the protocol are set through their properties, which
                // mark the playlist changed; Load clears that flag once the tree is built.
                if ((xnode = xdoc.SelectSingleNode("root/LastRS232Protocol")) != null)
                    SelectedRS232ProtcolName = xnode.InnerText;
                
                //LED
                if ((xnode = xdoc.SelectSingleNode("root/Lightbar")) != null)
                {
                    //enable and mode
                    if (xnode.Attributes["mode"] != null)
                        _ledMode = (LEDMode)Enum.Parse(typeof(LEDMode), xnode.Attributes["mode"].Value);
                    // LED values go straight into the fields, so loading raises no
                    // LEDSettingUpdated and does not mark the playlist changed. An unknown mode
                    // name makes Enum.Parse throw, and Load returns false.
                    if (xnode.Attributes["enabled"] != null)
                        _enableLED = Convert.ToBoolean(xnode.Attributes["enabled"].Value);
                    // xnode is reused for the ByPlaylist child element. Its attributes are read
                    // only for the playlist mode just loaded, which matches what Save writes.
                    if ((xnode = xnode.SelectSingleNode(LEDMode.ByPlaylist.ToString())) != null)
                    {
                        //playlist mode and paramter
                        if (xnode.Attributes["type"] != null)
                            _ledPlaylistMode = (LEDPlaylistMode)Enum.Parse(typeof(LEDPlaylistMode), xnode.Attributes["type"].Value);

                        if (LEDPlaylistMode == LEDPlaylistMode.Random)
                        {
                            if (xnode.Attributes["interval"] != null)
                                _ledRandomInterval = Convert.ToDouble(xnode.Attributes["interval"].Value);
                        }
                        else if (LEDPlaylistMode == LEDPlaylistMode.Static)
                        {
                            if (xnode.Attributes["color"] != null)
                                _ledStaticColorText = xnode.Attributes["color"].Value;

                            if (xnode.Attributes["blinkEnable"] != null)
                                _ledStaticBlinkEnable = Convert.ToBoolean(xnode.Attributes["blinkEnable"].Value);

                            if (xnode.Attributes["blinkInterval"] != null)
                                _ledStaticBlinkInterval = Convert.ToDouble(xnode.Attributes["blinkInterval"].Value);
                        }
                    }
                }

                // An unknown name makes Enum.Parse throw, and Load then returns false.
                if ((xnode = xdoc.SelectSingleNode("root/TemplateSpecialType")) != null)
                {
                    this.TemplateSpecialType = (TemplateSpecialType)Enum.Parse(
                        typeof(TemplateSpecialType),
                        xnode.InnerText);
                }

                if ((xnode = xdoc.SelectSingleNode("root/FuncFilter")) != null)
                    _funcFilter = new PlaylistFuncFilter(xnode.InnerText);

                XmlNodeList xtimeslots = xdoc.SelectNodes("root/timeslot");
                // Clearing Content detaches the playlist from any previous tree, so the time slots
                // are rebuilt from scratch through AddTimeSlot.
                this.Content = null;
                foreach (XmlNode xnode_timeslot in xtimeslots)
                {
                    TimeSlotSetting tmp_timesetting = new TimeSlotSetting();
                    // If a time slot's own settings fail to load, Load returns false. A failure
                    // inside its content only drops that one time slot.
                    if (!tmp_timesetting.Load(xnode_timeslot, culture, version)) return false;

                    bool isAdd = false;
                    // The version selects the layout. 1.0.0 stores one presentation directly in
                    // the time slot, 1.0.1 stores a list of slides with one presentation each, and
                    // 1.0.2 stores slides that hold typed activities. Any other version loads no
                    // time slots.
                    if (version == "1.0.0")
                    {
                        isAdd = this._loadTimeSlotContentVer100(ref tmp_timesetting, xnode_timeslot, culture, version);
                    }
                    else if (version == "1.0.1")
                    {
                        isAdd = this._loadTimeSlotContentVer101(ref tmp_timesetting, xnode_timeslot, culture, version);
                    }
                    else if (version == "1.0.2")
                    {
                        isAdd = this._loadTimeSlotContentVer102(ref tmp_timesetting, xnode_timeslot, culture, version);
                    }

                    if (isAdd)
                    {
                        this.AddTimeSlot(tmp_timesetting);
                    }
                }

                // Cleared last, because AddTimeSlot and the property setters above mark the
                // playlist changed while loading.
                this.ContentChanged = false;

                return true;
            }
            catch (Exception) { return false;  }
        }

        /// <summary>
        /// Wraps the single presentation of a 1.0.0 time slot into one default activity inside one
        /// slide, so older files get the same three-level tree as newer ones.
        /// </summary>
        private bool _loadTimeSlotContentVer100(ref TimeSlotSetting timesetting, XmlNode xnode_timeslot, CultureInfo culture, string version)
        {
            Presentation ppt = null;
            // A missing or unloadable presentation makes Load skip this time slot.
            if(!_loadPresentation(out ppt, xnode_timeslot, culture, version)==true) return false;

            var activity = new DefaultActivitySetting();
            activity.Content = ppt;

            Composite activityList = new Composite();
            activityList.Attach(this);
            activityList.Add(activity);

            Composite slidesList = new Composite();
            slidesList.Attach(this);
            slidesList.Add(new SlideSetting { Content = activityList});

            timesetting.Content = slidesList;
            return true;
        }
        
        /// <summary>
        /// Each 1.0.1 slide holds its presentation directly; it is wrapped in a default activity
        /// with DUR_DEFAULT as its duration. One bad slide drops the whole time slot.
        /// </summary>
        private bool _loadTimeSlotContentVer101(ref TimeSlotSetting timesetting, XmlNode xnode_timeslot, CultureInfo culture, string version)
        {
            XmlNode xslides = xnode_timeslot.SelectSingleNode("content");
            if (xslides == null) return false;

            XmlNodeList xslides_list = xslides.SelectNodes("slide");
            Composite slidesList = new Composite();
            slidesList.Attach(this);

            foreach (XmlNode xslide in xslides_list)
            {
                Presentation ppt=null;
                if(!_loadPresentation(out ppt, xslide, culture, version)==true) return false;

                DefaultActivitySetting tmp_activity = new DefaultActivitySetting();
                tmp_activity.Duration = DefaultActivitySetting.DUR_DEFAULT;
                tmp_activity.Content = ppt;

                Composite activityList = new Composite();
                activityList.Attach(this);
                activityList.Add(tmp_activity);

                var tmp_slide = new SlideSetting();
                tmp_slide.Content = activityList;
                // The slide's own settings are read after its content is assigned.
                tmp_slide.Load(xslide, culture, version);

                slidesList.Add(tmp_slide);
            }

            timesetting.Content = slidesList;
            return true;
        }

        /// <summary>
        /// Reads a 1.0.2 time slot, whose slide elements hold activity elements typed default or
        /// interactivity. A missing content element, an unloadable presentation or an unknown type
        /// drops the whole time slot. A missing type attribute throws, and Load returns false.
        /// </summary>
        private bool _loadTimeSlotContentVer102(ref TimeSlotSetting timesetting, XmlNode xnode_timeslot, CultureInfo culture, string version)
        {
            XmlNode xslides = xnode_timeslot.SelectSingleNode("content");
            if (xslides == null) return false;

            XmlNodeList xslides_list = xslides.SelectNodes("slide");
            Composite slidesList = new Composite();
            slidesList.Attach(this);

            foreach (XmlNode xslide in xslides_list)
            {
                //Slide
                SlideSetting tmp_slide = new SlideSetting();                
                tmp_slide.Load(xslide, culture, version);

                Composite activityList = new Composite();
                activityList.Attach(this);

                //Activity
                XmlNodeList xactivities = xslide.SelectNodes("activity");
                foreach (XmlNode xactivity in xactivities)
                {
                    Presentation ppt = null;
                    if (!_loadPresentation(out ppt, xactivity, culture, version) == true) return false;

                    string activityType = xactivity.Attributes["type"].Value;
                    Decorator tmp_activity = null;

                    if (activityType == "default")
                    {
                        tmp_activity = new DefaultActivitySetting();
                    }
                    else if (activityType == "interactivity")
                    {
                        tmp_activity = new InteractivitySetting();
                    }

                    if (tmp_activity == null) return false;

                    // Each activity is attached to the playlist and loads its own settings before
                    // its presentation is assigned.
                    tmp_activity.Attach(this);
                    tmp_activity.Load(xactivity, culture, version);
                    tmp_activity.Content = ppt;

                    activityList.Add(tmp_activity);
                }

                tmp_slide.Content = activityList;

                slidesList.Add(tmp_slide);
            }

            timesetting.Content = slidesList;
            return true;
        }

        /// <summary>
        /// Reads the presentation child of the given node. The screen-off marker gives the shared
        /// sentinel; any other text must be a Guid that names an existing &lt;guid&gt;.tsk in the
        /// playlist folder. The archive is unpacked through LoadUserTask under the playlist's cache
        /// name, so this fails while the id is still empty. On false, out_presentation stays null.
        /// </summary>
        private bool _loadPresentation(out Presentation out_presentation, XmlNode root, CultureInfo culture, string version)
        {
            out_presentation = null;

            XmlNode pptNode = root.SelectSingleNode("presentation");
            if (pptNode == null) return false;

            if (pptNode.InnerText == Presentation.STR_SCREENOFF)
            {
                out_presentation = Presentation.ScreenOff;
            }
            else
            {
                var pptFile = Path.Combine(this._dirpath, pptNode.InnerText + ".tsk");
                if (!File.Exists(pptFile)) return false;

                var pptFolder = Guid.Empty;
                if (!Guid.TryParse(pptNode.InnerText, out pptFolder))  return false;

                string cacheName = this.GetPlaylistCacheFolderName();
                if (string.IsNullOrEmpty(cacheName)) return false;
                
                TaskFileInfo tskInfo = TaskFileInfo.LoadUserTask(pptFile, cacheName);
                if(tskInfo==null) return false;

                out_presentation = new Presentation(new Uri(tskInfo.UnzipPath), pptFolder, tskInfo.IsEmptyLayout, tskInfo.TemplateSpecialType);
            }

            return true;
        }

        /// <summary>
        /// Saves under locksave and then deep-copies the tree, so the copy matches what is on disk.
        /// Save returns false only for an empty folder path, which gives null here; exceptions from
        /// Save pass through. Each read saves again and builds a new copy.
        /// </summary>
        public Playlist ContentSnapshoot
        {
            get {
                lock (locksave)
                {
                    if (this.Save())
                    {
                        return _get_content_snapshoot();
                    }
                    else
                    {
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Copies the settings through the public setters, so the copy's ContentChanged ends up
        /// true and it raises its own events. It shares GUID and DirPath with the source. Time
        /// slots, slides and activities are cloned, every presentation except the screen-off
        /// sentinel is cloned too, and no files are copied.
        /// </summary>
        private Playlist _get_content_snapshoot()
        {
            //deep copy
            Playlist snapshoot = new Playlist(this.GUID, this.Name, this.DirPath, this._funcFilter);

            //lightbar
            snapshoot.LEDMode = this.LEDMode;
            snapshoot.IsLEDEnable = this.IsLEDEnable;
            snapshoot.LEDPlaylistMode = this.LEDPlaylistMode;
            snapshoot.LEDRandomInterval = this.LEDRandomInterval;
            snapshoot.LEDStaticBlinkEnable = this.LEDStaticBlinkEnable;
            snapshoot.LEDStaticBlinkInterval = this.LEDStaticBlinkInterval;
            snapshoot.LEDStaticColor = this.LEDStaticColor;

            //other
            snapshoot.UpdatedTime = this.UpdatedTime;
            snapshoot.UpdatedKey = this.UpdatedKey;

            foreach (Guid id in this.PlayersID)
            {
                snapshoot.AddPlayer(id); 
            }
            
            snapshoot.Volume = this.Volume;
            snapshoot.IsRS232Enable = this.IsRS232Enable;
            snapshoot.SelectedRS232ProtcolName = this.SelectedRS232ProtcolName;
            snapshoot.TemplateSpecialType = this.TemplateSpecialType;
            
            if (this.Content != null)
            {
                //TimeSlot
                for (int tslChildIdx = 0; tslChildIdx < this.Content.ChildCount; tslChildIdx++)
                {
                    TimeSlotSetting tslObj = this.Content.GetChild(tslChildIdx) as TimeSlotSetting;
                    TimeSlotSetting tslSnapshoot = tslObj.Clone() as TimeSlotSetting;

                    //Slide
                    if (tslObj.Content != null)
                    {
                        Composite slideListSnapshoot = new Composite();
                        slideListSnapshoot.Attach(snapshoot);
                        tslSnapshoot.Content = slideListSnapshoot;

                        for (int slideChildIdx = 0; slideChildIdx < tslObj.Content.ChildCount; slideChildIdx++)
                        {
                            SlideSetting slideObj = tslObj.Content.GetChild(slideChildIdx) as SlideSetting;
                            SlideSetting slideSnapshoot = slideObj.Clone() as SlideSetting;
                            
                            //Activity
                            Composite activitySnapshootList = new Composite();
                            slideListSnapshoot.Attach(snapshoot);
                            slideSnapshoot.Content = activitySnapshootList;

                            for (int activityChildIdx = 0; activityChildIdx < slideObj.Content.ChildCount; activityChildIdx++)
                            {
                                Decorator actObj = slideObj.Content.GetChild(activityChildIdx) as Decorator;

                                Decorator actSnapShoot=null;
                                if (actObj is DefaultActivitySetting)
                                {
                                    actSnapShoot = ((DefaultActivitySetting)actObj).Clone() as DefaultActivitySetting;
                                }
                                else if (actObj is InteractivitySetting)
                                {
                                    actSnapShoot = ((InteractivitySetting)actObj).Clone() as InteractivitySetting;
                                }
                                if (actSnapShoot == null)
                                {
                                    throw new NotSupportedException();
                                }

                                //Presentation
                                Presentation pptObj = actObj.Content as Presentation;
                                if (pptObj != null)
                                {
                                    actSnapShoot.Content = pptObj.IsScreenOff ?
                                        Presentation.ScreenOff :
                                        pptObj.Clone() as Presentation;
                                }
                                                
                                //Add activity clone object
                                activitySnapshootList.Add(actSnapShoot);
                            }

                            //Add slide clone object
                            slideListSnapshoot.Add(slideSnapshoot);
                        }

                        //Add time solt clone object
                        snapshoot.AddTimeSlot(tslSnapshoot);
                    }
                }
            }  

            return snapshoot;
        }

        /// <summary>
        /// Writes config.xml from the current state and returns true; it returns false only when no
        /// folder is set. A playlist marked changed gets a new UpdatedTime and UpdatedKey first.
        /// Changed or missing presentation archives are rebuilt on background tasks that Save does
        /// not wait for, so a .tsk can still be in progress when it returns. Every .tsk in the
        /// folder that the tree does not reference is deleted together with its unpacked cache.
        /// </summary>
        public bool Save()
        {
            if (this._dirpath == string.Empty) return false;

            CultureInfo culture = CultureInfo.InvariantCulture;

            if (ContentChanged)
            {
                this._updatedTime = DateTime.Now;
                this._updatedKey = Guid.NewGuid();
            }
            // Touches the media files of all presentations before writing; paths that could not be
            // updated are ignored here.
            UpdateFileModifyTime();
            // The flag is cleared before any writing, so an exception later in Save still leaves
            // it false.
            ContentChanged = false;

            XmlDocument xdoc = new XmlDocument();
            // Starts from a root that holds only the version, so every saved file states 1.0.2 and
            // is read back through _loadTimeSlotContentVer102.
            string s = "<root>\r\n                                    <version>" + STR_CONFIG_VERSION + "</version>\r\n                            </root>";
            xdoc.LoadXml(s);

            System.Xml.XmlNode xroot = xdoc.SelectSingleNode("root");
            XmlNode xnode = null;

            //ID
            xnode = xdoc.CreateElement("guid");
            xnode.InnerText = this._id.ToString();
            xroot.AppendChild(xnode);

            //Name
            xnode = xdoc.CreateElement("name");
            // Stored as CDATA so names containing markup characters come back unchanged through
            // InnerText on load.
            xnode.AppendChild(xdoc.CreateCDataSection(this.Name));
            xroot.AppendChild(xnode);

            //Time
            xnode = xdoc.CreateElement("updatedTime");
            // "o" is the round-trip format, which Load parses with the invariant culture.
            xnode.InnerText = this._updatedTime.ToString("o", culture);
            xroot.AppendChild(xnode);

            //Key
            xnode = xdoc.CreateElement("updatedKey");
            xnode.InnerText = this._updatedKey.ToString() ;
            xroot.AppendChild(xnode);

            //Player
            xnode = xdoc.CreateElement("player");
            xnode.InnerText = string.Join(",", this._player);
            xroot.AppendChild(xnode);

            xnode = xdoc.CreateElement("volume");
            xnode.InnerText = _volume.ToString();
            xroot.AppendChild(xnode);

            xnode = xdoc.CreateElement("RS232Enable");
            xnode.InnerText = _isRS232Enabled.ToString();
            xroot.AppendChild(xnode);

            xnode = xdoc.CreateElement("LastRS232Protocol");
            xnode.InnerText = _selectRS232ProtcolName;
            xroot.AppendChild(xnode);

            xnode = xdoc.CreateElement("Lightbar");
            var lightbarxE = xnode as XmlElement;
            lightbarxE.SetAttribute("enabled", this._enableLED.ToString());
            lightbarxE.SetAttribute("mode", this._ledMode.ToString());
            // The ByPlaylist child is always written, but only with the attributes of the current
            // playlist mode. In Random mode, for example, only type and interval are stored, so a
            // new instance loading the file keeps its default static color.
            var lightbarPlaylistxE = xdoc.CreateElement(LEDMode.ByPlaylist.ToString());
            var lightbarPlaylistModexE = lightbarPlaylistxE as XmlElement;
            lightbarPlaylistModexE.SetAttribute("type", this._ledPlaylistMode.ToString());

            if (_ledPlaylistMode == LEDPlaylistMode.Random)
            {
                lightbarPlaylistModexE.SetAttribute("interval", _ledRandomInterval.ToString());
            }
            else if (_ledPlaylistMode == LEDPlaylistMode.Static)
            {
                lightbarPlaylistModexE.SetAttribute("color", this._ledStaticColorText);
                lightbarPlaylistModexE.SetAttribute("blinkEnable", this._ledStaticBlinkEnable.ToString());
                lightbarPlaylistModexE.SetAttribute("blinkInterval", this._ledStaticBlinkInterval.ToString());
            }
            lightbarxE.AppendChild(lightbarPlaylistxE);
            xroot.AppendChild(xnode);

            //Filter
            xnode = xdoc.CreateElement("FuncFilter");
            xnode.InnerText = _funcFilter.FuncFilterType.ToString();
            xroot.AppendChild(xnode);

            xnode = xdoc.CreateElement("TemplateSpecialType");
            xnode.InnerText = this.TemplateSpecialType.ToString();
            xroot.AppendChild(xnode);

            // Collects the UUIDs of every presentation that is not screen-off as the tree is
            // written; .tsk files not in this list are deleted afterwards.
            List<Guid> oldTask = new List<Guid>();

            //Timeslot
            if (this.Content != null)
            {
                //TimeSlot List
                for (int idx = 0; idx < this.Content.ChildCount; idx++)
                {
                    //TimeSlot Element
                    TimeSlotSetting obj = this.Content.GetChild(idx) as TimeSlotSetting;
                    XmlElement tslxE = xdoc.CreateElement("timeslot");
                    obj.Save(xdoc, tslxE, culture);

                    //TimeSlot Content Element
                    Component timeslot_content = obj.Content;
                    // The content element is attached before it is filled. _saveTimeSlotContent
                    // appends the slide elements to it and records the presentations they
                    // reference.
                    xnode = xdoc.CreateElement("content");
                    tslxE.AppendChild(xnode);

                    //TimeSlot Content Detail(Slide->Activity->Presentation)      
                    this._saveTimeSlotContent(ref oldTask, timeslot_content, xdoc, xnode, culture);
                    

                    //Bind TimeSlot Element
                    xroot.AppendChild(tslxE);
                }
            }

            //remove unused tsk file for older expansion
            List<string> deleteFileList = new List<string>();
            // Each .tsk file name is read as a Guid. Files whose Guid no activity references any
            // more are scheduled for deletion together with their unpacked cache.
            foreach (string tskFilePath in Directory.GetFiles(_dirpath, "*.tsk"))
            {
                //set file path
                Guid tskGuid = new Guid(Path.GetFileNameWithoutExtension(tskFilePath));
                if (!oldTask.Contains(tskGuid))
                    deleteFileList.Add(tskFilePath);
            }

            if (deleteFileList.Count>0)
            {
                foreach (string filePath in deleteFileList)
                {
                    try
                    {
                        // The cache folder is resolved before the file is deleted, because its
                        // name depends on the file's creation time. A failure on one file is
                        // ignored so the remaining files and config.xml are still handled.
                        string cacheFolderPath = GetUserUnzipCacheFolder(filePath);
                        if (Directory.Exists(cacheFolderPath))
                            Directory.Delete(cacheFolderPath, true);

                        File.Delete(filePath);
                    }
                    catch
                    { }
                }
            }
            
            string configFilePath = Path.Combine(this._dirpath, Playlist.STR_CONFIG_FILENAME);
            // config.xml is written last, after the unreferenced archives have been removed.
            xdoc.Save(configFilePath);

            return true;
        }

        /// <summary>
        /// Recurses through Composite containers until it reaches SlideSetting children. Each slide
        /// becomes a slide element with one activity element per child, typed default or
        /// interactivity. Other components are ignored, and an activity of any other kind throws
        /// NotSupportedException.
        /// </summary>
        private void _saveTimeSlotContent(ref List<Guid> listTsk, Component obj, XmlDocument xmldoc, XmlNode root, CultureInfo culture)
        {
            if (obj is Composite)
            {
                for (int idx = 0; idx < obj.ChildCount; idx++)
                {
                    Component child = obj.GetChild(idx);
                    this._saveTimeSlotContent(ref listTsk, child, xmldoc, root, culture);
                }
            }
            else if (obj is SlideSetting)
            {
                SlideSetting slide = obj as SlideSetting;
                XmlElement slidexE = xmldoc.CreateElement("slide");
                slide.Save(xmldoc,slidexE, culture);
                
                for (int idx = 0; idx < slide.Content.ChildCount; idx++)
                {
                    Decorator decorator = slide.Content.GetChild(idx) as Decorator;
                    if (decorator == null)
                    {
                        throw new NotSupportedException();
                    }

                    XmlElement activityxE = xmldoc.CreateElement("activity");
                    if (decorator is DefaultActivitySetting)
                    {
                        activityxE.SetAttribute("type", "default");
                    }
                    else if (decorator is InteractivitySetting)
                    {
                        activityxE.SetAttribute("type", "interactivity");
                    }
                    else
                    {
                        throw new NotSupportedException();
                    }
                    decorator.Save(xmldoc, activityxE, culture);

                    Presentation ppt = decorator.Content as Presentation;                 
                    // An activity with no Presentation content is not written, so it is absent
                    // after a reload.
                    if (ppt == null)
                        continue;
                    var pnode = xmldoc.CreateElement("presentation");
                    if (ppt.IsScreenOff)
                    {
                        pnode.InnerText = Presentation.STR_SCREENOFF;
                    }
                    else
                    {
                        // Recorded before the archive exists, so the cleanup in Save keeps the
                        // .tsk file that the background task is about to write.
                        listTsk.Add(ppt.UUID);
                        
                        string targetTskFilePath = Path.Combine(_dirpath, ppt.UUID.ToString() + ".tsk");
                        // The archive is rebuilt only when the presentation reports changes or its
                        // .tsk is missing. ppt.Save runs on the calling thread, so the folder is
                        // complete before packing starts.
                        if (ppt.IsChanged || !File.Exists(targetTskFilePath))
                        {
                            //先储存 
                            ppt.Save();

                            //背景進行轉檔和複製檔案
                            Task.Factory.StartNew(() =>
                                {
                                    //檔案轉檔
                                    TaskFileInfo.CreateTaskFile(new DirectoryInfo(ppt.FullPath), targetTskFilePath);

                                    //檔案複製至Playlist目錄
                                    if (ppt.FullPath.IndexOf(Path.Combine(TaskFileInfo.STR_UNZIP_DIR, TaskFileInfo.STR_USERUNZIP)) < 0)
                                    {
                                        // Runs only when the presentation folder is not already
                                        // under the user unzip cache; its files are then copied to
                                        // the cache folder of the new .tsk. That folder can be
                                        // resolved only after CreateTaskFile has written the file,
                                        // because its name uses the file's creation time. Save
                                        // does not observe exceptions from this task.
                                        string cacheFilePath = GetUserUnzipCacheFolder(targetTskFilePath);
                                        CopyFolderContents(ppt.FullPath, cacheFilePath);
                                    }
                                });
                        }

                        pnode.InnerText = ppt.UUID.ToString();


                    }
                    activityxE.AppendChild(pnode);

                    //Bind activity element
                    slidexE.AppendChild(activityxE);
                }


                //Bind slide element
                root.AppendChild(slidexE);
            }
        }

        /// <summary>
        /// Copies the files and subfolders of srcFolderPath into desFolderPath recursively,
        /// overwriting existing files and creating target folders as needed. A missing source gives
        /// true with nothing copied. An exception or a failed subfolder gives false and leaves the
        /// files copied so far in place.
        /// </summary>
        private bool CopyFolderContents(string srcFolderPath, string desFolderPath)
        {
            // Trailing backslashes are added so subfolder paths can be built by plain
            // concatenation, for example desFolderPath + "Media".
            srcFolderPath = srcFolderPath.EndsWith("\\") ? srcFolderPath : srcFolderPath + "\\";
            desFolderPath = desFolderPath.EndsWith("\\") ? desFolderPath : desFolderPath + "\\";

            try
            {
                if (Directory.Exists(srcFolderPath))
                {
                    if (Directory.Exists(desFolderPath) == false)
                    {
                        //确保目标文件夹存在
                        Directory.CreateDirectory(desFolderPath);
                    }

                    foreach (string file in Directory.GetFiles(srcFolderPath))
                    {
                        FileInfo fileInfo = new FileInfo(file);
                        fileInfo.CopyTo(string.Format("{0}\\{1}", desFolderPath, fileInfo.Name), true);
                    }

                    foreach (string dir in Directory.GetDirectories(srcFolderPath))
                    {
                        DirectoryInfo dirInfo = new DirectoryInfo(dir);
                        if (CopyFolderContents(dir, desFolderPath + dirInfo.Name) == false)
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool AddTimeSlot(TimeSlotSetting tsl)
        {
            // Appends the time slot to the root list and marks the playlist changed; a null slot
            // returns false and changes nothing.
            bool success = _addTimeSlot(tsl);
            if (success)
            {
                this.ContentChanged = true;
            }
            return success;
        }

        public bool RemoveTimeSlot(TimeSlotSetting tsl)
        {
            // Marks the playlist changed only when the root list actually removed the slot. The
            // slot is detached from the playlist even when it was not in the list.
            bool success = _removeTimeSlot(tsl);
            if(success)
            {
                this.ContentChanged = true;
            }
            return success;
        }

        private bool _addTimeSlot(TimeSlotSetting tsl)
        {
            if(tsl == null)
                return false;

            // Creates the root Composite on first use and attaches the playlist to both the root
            // and the time slot, so their notifications reach Update.
            tsl.Attach(this);
            if (this.Content == null)
            {
                this.Content = new Composite();
                this.Content.Attach(this);
            }
            this.Content.Add(tsl);

            return true;
        }

        private bool _removeTimeSlot(TimeSlotSetting tsl)
        {
            if (tsl == null)
                return false;

            tsl.Detach(this);

            if (this.Content == null) return false;
            
            return this.Content.Remove(tsl);
        }

        public void AddPlayer(Guid id)
        {
            // Ids already in the list are ignored, so Save never writes a player twice.
            if(!this._player.Contains(id))
            {
                this._player.Add(id);
            }
        }

        public void RemovePlayer(Guid id)
        {
            if(this._player.Contains(id))
            {
                this._player.Remove(id);
            }
        }

        /// <summary>
        /// 目前presentation 對應解開後的cache位址
        /// </summary>
        /// <param name="srcTskFilePath"></param>
        /// <returns></returns>
        private string GetUserUnzipCacheFolder(string srcTskFilePath)
        {
            // The .tsk must exist because its creation time is part of the cache name. The result
            // is DataDir\STR_UNZIP_DIR\STR_USERUNZIP\<playlist cache name>\<slide cache name>, or
            // an empty string when either name is empty.
            if (string.IsNullOrEmpty(srcTskFilePath))
                throw new ArgumentException("srcTskFilePath");

            if (!File.Exists(srcTskFilePath))
                throw new FileNotFoundException("srcTskFilePath");

            string slideCache = GetSlideCacheFolderName(srcTskFilePath);
            string playlistCache = GetPlaylistCacheFolderName();

            string fullPath = string.Empty;
            if (!string.IsNullOrEmpty(slideCache) &&
                !string.IsNullOrEmpty(playlistCache))
            {
                fullPath = Path.Combine(Settings.GetInstance().DataDir, TaskFileInfo.STR_UNZIP_DIR, TaskFileInfo.STR_USERUNZIP, playlistCache, slideCache);
            }

            return fullPath;
        }

        /// <summary>
        /// tsk產生後存放至cache的位址
        /// </summary>
        /// <param name="srcTskFilePath"></param>
        /// <returns></returns>
        private string GetSlideCacheFolderName(string srcTskFilePath)
        {
            string fileName = Path.GetFileNameWithoutExtension(srcTskFilePath);
            // The name is the string of Id.NewFromTime for the file's local creation time,
            // followed by the first four characters of the file name. For
            // 1b4e28ba-2fa1-11d2-883f-0016d3cca427.tsk the suffix is 1b4e.
            string cacheName = Id.NewFromTime(File.GetCreationTime(srcTskFilePath)).ToString() + fileName.Substring(0, 4);
            return cacheName;
        }

        /// <summary>
        /// playlist 目錄的前綴名
        /// </summary>
        /// <returns></returns>
        public string GetPlaylistCacheFolderName()
        {
            // Empty when no folder or id is set, which makes _loadPresentation fail. Otherwise it
            // is Id.NewFromTime of the folder's UTC creation time followed by the first four
            // characters of the id; an id starting 7c9e6679 gives the suffix 7c9e. A folder with a
            // different creation time yields a different name, even for the same id.
            if (string.IsNullOrEmpty(_dirpath) || _id == Guid.Empty)
                return string.Empty;

            return Id.NewFromTime(new DirectoryInfo(_dirpath).CreationTimeUtc).ToString() + _id.ToString().Substring(0, 4);
        }
    }
}
