/*
 * Lists every player of a network with a GET to SignageNetUri/{networkID}/players and deserializes
 * the reply into a result string plus an array of player records. GetWanPlayerJob uses it as its
 * heartbeat call and hands the whole response object back as job data.
 */
using System;
using System.Net.Http;

namespace ZennoLix.Weblib
{
	internal class SAWebListPlayerAdapter : SAWebServiceAdapter<System.DBNull, SAWebListPlayerAdapter.SAWebListPlayerResponse>
	{
		internal static SAWSResponse GetAllPlayers(string networkID)
		{
			if (string.IsNullOrEmpty(networkID)) throw new ArgumentNullException("networkID");

			// Example: network "N1" gives "N1/players"; adding a player ID after it gives the
			// single-player URI used by SAWebGetPlayerInfo.
			var uri = networkID + "/players";

			return SAWebServiceAdapter<System.DBNull, SAWebListPlayerResponse>.SendRequestAsync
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

		//	{
		//		"response": "success",
		//		"data": [
		//					{
		//						"name": "player name",
		//						"uuid":"playerID",
		//						"lanid": null,
		//						"channel_index": "/v2dev/drives/TEST/root/a.smil",
		//						"screenshot_url": "/v2dev/players/UUID/screenshot",
		//						"heartbeat": "2012-09-14 03:25:26.503000"
		//					}
		//					..........N items
		//		]
		//	}

		internal class SAWebListPlayerResponse
		{
			// success, fail
			[Newtonsoft.Json.JsonProperty("response")]
			internal string Result { get; private set; }

			/// <summary>
			/// An array, which starts as null; the job treats a missing body as a failure but
			/// passes an empty array through as success.
			/// </summary>
			[Newtonsoft.Json.JsonProperty("data")]
			internal SAWebPlayerContent[] Data { get; private set; }

			internal SAWebListPlayerResponse()
			{
				Result = null;
				Data = null;
			}
		}
	}
}
