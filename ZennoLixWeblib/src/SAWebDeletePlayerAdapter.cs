/*
 * Sends a POST to SignageNetUri/ALL/players/{playerID}/DELETE with no body or query string and
 * reads back only the response field.
 */
using System;
using System.Net.Http;

namespace ZennoLix.Weblib
{
	internal class SAWebDeletePlayerAdapter : SAWebServiceAdapter<System.DBNull, SAWebDeletePlayerAdapter.SAWebDeletePlayerResponse>
	{
		internal static SAWSResponse DeletePlayer(string playerID)
		{
			if (string.IsNullOrEmpty(playerID)) throw new ArgumentNullException("playerID");

			// Example: playerID "abc" gives "ALL/players/abc/DELETE". The network segment is the
			// literal "ALL", not a network ID.
			var uri = "ALL/players/" + playerID + "/DELETE";

			return SAWebServiceAdapter<System.DBNull, SAWebDeletePlayerResponse>.SendRequestAsync
				(
					new SAWSRequest
					{
						Host = SAWebConstants.SignageAddress,
						Port = SAWebConstants.SignagePort,
						Method = HttpMethod.Post,
						RequestUri = SAWebConstants.SignageNetUri + "/" + uri
					}
				);
		}

		//{
		//    "response": "success"
		//}

		internal class SAWebDeletePlayerResponse
		{
			/// <summary>
			/// Holds the raw response string; interpreting it is left to the caller.
			/// </summary>
			[Newtonsoft.Json.JsonProperty("response")]
			internal string Result { get; private set; }

			internal SAWebDeletePlayerResponse()
			{
				Result = null;
			}
		}
	}
}
