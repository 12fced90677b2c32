/*
 * Tracks which playlist group each player belongs to, in one process-wide instance. Startup
 * subscribes to the playlist manager's StatusChanged event, then rebuilds the player-to-group map
 * from the current playlists and registers each listed player with the player manager; Close
 * removes the subscription. Playlist additions, removals and player add/remove updates rewrite the
 * map and raise PlayerGroupChanged with the old and new group. A player taken out of a group stays
 * in the map with Guid.Empty instead of being deleted, and the queries treat that value as
 * unassigned.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Concurrent;


using ZennoLix.Sign.Model;

namespace ZennoLix.Sign.Manager
{
    /// <summary>
    /// From or To is Guid.Empty when the player had, or now has, no group.
    /// </summary>
    public class PlayerGroupChangeEventArgs : EventArgs
    {
        public Guid PlayerID { get; private set; }
        public Guid From { get; private set; }

        public Guid To { get; private set; }

        public PlayerGroupChangeEventArgs(Guid playerID, Guid from, Guid to)
        {
            PlayerID = playerID;
            From = from;
            To = to;
        }
    }

    public class PlayerGroupManager
    {
        /// <summary>
        /// Player id to group id; Guid.Empty means the player is known but not in any group.
        /// </summary>
        ConcurrentDictionary<Guid, Guid> _dicPlayerToGroup = new ConcurrentDictionary<Guid, Guid>();

        /// <summary>
        /// Lazy builds the single instance on the first GetInstance call; its default mode lets
        /// only one thread run the factory.
        /// </summary>
        private static Lazy<PlayerGroupManager> c_Instance = new Lazy<PlayerGroupManager>(() => new PlayerGroupManager());

        #region interface
        public static PlayerGroupManager GetInstance()
        {
            return c_Instance.Value;
        }

        private PlayerGroupManager()
        {


        }

        /// <summary>
        /// Call before relying on the queries; Close undoes the subscription made here.
        /// </summary>
        public void Startup()
        {
            PlaylistManager.GetInstance().StatusChanged += PlaylistManager_StatusChanged;

            _init_dic_player_to_group();
        }

        public ReadOnlyCollection<Guid> GetAllAssignedPlayersID()
        {

            // ToArray takes a snapshot first, then players whose group is Guid.Empty are dropped.
            return _dicPlayerToGroup.ToArray().Where(kvp => kvp.Value != Guid.Empty).Select(kvp => kvp.Key).ToList().AsReadOnly();
                
        }

        public void Close()
        {
            PlaylistManager.GetInstance().StatusChanged -= PlaylistManager_StatusChanged;
        }

        private void _init_dic_player_to_group()
        {
            // Any exception stops the rebuild and is discarded, leaving whatever entries were
            // added before it.
            try
            {
                _dicPlayerToGroup.Clear();
                foreach (var list in PlaylistManager.GetInstance().Playlists)
                {
                    foreach (var id in list.PlayersID)
                    {
                        // TryAdd keeps the first playlist for a player listed in several.
                        _dicPlayerToGroup.TryAdd(id, list.GUID);
                        PlayerManager.GetInstance().AddLanPlayer(id);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Keeps the map in step with playlist changes. Add assigns every player of the new list,
        /// Remove unassigns every player of the removed list, and Update handles a single player
        /// added to or removed from the list.
        /// </summary>
        private void PlaylistManager_StatusChanged(object sender, PlaylistChangedEventArgs e)
        {
            Guid groupID = e.PlaylistID;
            if (e.Mode == PlaylistChangedEventArgs.PlaylistChangedMode.Add)
            {
                var list = PlaylistManager.GetInstance().GetPlaylist(e.PlaylistID);
                if (list != null && list.PlayersID.Count() > 0)
                {
                    foreach (var id in list.PlayersID)
                    {
                        // AddOrUpdate moves a player already in another group to this one, but the
                        // event always reports From as Guid.Empty.
                        _dicPlayerToGroup.AddOrUpdate(id, e.PlaylistID, (key, oldValue) => e.PlaylistID);
                        OnPlayerGroupChange(id, Guid.Empty, e.PlaylistID);
                    }
                }
            }
            else if (e.Mode == PlaylistChangedEventArgs.PlaylistChangedMode.Remove)
            {
                // Selects the players currently mapped to the removed group; each is then set to
                // Guid.Empty and reported as leaving it.
                var ids = _dicPlayerToGroup.Where(x => x.Value == groupID).Select(x => x.Key).AsEnumerable();
                foreach (var id in ids)
                {
                    _dicPlayerToGroup[id] = Guid.Empty;
                    OnPlayerGroupChange(id, groupID, Guid.Empty);
                }
            }
            else if (e.Mode == PlaylistChangedEventArgs.PlaylistChangedMode.Update)
            {
                if (e.Content == null)
                {
                    return;
                }
                // Content of any other type is ignored, just like null content.
                PlaylistChangedUpdateTypeArgs value = e.Content as PlaylistChangedUpdateTypeArgs;
                if (value != null)
                {
                    if (value.UpdateType == PlaylistChangedUpdateTypeArgs.UpdateMode.PlayerAdd)
                    {

                        // Content must hold a boxed Guid, or the cast throws InvalidCastException.
                        Guid id = (Guid)value.Content;
                        // The update lambda simply returns groupID, so an existing entry is
                        // overwritten with the new group.
                        _dicPlayerToGroup.AddOrUpdate(id, groupID, (key, oldValue) => { oldValue = groupID; return oldValue; });
                        OnPlayerGroupChange(id, Guid.Empty, groupID);
                    }
                    else if (value.UpdateType == PlaylistChangedUpdateTypeArgs.UpdateMode.PlayerRemove)
                    {
                        Guid id = (Guid)value.Content;
                        // The indexer adds the player with Guid.Empty if it was not in the map
                        // yet.
                        _dicPlayerToGroup[id] = Guid.Empty;
                        OnPlayerGroupChange(id, groupID, Guid.Empty);
                    }
                }
            }

        }

        /// <summary>
        /// Unknown and unassigned players both give Guid.Empty, so callers cannot tell them apart.
        /// </summary>
        public Guid GetGroupID(Guid playerID)
        {
            Guid groupID;
            if (_dicPlayerToGroup.TryGetValue(playerID, out groupID))
            {
                return groupID;
            }
            return Guid.Empty;
        }

        public ReadOnlyCollection<Guid> GetAssignedPlayersByID(Guid groupID)
        {
            // Passing Guid.Empty returns the players that were removed from a group and not
            // reassigned.
            return _dicPlayerToGroup.ToArray().Where(kvp => kvp.Value == groupID).Select(kvp => kvp.Key).ToList().AsReadOnly();

        }
        #endregion

        #region Event
        public event PlayerGroupChangeEventHandler PlayerGroupChanged;
        public delegate void PlayerGroupChangeEventHandler(object sender, PlayerGroupChangeEventArgs args);
        private void OnPlayerGroupChange(Guid playerID, Guid from, Guid to)
        {
            // Copying the delegate to a local first means a handler removed on another thread
            // between the null check and the call cannot leave a null to invoke.
            var d = PlayerGroupChanged;
            if (d != null)
            {
                d(this, new PlayerGroupChangeEventArgs(playerID, from, to));
            }
        }
        #endregion
    }


}
