/*
 * Checks whether an item exists on a drive. CheckItemExistence sends a cancellable GET to
 * SignageDriveUri/driveID/root/subPath with a 30 second timeout. IsItemExists then turns the
 * returned SAWSResponse into true, false or null for unknown. The reply's data key is read as a
 * single string.
 */
using System;
using Newtonsoft.Json;
using System.Net.Http;
using System.Threading;

namespace ZennoLix.Weblib
{
    internal class SAWebGetItemAdapter : SAWebServiceAdapter<DBNull, SAWebGetItemAdapter.SAWebGetItemResponse>
    {
        #region private /internal benc classes

        internal class SAWebGetItemResponse
        {
            #region private prop.

            [JsonProperty("response")]
            internal string Result { get; private set; }
            [JsonProperty("message")]
            internal string Message { get; private set; }
            [JsonProperty("data")]
            internal string PathToDelete { get; private set; }
            #endregion

            #region private ctor.

            internal SAWebGetItemResponse()
            {
                Result = null;
                Message = null;
                PathToDelete = null;
            }
            #endregion
        }
        #endregion

        #region internal methods
        /// <summary>
        /// Returns true for any response with IsFault false. Returns false only for a fault whose
        /// data has a Message starting with "file not found" and a Result starting with "API_FAIL",
        /// both case-insensitive, since IndexOf must be 0. Any other fault, with or without data,
        /// gives null. Example: Message "File Not Found: x" with Result "api_fail" gives false.
        /// </summary>
        internal static bool? IsItemExists(SAWSResponse response)
        {
            if (response.ResponseData != null && response.IsFault)
            {            
                // Message and Result must both be present in the data; otherwise the answer is
                // unknown.
                if (response.ResponseData.Message != null && response.ResponseData.Result != null &&
                    (response.ResponseData.Message.IndexOf("file not found", StringComparison.OrdinalIgnoreCase) == 0) &&
                    response.ResponseData.Result.IndexOf("API_FAIL", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return false;
                }
                return null;
            }
            if (response.IsFault == false)
            {
                return true;
            }
            return null;
        }

        /// <summary>
        /// Both arguments must be non-empty. No form data is sent, and cancelToken goes to the
        /// token-aware send overload.
        /// </summary>
        internal static SAWSResponse CheckItemExistence(string driveID, string subPathToContent, CancellationToken cancelToken)
        {
            if (string.IsNullOrEmpty(driveID))
            {
                throw new ArgumentNullException("driveID");
            }
            if (string.IsNullOrEmpty(subPathToContent))
            {
                throw new ArgumentNullException("subPathToContent");
            }
            var subPath = driveID + "/" + "root" + "/" + subPathToContent;
            return SendRequestAsync(new SAWSRequest
            {
                Host = SAWebConstants.SignageAddress,
                Port = SAWebConstants.SignagePort,
                Method = HttpMethod.Get,
                RequestUri = SAWebConstants.SignageDriveUri + "/" + subPath,
                WaitTimeout = new TimeSpan(0, 0, 30)
            },
            null, cancelToken);
        }

        #endregion
    }
}
