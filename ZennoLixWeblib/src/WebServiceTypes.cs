using System;
using System.Collections.Generic;
using System.Net.Http;

namespace ZennoLix.Weblib
{
    public enum PlayerChangeMode
    {
        Add,
        Remove,
        Update,
        JobStatus,
        Done
    }

    public enum NetworkStatus
    {
        Connected,
        Disconnected
    }

    public enum WebServiceErrorType
    {
        None,
        NetworkError,
        ServerError
    }

    public enum SAWebRequestType
    {
        None
    }

    public class WebServiceStatus
    {
        /// <summary>
        /// IsEnabled and IsConnect are separate flags. Player jobs refuse to run unless both are
        /// true.
        /// </summary>
        public bool IsEnabled { get; set; }
        public bool IsConnect { get; set; }
        public WebServiceErrorType ErrorType { get; set; }
        public string ErrorMessage { get; set; }
    }

    /// <summary>One call to the signage service or to the upload host.</summary>
    internal class SAWSRequest
    {
        /// <summary>
        /// Host and Port choose the target service. RequestUri is the path, and QueryString is kept
        /// apart from it.
        /// </summary>
        internal string Host { get; set; }
        internal int Port { get; set; }
        internal HttpMethod Method { get; set; }
        internal string RequestUri { get; set; }
        internal string QueryString { get; set; }
        internal IEnumerable<string> AcceptMediaType { get; set; }
        internal IEnumerable<KeyValuePair<string, string>> Cookie { get; set; }
        internal TimeSpan? WaitTimeout { get; set; }
    }

    /// <summary>
    /// Immutable once constructed. It records under which name, ID and etag a local file ended up
    /// on the drive.
    /// </summary>
    public class SAWebUploadFileInfo
    {
        public string TargetName { get; private set; }
        public string FileID { get; private set; }
        public string FileEtag { get; private set; }

        public SAWebUploadFileInfo(string targetName, string fileID, string fileEtag)
        {
            TargetName = targetName;
            FileID = fileID;
            FileEtag = fileEtag;
        }
    }

    /// <summary>
    /// Files of one upload: scripts go to RootFolderPath, media to MediaFolderPath (paths on the
    /// drive). Keyed by local path; nothing is removed, so the order stays the order added.
    /// </summary>
    public class SAWebUploadFileEntity
    {
        public string RootFolderPath { get; private set; }
        public string MediaFolderPath { get; private set; }
        public Dictionary<string, SAWebUploadFileInfo> ScriptFiles { get; private set; }
        public Dictionary<string, SAWebUploadFileInfo> MediaFiles { get; private set; }
        /// <summary>
        /// Recomputed on every read from the two dictionaries.
        /// </summary>
        public int TotalFileCount { get { return ScriptFiles.Count + MediaFiles.Count; } }

        public SAWebUploadFileEntity(string rootFolderPath, string mediaFolderPath)
        {
            RootFolderPath = rootFolderPath;
            MediaFolderPath = mediaFolderPath;
            ScriptFiles = new Dictionary<string, SAWebUploadFileInfo>();
            MediaFiles = new Dictionary<string, SAWebUploadFileInfo>();
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate local path. Scripts and media are kept in separate
        /// dictionaries, so one path may appear once in each.
        /// </summary>
        public void AddScriptFile(string localPath, SAWebUploadFileInfo info)
        {
            ScriptFiles.Add(localPath, info);
        }

        public void AddMediaFile(string localPath, SAWebUploadFileInfo info)
        {
            MediaFiles.Add(localPath, info);
        }
    }
}
