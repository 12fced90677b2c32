/*
 * Keeps an in-memory map of playlists keyed by Guid, filled at startup from the subfolders of a
 * playlist directory and changed afterwards through create, load, duplicate, rename, remove and
 * player-assignment calls. Startup should run first so the map reflects disk: it clears the map,
 * merges any backup folder into the playlist directory, loads Guid-named folders, then turns other
 * folders into Guid-named copies. Playlists reach the map through _addPlaylist, which subscribes
 * to their content-change event, so StatusChanged relays Add, Remove, Update and ContentChanged
 * notices to one set of listeners.
 */
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Utility;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace ZennoLix.Sign.Manager
{
    /// <summary>
    /// 管理Playlist
    /// </summary>
    public class PlaylistManager
    {
        /// <summary>
        /// Playlist status changed event
        /// </summary>
        public event EventHandler<PlaylistChangedEventArgs> StatusChanged;

        /// <summary>
        /// The Playlist instance
        /// </summary>
        private static PlaylistManager c_Instance;

        /// <summary>
        /// Initializes a new instance of the <see cref="PlaylistManager"/> class.
        /// </summary>
        public PlaylistManager()
        {
        }

        #region Methods

        /// <summary>
        /// PlaylistManager物件
        /// </summary>
        /// <returns></returns>
        public static PlaylistManager GetInstance()
        {
            // Created lazily on the first call, and that same instance is returned by every later
            // call.
            if (c_Instance == null)
            {
                c_Instance = new PlaylistManager();
            }
            return c_Instance;
        }

        /// <summary>
        /// 存放Playlists的列表
        /// </summary>
        public ReadOnlyCollection<Playlist> Playlists
        {
            // Builds a new list from the dictionary values on each get, so callers hold their own
            // copy while playlists are added or removed; the order follows the dictionary's
            // enumeration, not the order in which playlists were added.
            get { return _dicPlaylist.Values.ToList().AsReadOnly(); }
        }

        /// <summary>
        /// 啟動，開始服務
        /// </summary>
        /// <param name="playlistdir"></param>
        public void Startup(string playlistdir, string playlistBackupDir = null)
        {
            // Replaces whatever was loaded before, because _loadPlaylists clears the map first;
            // when a backup directory is given and exists, its contents are merged into
            // playlistdir before loading.
            _loadPlaylists(playlistdir, playlistBackupDir);
        }

        /// <summary>
        /// 關閉，結束服務
        /// </summary>
        public void Close()
        {
        }

        /// <summary>
        /// 檢查資料夾是否有對應的playlist內容，並轉手成為可以使用的一個playlist
        /// </summary>
        /// <param name="playlistFolderPath"></param>
        /// <returns></returns>
        public bool LoadPlaylist(string playlistFolderPath)
        {
            if (!Directory.Exists(playlistFolderPath))
            {
                throw new DirectoryNotFoundException(playlistFolderPath);
            }

            // The id is the folder name, so a path with a trailing separator gives an empty name
            // that is not a Guid, and the method returns false.
            string str = Path.GetFileName(playlistFolderPath);
            Guid id = Guid.Empty;
            if (!Guid.TryParse(str, out id))
            {
                return false;
            }

            // Drops any playlist already held under this id, passing removeCacheOnly so that, per
            // that parameter's description, the folder being reloaded stays on disk; listeners see
            // a Remove notice before the later Add notice.
            this.RemovePlaylist(id, true);

            Playlist playlist = new Playlist(playlistFolderPath);
            // The && short-circuits, so a folder whose Load fails is never added and raises no Add
            // notice; the removal above has already happened, so a failed reload leaves this id
            // absent from the map.
            return playlist.Load() && _addPlaylist(playlist);
        }

        /// <summary>
        /// 新建一份Playlist
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public Playlist CreatePlaylist(string name, PlaylistFuncFilter funcFilter, TemplateSpecialType specialType = TemplateSpecialType.None)
        {
            // A fresh Guid names both the playlist and its folder under the settings' playlist
            // directory, matching the Guid-named layout that _loadPlaylists loads directly on the
            // next startup.
            Guid id = Guid.NewGuid();
            string folder = Path.Combine(Settings.GetInstance().PlaylistDir, id.ToString());
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            Playlist playlist = new Playlist(id, name, folder, funcFilter, specialType);
            // Registers the new playlist and raises the Add notice before it is returned.
            this._addPlaylist(playlist);
            return playlist;
        }

        /// <summary>
        /// 儲存在硬碟中
        /// </summary>
        /// <param name="playlistID"></param>
        public void SavePlaylist(Guid playlistID)
        {
            var playlist = GetPlaylist(playlistID);
            // An unknown id does nothing here, while an empty Guid throws from GetPlaylist.
            if (playlist != null) playlist.Save();
        }

        /// <summary>
        /// 複製一份Playlist
        /// </summary>
        /// <param name="playlistID"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public Playlist DuplicatePlaylist(Guid playlistID, string name)
        {
            // Any exception in the steps below, such as from folder creation or Duplicate, becomes
            // a null return, the same result as an unknown id; an empty id also ends here because
            // GetPlaylist throws on it.
            try
            {
                var playlist = GetPlaylist(playlistID);
                if (playlist == null)
                {
                    return null;
                }

                var id = Guid.NewGuid();
                var path = Path.Combine(Settings.GetInstance().PlaylistDir, id.ToString());
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                // The target folder is passed to Duplicate as a Uri built from the local path.
                var duplicate = playlist.Duplicate(id, name, new Uri(path));
                _addPlaylist(duplicate);
                return duplicate;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// 刪除指定id的Playlist
        /// </summary>
        /// <param name="playlistID"></param>
        /// <param name="removeCacheOnly">只移除程式中的Playlist物件及其相关的内容物件，但是不刪除硬碟中playlist相关檔案</param>
        /// <returns></returns>
        public bool RemovePlaylist(Guid playlistID, bool removeCacheOnly = false)
        {
            Playlist playlist;
            // TryRemove lets each id be removed at most once: a second call for the same id finds
            // nothing and returns false, without touching disk or raising events.
            if (_dicPlaylist.TryRemove(playlistID, out playlist))
            {
                if (playlist != null)
                {
                    // Unsubscribing before Delete stops the manager from relaying content changes
                    // of a playlist it no longer tracks.
                    playlist.ContentChangedEvent -= this.Playlist_ContentChangedEvent;
                    playlist.Delete(removeCacheOnly);

                    // The playlist's presentations are also dropped from PresentationParser by
                    // UUID, whether or not its files were deleted from disk.
                    foreach(var p in playlist.GetAllPresentation())
                    {
                        PresentationParser.RemovePresentation(p.UUID);
                    }

                    //---> For notify manager
                    if (this.StatusChanged != null)
                    {
                        this.StatusChanged(
                            this,
                            new PlaylistChangedEventArgs(playlist.GUID, PlaylistChangedEventArgs.PlaylistChangedMode.Remove));
                    }

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 取得指定id的Playlist
        /// </summary>
        /// <param name="playlistID"></param>
        /// <returns></returns>
        public Playlist GetPlaylist(Guid playlistID)
        {
            // An empty Guid throws instead of yielding null, so SavePlaylist, DuplicatePlaylist
            // and RenamePlaylist are affected by it, while AddPlayer and RemovePlayer check for it
            // first and return quietly.
            if (playlistID == Guid.Empty)
            {
                throw new ArgumentNullException("playlistID should not be empty");
            }
            Playlist playlist = null;
            _dicPlaylist.TryGetValue(playlistID, out playlist);
            return playlist;
        }

        /// <summary>
        /// 檢查是否有相同名字的清單
        /// </summary>
        /// <param name="playlistName"></param>
        /// <returns></returns>
        public bool IsPlaylistExist(string playlistName)
        {
            if (String.IsNullOrEmpty(playlistName))
            {
                return false;
            }
            // Compares names case-insensitively with the invariant culture, so 'News' and 'NEWS'
            // count as the same name.
            if (_dicPlaylist.Values.Any(x => x.Name.Equals(playlistName, StringComparison.InvariantCultureIgnoreCase)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 將Player指派給Playlist
        /// </summary>
        /// <param name="playlistID"></param>
        /// <param name="playerID"></param>
        public void AddPlayer(Guid playlistID, Guid playerID)
        {
            if (playlistID == Guid.Empty || playerID == Guid.Empty)
            {
                return;
            }
            var playlist = GetPlaylist(playlistID);
            if (playlist == null)
            {
                return;
            }
            // A player already in this playlist leaves everything unchanged and raises no event.
            if (playlist.PlayersID.Contains(playerID)) return;

            // A player ends up in only one playlist: every other playlist holding it loses it
            // first, each with its own PlayerRemove notice, before the PlayerAdd notice for the
            // target. ToArray takes a snapshot to loop over. Example: with player P in list A,
            // AddPlayer(B, P) raises Update/PlayerRemove for A, then Update/PlayerAdd for B.
            foreach (var kv in _dicPlaylist.ToArray())
            {
                Playlist pl = kv.Value;
                if (pl.GUID == playlistID)
                {
                    continue;
                }
                if (pl.PlayersID.Contains(playerID))
                {
                    pl.RemovePlayer(playerID);
                    //---> For notify manager
                    if (this.StatusChanged != null)
                    {
                        var arg = new PlaylistChangedUpdateTypeArgs(PlaylistChangedUpdateTypeArgs.UpdateMode.PlayerRemove, playerID);
                        this.StatusChanged(
                            this,
                            new PlaylistChangedEventArgs(pl.GUID, PlaylistChangedEventArgs.PlaylistChangedMode.Update, arg));
                    }
                }
            }

            playlist.AddPlayer(playerID);

            //---> For notify manager
            if (this.StatusChanged != null)
            {
                var arg = new PlaylistChangedUpdateTypeArgs(PlaylistChangedUpdateTypeArgs.UpdateMode.PlayerAdd, playerID);
                this.StatusChanged(
                    this,
                    new PlaylistChangedEventArgs(playlistID, PlaylistChangedEventArgs.PlaylistChangedMode.Update, arg));
            }
        }

        /// <summary>
        /// 移除Playlist中的指定Player
        /// </summary>
        /// <param name="playlistID"></param>
        /// <param name="playerID"></param>
        public void RemovePlayer(Guid playlistID, Guid playerID)
        {
            if (playlistID == Guid.Empty || playerID == Guid.Empty)
            {
                return;
            }
            var playlist = GetPlaylist(playlistID);
            if (playlist == null)
            {
                return;
            }

            // Removing a player that is not in the list returns without an event, so listeners
            // only see real changes.
            if (!playlist.PlayersID.Contains(playerID))
            {
                return;
            }

            playlist.RemovePlayer(playerID);

            //---> For notify manager
            if (this.StatusChanged != null)
            {
                var arg = new PlaylistChangedUpdateTypeArgs(PlaylistChangedUpdateTypeArgs.UpdateMode.PlayerRemove, playerID);
                this.StatusChanged(
                    this,
                    new PlaylistChangedEventArgs(playlistID, PlaylistChangedEventArgs.PlaylistChangedMode.Update, arg));
            }
        }

        public void RenamePlaylist(Guid playlistID, string name)
        {
            var playlist = GetPlaylist(playlistID);
            // The comparison is ordinal and case-sensitive, so renaming 'news' to 'News' counts as
            // a change and raises a Rename notice, while the identical string raises nothing;
            // names are not checked against IsPlaylistExist here.
            if (playlist != null && !playlist.Name.Equals(name))
            {
                playlist.Name = name;

                //---> For notify manager
                if (this.StatusChanged != null)
                {
                    var arg = new PlaylistChangedUpdateTypeArgs(PlaylistChangedUpdateTypeArgs.UpdateMode.Rename, name);
                    this.StatusChanged(
                        this,
                        new PlaylistChangedEventArgs(playlistID, PlaylistChangedEventArgs.PlaylistChangedMode.Update, arg));
                }
            }
        }

        #endregion Methods

        #region Private Methods

        /// <summary>
        /// 探索所有playlist目錄下的playlist
        /// </summary>
        /// <param name="playlistDir"></param>
        private void _loadPlaylists(string playlistDir, string playlistBackupDir = null)
        {          
            // Clearing first makes a repeated Startup a full reload; no Remove notices are raised
            // for the cleared entries.
            _dicPlaylist.Clear();
            if (!Directory.Exists(playlistDir))
            {
                Directory.CreateDirectory(playlistDir);
            }

            if (!string.IsNullOrEmpty(playlistBackupDir) && Directory.Exists(playlistBackupDir))
            {
                // Backup contents are copied into playlistDir and the backup folder is then
                // deleted, so the merge is done only once.
                DirectoryIO.Copy(playlistBackupDir, playlistDir, true);
                DirectoryIO.Delete(playlistBackupDir);
            }
            
            var directory = new DirectoryInfo(playlistDir);
            var oldPlaylistDir = new List<string>();
            foreach (var d in directory.GetDirectories())
            {
                Guid id = Guid.Empty;
                // Folders named by a Guid are loaded directly; any other folder name is deferred
                // to the second loop, which runs after all Guid-named folders are in the map.
                if (Guid.TryParse(d.Name, out id))
                {
                    var playlist = new Playlist(d.FullName);
                    if (playlist.Load())
                    {
                        this._addPlaylist(playlist);
                    }
                }
                else
                {
                    oldPlaylistDir.Add(d.FullName);
                }
            }

            // Second pass: each remaining folder is loaded to learn its GUID, then copied to a
            // folder named by that GUID and loaded from there. Example: a folder 'Morning' holding
            // a playlist with GUID g is copied to playlistDir/g unless g is already in the map.
            foreach (var d in oldPlaylistDir)
            {
                var playlist = new Playlist(d);
                if (playlist.Load())
                {
                    string newfolder = Path.Combine(Path.GetDirectoryName(d), playlist.GUID.ToString());
                    if (_dicPlaylist.ContainsKey(playlist.GUID))
                    {
                        // Already converted and loaded from its id-named folder, which is left as
                        // it is.
                        continue;
                    }
                    if (Directory.Exists(newfolder))
                    {
                        // An id-named folder that exists for this GUID but did not load in the
                        // first pass is deleted and replaced by the copy.
                        DirectoryIO.Delete(newfolder);
                    }
                    // The old folder is copied, not moved, so it stays on disk; once its id-named
                    // copy loads, later startups skip it.
                    DirectoryIO.Copy(d, newfolder, true);
                    playlist = new Playlist(newfolder);
                    // If the copied folder fails to load, the playlist is left out of the map and
                    // the copy remains on disk.
                    if (playlist.Load())
                    {
                        this._addPlaylist(playlist);
                    }
                }
            }
        }

        /// <summary>
        /// 加入播放清單
        /// </summary>
        /// <param name="playlist"></param>
        /// <returns></returns>
        private bool _addPlaylist(Playlist playlist)
        {

            // Subscribes before TryAdd, so the handler is attached even when the GUID is already
            // present and the add fails.
            playlist.ContentChangedEvent += this.Playlist_ContentChangedEvent;
            // TryAdd fails on a GUID that is already present; the existing entry is then kept,
            // false is returned and no Add notice is raised.
            var added = _dicPlaylist.TryAdd(playlist.GUID, playlist);

            if (added)
            {
                //---> For notify manager
                if (this.StatusChanged != null)
                {
                    this.StatusChanged(
                        this,
                        new PlaylistChangedEventArgs(playlist.GUID, PlaylistChangedEventArgs.PlaylistChangedMode.Add));
                }
            }
            return added;
        }

        private void Playlist_ContentChangedEvent(object sender, EventArgs e)
        {
            // A playlist in the map raises this event, and its GUID is forwarded to StatusChanged
            // listeners as a ContentChanged notice.
            if (sender == null)
            {
                return;
            }
            var playlist = sender as Playlist;
            if (this.StatusChanged != null)
            {
                this.StatusChanged(
                    this,
                    new PlaylistChangedEventArgs(playlist.GUID, PlaylistChangedEventArgs.PlaylistChangedMode.ContentChanged));
            }
        }

        /// <summary>
        /// Playlist 容器
        /// </summary>
        private ConcurrentDictionary<Guid, Playlist> _dicPlaylist = new ConcurrentDictionary<Guid, Playlist>();

        #endregion Private Methods
    }
}
