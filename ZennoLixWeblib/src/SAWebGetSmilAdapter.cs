/*
 * Requests a player's SMIL playlist with a GET to SignagePlaylistUri/START, passing the player as
 * uuid in the query string, with string as the response type.
 */
using System;
using System.Net.Http;

namespace ZennoLix.Weblib
{
	internal class SAWebGetSmilAdapter : SAWebServiceAdapter<DBNull, string>
	{
		internal static SAWSResponse GetSmil(string playerID)
		{
			if (string.IsNullOrEmpty(playerID)) throw new ArgumentNullException("playerID");

			// The player ID is appended unescaped, so it must already be safe for a query string.
			var queryString = "uuid=" + playerID;

			return SAWebServiceAdapter<DBNull, string>.SendRequestAsync
				(
					new SAWSRequest
					{
						Host = SAWebConstants.SignageAddress,
						Port = SAWebConstants.SignagePort,
						Method = HttpMethod.Get,
						RequestUri = SAWebConstants.SignagePlaylistUri + "/START",
						QueryString = queryString
					}
				);
		}
	}
}
