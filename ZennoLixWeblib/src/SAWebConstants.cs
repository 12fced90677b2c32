using System;

namespace ZennoLix.Weblib
{
    /// <summary>
    /// Settings of the signage web service and of the file-upload host. The defaults are the
    /// service's own; the environment variables SIGNAGE_ADDRESS, SIGNAGE_PORT and
    /// SIGNAGE_UPLOAD_URL (scheme://host:port) or the setters point a run at another server.
    /// </summary>
    public static class SAWebConstants
    {
        public static string SignageAddress { get; set; }
        public static int SignagePort { get; set; }
        public static string SignageNetUri { get; set; }
        public static string SignageDriveUri { get; set; }
        public static string SignagePlaylistUri { get; set; }
        public static string SignageSwapUri { get; set; }
        public static string SignDriveFolder { get; set; }

        public static string UploadScheme { get; set; }
        public static string UploadAddress { get; set; }
        public static int UploadPort { get; set; }

        /// <summary>Seconds.</summary>
        public static int DefaultWebRequestTimeout { get; set; }

        /// <summary>Network the service registers on Enable, and the drive account it attaches.</summary>
        public static string NetworkName { get; set; }
        public static string NetworkPassword { get; set; }
        public static string DriveAccount { get; set; }

        public const string REG_SIGNAPP = @"Software\ZennoLix\SignApp";
        public const string REG_NETID = "NetID";

        static SAWebConstants()
        {
            SignageAddress = Environment.GetEnvironmentVariable("SIGNAGE_ADDRESS") ?? "api.drive-service.example";
            int port;
            SignagePort = int.TryParse(Environment.GetEnvironmentVariable("SIGNAGE_PORT"), out port) ? port : 80;
            SignageNetUri = "/v2dev/networks";
            SignageDriveUri = "/v2dev/drives";
            SignagePlaylistUri = "/v2dev/playlists";
            SignageSwapUri = "/v2dev/swap.html";
            SignDriveFolder = "SignageDrive";

            Uri upload;
            if (!Uri.TryCreate(Environment.GetEnvironmentVariable("SIGNAGE_UPLOAD_URL") ?? "https://www.googleapis.com", UriKind.Absolute, out upload))
                upload = new Uri("https://www.googleapis.com");
            UploadScheme = upload.Scheme;
            UploadAddress = upload.Host;
            UploadPort = upload.Port;

            DefaultWebRequestTimeout = 30;
            NetworkName = Environment.MachineName;
            NetworkPassword = string.Empty;
            DriveAccount = Environment.GetEnvironmentVariable("SIGNAGE_ACCOUNT") ?? string.Empty;
        }
    }
}
