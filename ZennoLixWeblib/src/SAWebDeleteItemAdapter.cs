/*
 * Deletes an item on a drive by POSTing to SignageDriveUri/driveID/root/subPath with the query
 * op=DELETE. The operation is chosen by that query rather than by the HTTP method. The reply
 * carries only a response status string.
 */
using System;
using Newtonsoft.Json;
using System.Net.Http;

namespace ZennoLix.Weblib
{
    internal class SAWebDeleteItemAdapter : SAWebServiceAdapter<DBNull, SAWebDeleteItemAdapter.SAWebDeleteItemResponse>
    {
        #region private /internal benc classes

        internal class SAWebDeleteItemResponse
        {
            #region private prop.

            [JsonProperty("response")]
            internal string Result { get; private set; }
            #endregion

            #region private ctor.

            internal SAWebDeleteItemResponse()
            {
                Result = null;
            }
            #endregion
        }
        #endregion

        #region internal methods
        /// <summary>
        /// For driveID "d1" and subPath "a/b.txt" the URI path is SignageDriveUri +
        /// "/d1/root/a/b.txt", followed by ?op=DELETE. Both arguments must be non-empty.
        /// </summary>
        internal static SAWSResponse DeleteItem(string driveID, string subPath)
        {
            if (string.IsNullOrEmpty(driveID))
            {
                throw new ArgumentNullException("driveID");
            }
            if (string.IsNullOrEmpty(subPath))
            {
                throw new ArgumentNullException("subPath");
            }
            var subPathToContent = driveID + "/" + "root" + "/" + subPath;
            var queryString = "op=DELETE";
            // The 30 second WaitTimeout replaces the default timeout for this call only.
            return SendRequestAsync(new SAWSRequest
            {
                Host = SAWebConstants.SignageAddress,
                Port = SAWebConstants.SignagePort,
                Method = HttpMethod.Post,
                RequestUri = SAWebConstants.SignageDriveUri + "/" + subPathToContent,
                QueryString = queryString,
                WaitTimeout = new TimeSpan(0, 0, 30)
            });
        }

        #endregion
    }
}
