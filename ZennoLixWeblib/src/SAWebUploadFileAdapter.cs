/*
 * Sends file calls to the upload host instead of the signage service. _request fills the host and
 * port from SAWebConstants.Upload* and sets a ten-minute wait. Each method passes that request,
 * the folder's access token, optional metadata and an optional body to
 * GoogleAPIMultipartRequestAsync. The token and folder ID come from the prepare-folder response.
 * Uploads read the whole local file into memory before sending.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using Newtonsoft.Json;

namespace ZennoLix.Weblib
{
    /// <summary>
    /// File calls on the upload host (SAWebConstants.Upload*), authorised by the folder's access
    /// token: multipart upload of metadata and bytes, file info, server-side copy.
    /// </summary>
    internal class SAWebUploadFileAdapter : SAWebServiceAdapter<SAWebUploadFileAdapter.SAWebFileMeta, SAWebUploadFileAdapter.SAWebFileResponse>
    {
        internal class SAWebParent
        {
            [JsonProperty("id")]
            internal string ID { get; set; }
        }

        /// <summary>
        /// Parents holds a single element in every call here, the target folder.
        /// </summary>
        internal class SAWebFileMeta
        {
            [JsonProperty("title")]
            internal string Title { get; set; }
            [JsonProperty("mimeType")]
            internal string MimeType { get; set; }
            [JsonProperty("parents")]
            internal SAWebParent[] Parents { get; set; }
        }

        internal class SAWebFileResponse
        {
            [JsonProperty("id")]
            internal string FileID { get; private set; }
            [JsonProperty("etag")]
            internal string ETag { get; private set; }
        }

        static SAWSRequest _request(HttpMethod method, string uri, string query = null)
        {
            return new SAWSRequest
            {
                Host = SAWebConstants.UploadAddress,
                Port = SAWebConstants.UploadPort,
                Method = method,
                RequestUri = uri,
                QueryString = query,
                WaitTimeout = TimeSpan.FromMinutes(10)
            };
        }

        static SAWSResponse _upload(string token, string folderID, string localPath, string mimeType, CancellationToken ct, string targetName)
        {
            // When targetName is null, the file keeps its local name. For example,
            // "C:\media\a.mp4" is uploaded as "a.mp4".
            var meta = new SAWebFileMeta
            {
                Title = targetName ?? Path.GetFileName(localPath),
                MimeType = mimeType,
                Parents = new[] { new SAWebParent { ID = folderID } }
            };
            // File.ReadAllBytes loads the entire file, and a read error throws here before any
            // request is made.
            return GoogleAPIMultipartRequestAsync(_request(HttpMethod.Post, "/upload/drive/v2/files", "uploadType=multipart"),
                token, meta, File.ReadAllBytes(localPath), ct);
        }

        internal static SAWSResponse UploadSmilFile(string token, string folderID, string localPath, CancellationToken ct, string targetName = null)
        {
            // The two upload methods differ only in the MIME type given in the metadata.
            return _upload(token, folderID, localPath, "application/smil", ct, targetName);
        }

        internal static SAWSResponse UploadFile(string token, string folderID, string localPath, CancellationToken ct, string targetName = null)
        {
            return _upload(token, folderID, localPath, "application/octet-stream", ct, targetName);
        }

        internal static SAWSResponse GetFileInfo(string token, string fileID, CancellationToken ct)
        {
            // With no metadata and no body, this is a plain GET of the file's record.
            return GoogleAPIMultipartRequestAsync(_request(HttpMethod.Get, "/drive/v2/files/" + fileID), token, null, null, ct);
        }

        internal static SAWSResponse CopyFile(string token, string fileID, string folderID, string targetName, CancellationToken ct)
        {
            // The copy metadata sets no MimeType. Title is null when targetName is null.
            var meta = new SAWebFileMeta { Title = targetName, Parents = new[] { new SAWebParent { ID = folderID } } };
            return GoogleAPIMultipartRequestAsync(_request(HttpMethod.Post, "/drive/v2/files/" + fileID + "/copy"), token, meta, null, ct);
        }
    }
}
