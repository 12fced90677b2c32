/*
 * Registers an account on a signage network by POSTing form fields to the network's drives path.
 * CreateAccount checks its three strings and builds netID/drives under SignageNetUri. The base
 * send encodes the fields as an application/x-www-form-urlencoded body. The reply's data key is
 * read as the new drive ID.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Newtonsoft.Json;

namespace ZennoLix.Weblib
{
    internal class SAWebCreateAccountAdapter : SAWebServiceAdapter<DBNull, SAWebCreateAccountAdapter.SAWebCreateAccountResponse>
    {
        #region private /internal benc classes

        /// <summary>
        /// Reply shape: response and message are status texts, and data is taken as a plain string
        /// drive ID rather than an object.
        /// </summary>
        internal class SAWebCreateAccountResponse
        {
            #region private prop.

            [JsonProperty("response")]
            internal string Result { get; private set; }
            [JsonProperty("message")]
            internal string Message { get; private set; }
            [JsonProperty("data")]
            internal string DriveID { get; private set; }
            #endregion

            #region private ctor.

            internal SAWebCreateAccountResponse()
            {
                this.Result = null;
                this.Message = null;
                this.DriveID = null;
            }
            #endregion
        }
        #endregion

        #region internal methods

        internal static SAWSResponse CreateAccount(string netID, string account, string type)
        {
            // Null and empty strings are both rejected, each with an ArgumentNullException that
            // names the argument.
            if (string.IsNullOrEmpty(netID))
            {
                throw new ArgumentNullException("netID");
            }
            if (string.IsNullOrEmpty(account))
            {
                throw new ArgumentNullException("account");
            }
            if (string.IsNullOrEmpty(type))
            {
                throw new ArgumentNullException("type");
            }
            var subPath = netID + "/drives";
            // The field order here is the order in the encoded body, e.g. account=a&type=t.
            var requestData = new List<KeyValuePair<string, string>>();
            requestData.Add(new KeyValuePair<string, string>("account", account));
            requestData.Add(new KeyValuePair<string, string>("type", type));
            return SendRequestAsync(new SAWSRequest
            {
                Host = SAWebConstants.SignageAddress,
                Port = SAWebConstants.SignagePort,
                Method = HttpMethod.Post,
                RequestUri = SAWebConstants.SignageNetUri + "/" + subPath,
            },
                requestData);
        }
        #endregion
    }
}
