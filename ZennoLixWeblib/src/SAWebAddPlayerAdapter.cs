/*
 * Builds POST requests that add or rename a player on a network, sending all of them to
 * SignageNetUri/{networkID}/players with the configured host and port. The methods differ only in
 * the query-string key that identifies the player and in the form fields of the body. Each one
 * checks its required arguments first and throws before any request is built. Replies are
 * deserialized through the base adapter into SAWebAddPlayerResponse, whose result string and
 * player data the pairing job inspects.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace ZennoLix.Weblib
{
	internal class SAWebAddPlayerAdapter : SAWebServiceAdapter<System.DBNull, SAWebAddPlayerAdapter.SAWebAddPlayerResponse>
	{
		/// <summary>
		/// Uses the same endpoint as adding a player; only the name field in the body and the
		/// player_uuid query key tell the server which player is renamed.
		/// </summary>
		internal static SAWSResponse Rename(string networkID, string playerID, string playerName)
		{
			if (string.IsNullOrEmpty(networkID)) throw new ArgumentNullException("networkID");
			if (string.IsNullOrEmpty(playerID)) throw new ArgumentNullException("playerID");
			// The name is required here, unlike in AddPlayerByID, where it is optional.
			if (string.IsNullOrEmpty(playerName)) throw new ArgumentNullException("playerName");

			var bodyParameters = new List<KeyValuePair<string, string>>();

			bodyParameters.Add(new KeyValuePair<string, string>("name", playerName));

			var queryString = "player_uuid=" + playerID;

			return SAWebServiceAdapter<System.DBNull, SAWebAddPlayerResponse>.SendRequestAsync
				(
					new SAWSRequest
					{
						Host = SAWebConstants.SignageAddress,
						Port = SAWebConstants.SignagePort,
						Method = HttpMethod.Post,
						RequestUri = SAWebConstants.SignageNetUri + "/" + networkID + "/players",
						QueryString = queryString
					},
					bodyParameters
				);
		}

		/// <summary>
		/// The content path is made absolute under the drive root: driveID "D1" with
		/// subPathToContent "a.smil" gives channel_index "/v2dev/drives/D1/root/a.smil".
		/// </summary>
		internal static SAWSResponse AddPlayerByID(string networkID, string driveID, string playerID, string subPathToContent, string playerName = null)
		{
			if (string.IsNullOrEmpty(networkID)) throw new ArgumentNullException("networkID");
			if (string.IsNullOrEmpty(driveID)) throw new ArgumentNullException("driveID");
			if (string.IsNullOrEmpty(playerID)) throw new ArgumentNullException("playerID");
			// An empty content path raises ArgumentException with the parameter name as its
			// message, not ArgumentNullException like the other checks.
			if (string.IsNullOrEmpty(subPathToContent)) throw new ArgumentException("subPathToContent");

			var bodyParameters = new List<KeyValuePair<string, string>>();

			bodyParameters.Add(new KeyValuePair<string, string>("channel_index", "/v2dev/drives/" + driveID + "/root/" + subPathToContent));

			// Omitting the field when the name is null or empty sends no name at all rather than a
			// blank one.
			if (!String.IsNullOrEmpty(playerName))
			{
				bodyParameters.Add(new KeyValuePair<string, string>("name", playerName));
			}

			var queryString = "player_uuid=" + playerID;

			return SAWebServiceAdapter<System.DBNull, SAWebAddPlayerResponse>.SendRequestAsync
				(
					new SAWSRequest
					{
						Host = SAWebConstants.SignageAddress,
						Port = SAWebConstants.SignagePort,
						Method = HttpMethod.Post,
						RequestUri = SAWebConstants.SignageNetUri + "/" + networkID + "/players",
						QueryString = queryString
					},
					bodyParameters
				);
		}

		/// <summary>
		/// The player is identified by the player_id query key carrying the MAC rather than by
		/// UUID.
		/// </summary>
		internal static SAWSResponse AddPlayerByMac(string networkID, string driveID, string playerMac, string subPathToContent, string playerName)
		{
			if (string.IsNullOrEmpty(networkID)) throw new ArgumentNullException("networkID");
			if (string.IsNullOrEmpty(driveID)) throw new ArgumentNullException("driveID");
			if (string.IsNullOrEmpty(playerMac)) throw new ArgumentNullException("playerMac");
			if (string.IsNullOrEmpty(subPathToContent)) throw new ArgumentException("subPathToContent");

			var bodyParameters = new List<KeyValuePair<string, string>>();

			// playerName is not validated and is added even when null or empty.
			bodyParameters.Add(new KeyValuePair<string, string>("name", playerName));

			bodyParameters.Add(new KeyValuePair<string, string>("channel_index", "/v2dev/drives/" + driveID + "/root/" + subPathToContent));

			var queryString = "player_id=" + playerMac;

			return SAWebServiceAdapter<System.DBNull, SAWebAddPlayerResponse>.SendRequestAsync
				(
					new SAWSRequest
					{
						Host = SAWebConstants.SignageAddress,
						Port = SAWebConstants.SignagePort,
						Method = HttpMethod.Post,
						RequestUri = SAWebConstants.SignageNetUri + "/" + networkID + "/players",
						QueryString = queryString
					},
					bodyParameters
				);
		}

		/// <summary>
		/// Pairing needs no content path; channel_index is always sent as an empty string.
		/// </summary>
		internal static SAWSResponse AddPlayerByPairingCode(string networkID, string driveID, string pairingCode, string playerName)
		{
			if (string.IsNullOrEmpty(networkID)) throw new ArgumentNullException("networkID");
			if (string.IsNullOrEmpty(driveID)) throw new ArgumentNullException("driveID");
			if (string.IsNullOrEmpty(pairingCode)) throw new ArgumentNullException("pairingCode");

			var bodyParameters = new List<KeyValuePair<string, string>>();

			// As in AddPlayerByMac, the name is added unchecked, so a null name from the LAN-less
			// constructor is passed as is.
			bodyParameters.Add(new KeyValuePair<string, string>("name", playerName));

			bodyParameters.Add(new KeyValuePair<string, string>("channel_index", String.Empty));

			var queryString = "pairing_code=" + pairingCode;

			return SAWebServiceAdapter<System.DBNull, SAWebAddPlayerResponse>.SendRequestAsync
				(
					new SAWSRequest
					{
						Host = SAWebConstants.SignageAddress,
						Port = SAWebConstants.SignagePort,
						Method = HttpMethod.Post,
						RequestUri = SAWebConstants.SignageNetUri + "/" + networkID + "/players",
						QueryString = queryString
					},
					bodyParameters
				);
		}


		//JSON sample

		//{
		//    "response": "success",
		//    "data": {
		//            "name": "player name",
		//            "uuid":"playerID",
		//            "lanid": null,
		//            "channel_url": "",
		//            "channel_index": "/v2dev/drives/TEST/root/a.smil",
		//            "screenshot_url": "/v2dev/players/UUID/screenshot",
		//            "heartbeat": "2012-09-14 03:25:26.503000"
		//    }
		//}

		internal class SAWebAddPlayerResponse
		{
			// success, fail
			[Newtonsoft.Json.JsonProperty("response")]
			internal string Result { get; private set; }

			/// <summary>
			/// The player record returned under "data"; the internal constructor starts it, like
			/// Result, as null.
			/// </summary>
			[Newtonsoft.Json.JsonProperty("data")]
			internal SAWebPlayerContent Data { get; private set; }

			internal SAWebAddPlayerResponse()
			{
				Result = null;
				Data = null;
			}
		}
	}
}
