/*
 * Fetches a single player's record with a GET to SignageNetUri/{networkID}/players/{playerID},
 * after checking that both IDs are non-empty. The reply is deserialized through the base adapter
 * into a result string plus one player record.
 */
using System;
using System.Net.Http;

namespace ZennoLix.Weblib
{
	internal class SAWebGetPlayerInfo : SAWebServiceAdapter<System.DBNull, SAWebGetPlayerInfo.SAWebGetPlayerResponse>
	{
		internal static SAWSResponse GetPlayer(string networkID, string playerID)
		{
			if (string.IsNullOrEmpty(networkID)) throw new ArgumentNullException("networkID");
			if (string.IsNullOrEmpty(playerID)) throw new ArgumentNullException("playerID");

			// Example: network "N1" and player "P1" give "N1/players/P1", which is appended after
			// SignageNetUri and a slash.
			var uri = networkID + "/players/" + playerID;

			return SAWebServiceAdapter<System.DBNull, SAWebGetPlayerResponse>.SendRequestAsync
				(
					new SAWSRequest
					{
						Host = SAWebConstants.SignageAddress,
						Port = SAWebConstants.SignagePort,
						Method = HttpMethod.Get,
						RequestUri = SAWebConstants.SignageNetUri + "/" + uri
					}
				);
		}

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

		internal class SAWebGetPlayerResponse
		{
			// success, fail
			[Newtonsoft.Json.JsonProperty("response")]
			internal string Result { get; private set; }

			/// <summary>
			/// One player record here, unlike the list adapter, which returns an array for the same
			/// players path without an ID.
			/// </summary>
			[Newtonsoft.Json.JsonProperty("data")]
			internal SAWebPlayerContent Data { get; private set; }

			internal SAWebGetPlayerResponse()
			{
				Result = null;
				Data = null;
			}
		}
	}
}
