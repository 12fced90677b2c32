/*
 * Builds the requests for the signage service's network and drive endpoints. Each static method
 * checks its arguments and fills an SAWSRequest with the host and port from SAWebConstants and a
 * path built from SignageNetUri or SignageDriveUri. It then passes the request, with form fields
 * where needed, to the base SendRequestAsync. The nested classes give the JSON shape each response
 * maps to, through JsonProperty names. Two adapters reuse response types declared by other
 * adapters. Every drive item path has the form SignageDriveUri/driveID/root/subPath.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;

namespace ZennoLix.Weblib
{
    /// <summary>Lists the drives of a network (GET SignageNetUri/&lt;net&gt;/drives).</summary>
    internal class SAWebListDriveAdapter : SAWebServiceAdapter<DBNull, SAWebListDriveAdapter.SAWebListDriveResponse>
    {
        /// <summary>
        /// Data reuses the per-drive record type of SAWebCheckAccountAuthAdapter, with one array
        /// element for each drive of the network.
        /// </summary>
        internal class SAWebListDriveResponse
        {
            [JsonProperty("response")]
            internal string Result { get; private set; }
            [JsonProperty("data")]
            internal SAWebCheckAccountAuthAdapter.SAWebCheckAccountAuthResponseData[] Data { get; private set; }
        }

        /// <summary>
        /// netSubPath is not checked and is appended after a "/" as given. For example, "n1/drives"
        /// gives SignageNetUri + "/n1/drives", and a null value gives a path ending in "/".
        /// </summary>
        internal static SAWSResponse CheckAccountAndDrive(string netSubPath)
        {
            return SendRequestAsync(new SAWSRequest
            {
                Host = SAWebConstants.SignageAddress,
                Port = SAWebConstants.SignagePort,
                Method = HttpMethod.Get,
                RequestUri = SAWebConstants.SignageNetUri + "/" + netSubPath,
            });
        }
    }

    /// <summary>Creates (or reopens) a network by name and password (POST SignageNetUri).</summary>
    internal class SAWebAddNetAdapter : SAWebServiceAdapter<DBNull, SAWebAddNetAdapter.SAWebAddNetResponse>
    {
        internal class SAWebAddNetData
        {
            [JsonProperty("uuid")]
            internal string NetworkID { get; private set; }
        }

        internal class SAWebAddNetResponse
        {
            [JsonProperty("response")]
            internal string Result { get; private set; }
            [JsonProperty("data")]
            internal SAWebAddNetData Data { get; private set; }
        }

        internal static SAWSResponse AddNetwork(string networkName, string password)
        {
            // An empty name throws ArgumentNullException as well as a null one. A null password is
            // sent as an empty string rather than left out.
            if (string.IsNullOrEmpty(networkName)) throw new ArgumentNullException("networkName");
            // The name and password go to SendRequestAsync as key-value pairs in this order, as
            // the POST's form data.
            var requestData = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("name", networkName),
                new KeyValuePair<string, string>("password", password ?? string.Empty)
            };
            return SendRequestAsync(new SAWSRequest
            {
                Host = SAWebConstants.SignageAddress,
                Port = SAWebConstants.SignagePort,
                Method = HttpMethod.Post,
                RequestUri = SAWebConstants.SignageNetUri,
            }, requestData);
        }
    }

    /// <summary>
    /// Creates the folder chain of a drive path if missing and returns the folder's ID on the
    /// upload host with an access token for it (POST .../root/&lt;path&gt;?op=MKDIRS).
    /// </summary>
    internal class SAWebPrepareFolderAdapter : SAWebServiceAdapter<DBNull, SAWebPrepareFolderAdapter.SAWebPrepareFolderResponse>
    {
        /// <summary>
        /// These two values are what the upload adapter needs. The token authorises its calls, and
        /// the folder ID becomes the parent of uploaded or copied files.
        /// </summary>
        internal class SAWebPrepareFolderData
        {
            [JsonProperty("id")]
            internal string FolderID { get; private set; }
            [JsonProperty("access_token")]
            internal string AccessToken { get; private set; }
        }

        internal class SAWebPrepareFolderResponse
        {
            [JsonProperty("response")]
            internal string Result { get; private set; }
            [JsonProperty("data")]
            internal SAWebPrepareFolderData Data { get; private set; }
        }

        internal static SAWSResponse PrepareFolder(string driveID, string subPath)
        {
            if (string.IsNullOrEmpty(driveID)) throw new ArgumentNullException("driveID");
            if (string.IsNullOrEmpty(subPath)) throw new ArgumentNullException("subPath");
            // subPath is inserted without escaping, so "media/2" creates and addresses the nested
            // folders .../root/media/2. This call and the rename below set a 30-second wait.
            return SendRequestAsync(new SAWSRequest
            {
                Host = SAWebConstants.SignageAddress,
                Port = SAWebConstants.SignagePort,
                Method = HttpMethod.Post,
                RequestUri = SAWebConstants.SignageDriveUri + "/" + driveID + "/root/" + subPath,
                QueryString = "op=MKDIRS",
                WaitTimeout = new TimeSpan(0, 0, 30)
            });
        }
    }

    /// <summary>Renames the last segment of a drive path (POST .../root/&lt;path&gt;?op=RENAME, name=...).</summary>
    internal class SAWebRenameItemAdapter : SAWebServiceAdapter<DBNull, SAWebDeleteItemAdapter.SAWebDeleteItemResponse>
    {
        /// <summary>
        /// The response is parsed with SAWebDeleteItemAdapter's response type. Only the last
        /// segment of subPath is renamed, to newName.
        /// </summary>
        internal static SAWSResponse RenameItem(string driveID, string subPath, string newName)
        {
            if (string.IsNullOrEmpty(driveID)) throw new ArgumentNullException("driveID");
            if (string.IsNullOrEmpty(subPath)) throw new ArgumentNullException("subPath");
            if (string.IsNullOrEmpty(newName)) throw new ArgumentNullException("newName");
            return SendRequestAsync(new SAWSRequest
            {
                Host = SAWebConstants.SignageAddress,
                Port = SAWebConstants.SignagePort,
                Method = HttpMethod.Post,
                RequestUri = SAWebConstants.SignageDriveUri + "/" + driveID + "/root/" + subPath,
                QueryString = "op=RENAME",
                WaitTimeout = new TimeSpan(0, 0, 30)
            }, new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("name", newName) });
        }
    }

    /// <summary>
    /// Sets the channel a player prepares next (prepare = true) or plays (false), on the same
    /// players endpoint as SAWebAddPlayerAdapter.
    /// </summary>
    internal class SAWebSetPrepareChannelAdapter : SAWebServiceAdapter<DBNull, SAWebAddPlayerAdapter.SAWebAddPlayerResponse>
    {
        /// <summary>
        /// subPathToContent is not checked. A null value concatenates as empty, giving a path that
        /// ends in "/root/".
        /// </summary>
        internal static SAWSResponse SetPrepareChannel(string networkID, string driveID, string playerID, string subPathToContent, bool prepare)
        {
            if (string.IsNullOrEmpty(networkID)) throw new ArgumentNullException("networkID");
            if (string.IsNullOrEmpty(driveID)) throw new ArgumentNullException("driveID");
            if (string.IsNullOrEmpty(playerID)) throw new ArgumentNullException("playerID");
            return SendRequestAsync(new SAWSRequest
            {
                Host = SAWebConstants.SignageAddress,
                Port = SAWebConstants.SignagePort,
                Method = HttpMethod.Post,
                RequestUri = SAWebConstants.SignageNetUri + "/" + networkID + "/players",
                QueryString = "player_uuid=" + playerID
            }, new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>(prepare ? "prepare_channel_index" : "channel_index",
                    SAWebConstants.SignageDriveUri + "/" + driveID + "/root/" + subPathToContent)
            });
        }
    }
}
