/*
 * Asks the signage service about a drive of a network with a GET to the network URI, path
 * netID/drives/driveID. The JSON reply is read into SAWebCheckAccountAuthResponse, whose data part
 * carries the uuid, account, type and authorized flag. The base adapter's send method does the
 * HTTP work and wraps the outcome in an SAWSResponse.
 */
using System;
using Newtonsoft.Json;
using System.Net.Http;

namespace ZennoLix.Weblib
{
    internal class SAWebCheckAccountAuthAdapter : SAWebServiceAdapter<DBNull, SAWebCheckAccountAuthAdapter.SAWebCheckAccountAuthResponse>
    {
        #region private /internal benc classes

        /// <summary>
        /// Payload found under the reply's data key; DriveID is filled from the uuid key, not from
        /// a key named after it.
        /// </summary>
        internal class SAWebCheckAccountAuthResponseData
        {
            #region private prop.

            [JsonProperty("uuid")]
            internal string DriveID { get; private set; }
            [JsonProperty("account")]
            internal string Account { get; private set; }
            [JsonProperty("type")]
            internal string AccountType { get; private set; }
            [JsonProperty("authorized")]
            internal bool HasAuthorized { get; private set; }
            #endregion

            #region private ctor.

            internal SAWebCheckAccountAuthResponseData()
            {
                this.DriveID = null;
                this.Account = null;
                this.AccountType = null;
                this.HasAuthorized = false;
            }
            #endregion
        }

        internal class SAWebCheckAccountAuthResponse
        {
            #region private prop.

            [JsonProperty("response")]
            internal string Result { get; private set; }
            [JsonProperty("data")]
            internal SAWebCheckAccountAuthResponseData Data { get; private set; }
            #endregion

            #region private ctor.

            internal SAWebCheckAccountAuthResponse()
            {
                this.Result = null;
                this.Data = null;
            }
            #endregion
        }
        #endregion

        #region internal methods

        /// <summary>
        /// For netID "n1" and driveID "d1" the path is SignageNetUri + "/n1/drives/d1". Neither
        /// argument is checked, so a null one becomes an empty segment. The call blocks until the
        /// base send returns.
        /// </summary>
        internal static SAWSResponse CheckAuthorization(string netID, string driveID)
        {
            var subPath = netID + "/" + "drives/" + driveID;
            return SendRequestAsync(new SAWSRequest
            {
                Host = SAWebConstants.SignageAddress,
                Port = SAWebConstants.SignagePort,
                Method = HttpMethod.Get,
                RequestUri = SAWebConstants.SignageNetUri + "/" + subPath,
            });
        }

        #endregion
    }
}
