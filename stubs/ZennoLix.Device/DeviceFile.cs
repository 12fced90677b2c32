// Stand-in for the player driver library (ZennoLix.Device): a file on the player's storage.
using System;

namespace ZennoLix.Device
{
    public enum FileType { None, Media }

    public class DeviceFile
    {
        public DeviceFile(string directory, string name, FileType type)
        {
            Directory = directory ?? string.Empty;
            Name = name ?? string.Empty;
            FileType = type;
        }

        public string Directory { get; set; }
        public string Name { get; set; }
        public FileType FileType { get; set; }
        /// <summary>Last write time on the player, UTC.</summary>
        public DateTime ModifiedTime { get; set; }
        public long Size { get; set; }
        public long TransferedSize { get; set; }

        /// <summary>"/dir/name" with '/' separators; the root is "/".</summary>
        public string FullName
        {
            get
            {
                var dir = Directory.Trim('/');
                return "/" + (dir.Length > 0 ? dir + "/" : "") + Name;
            }
        }

        public DeviceFile Clone()
        {
            return (DeviceFile)MemberwiseClone();
        }

        public Uri ResolveBaseUri(Uri baseUri)
        {
            return new Uri(baseUri, FullName.TrimStart('/'));
        }

        public override string ToString()
        {
            return FullName;
        }
    }
}
