// Stand-in for Microsoft.WindowsAPICodePack.Shell: the Windows shell objects and their property
// system, for the properties the program reads. The shell is not here, so this is a plain stand-in:
// an image's pixel size is read from the file itself; media duration, title and thumbnails have no
// value (null), which the callers already treat as "unknown".
using System;
using System.Drawing;
using System.IO;
using Microsoft.WindowsAPICodePack.Shell.PropertySystem;

namespace Microsoft.WindowsAPICodePack.Shell
{
    /// <summary>
    /// Wraps a file or folder path that must exist on creation, and answers properties and
    /// thumbnails from that path with GDI+ and plain file reads instead of the Windows shell
    /// property store, so only image pixel sizes and image thumbnails ever carry a value.
    /// </summary>
    public class ShellObject : IDisposable
    {
        internal string Path { get; private set; }

        internal ShellObject(string path)
        {
            if (!File.Exists(path) && !Directory.Exists(path))
                throw new FileNotFoundException("The shell item does not exist.", path);
            Path = path;
        }

        public static ShellObject FromParsingName(string parsingName)
        {
            return new ShellObject(parsingName);
        }

        public ShellProperties Properties { get { return new ShellProperties(this); } }

        public ShellThumbnail Thumbnail { get { return new ShellThumbnail(Path); } }

        public void Dispose()
        {
        }
    }

    public class ShellFile : ShellObject
    {
        private ShellFile(string path) : base(path)
        {
        }

        public static ShellFile FromFilePath(string path)
        {
            return new ShellFile(path);
        }
    }

    public class ShellProperties
    {
        private readonly ShellObject m_owner;

        internal ShellProperties(ShellObject owner)
        {
            m_owner = owner;
        }

        public SystemPropertySet System { get { return new SystemPropertySet(); } }

        /// <summary>
        /// Only the two image-size keys get a value, decoded from the file by GDI+; other keys and
        /// non-image files give a null value, where the shell reads its property store.
        /// </summary>
        public IShellProperty GetProperty(PropertyKey key)
        {
            if (key.Equals(SystemProperties.System.Image.HorizontalSize) || key.Equals(SystemProperties.System.Image.VerticalSize))
            {
                try
                {
                    using (var fs = File.OpenRead(m_owner.Path))
                    using (var img = Image.FromStream(fs, false, false))
                    {
                        uint size = (uint)(key.Equals(SystemProperties.System.Image.HorizontalSize) ? img.Width : img.Height);
                        return new ShellProperty<uint?>(size);
                    }
                }
                catch (ArgumentException)
                {
                    // Not an image: no value, as the shell gives.
                }
            }
            return new ShellProperty<object>(null);
        }

        public class SystemPropertySet
        {
            public ShellProperty<string> Title { get { return new ShellProperty<string>(null); } }
            public MediaProperties Media { get { return new MediaProperties(); } }
        }

        public class MediaProperties
        {
            /// <summary>Media length in 100 ns units; unknown here.</summary>
            public ShellProperty<ulong?> Duration { get { return new ShellProperty<ulong?>(null); } }
        }
    }

    public class ShellThumbnail
    {
        private readonly string m_path;

        internal ShellThumbnail(string path)
        {
            m_path = path;
        }

        public ShellThumbnailFormatOption FormatOption { get; set; }

        /// <summary>
        /// An image file gives itself scaled to fit 256 x 256, as the shell's image thumbnail
        /// provider does; any other file has no thumbnail provider here (null).
        /// </summary>
        public Bitmap Bitmap
        {
            get
            {
                try
                {
                    using (var fs = File.OpenRead(m_path))
                    using (var img = Image.FromStream(fs))
                    {
                        double scale = Math.Min(1.0, 256.0 / Math.Max(img.Width, img.Height));
                        return new Bitmap(img, Math.Max(1, (int)(img.Width * scale)), Math.Max(1, (int)(img.Height * scale)));
                    }
                }
                catch (ArgumentException)
                {
                    return null;
                }
            }
        }
    }

    public enum ShellThumbnailFormatOption
    {
        Default,
        ThumbnailOnly,
        IconOnly
    }
}

namespace Microsoft.WindowsAPICodePack.Shell.PropertySystem
{
    public interface IShellProperty
    {
        object ValueAsObject { get; }
    }

    public class ShellProperty<T> : IShellProperty
    {
        public ShellProperty(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }

        public object ValueAsObject { get { return Value; } }

        /// <summary>
        /// Ignores the format options, unlike the library, which formats through the property's
        /// shell description.
        /// </summary>
        public string FormatForDisplay(PropertyDescriptionFormatOptions format)
        {
            return Value == null ? string.Empty : Value.ToString();
        }
    }

    public enum PropertyDescriptionFormatOptions
    {
        None = 0
    }

    public struct PropertyKey
    {
        public Guid FormatId { get; private set; }
        public int PropertyId { get; private set; }

        public PropertyKey(Guid formatId, int propertyId) : this()
        {
            FormatId = formatId;
            PropertyId = propertyId;
        }
    }

    public static class SystemProperties
    {
        public static class System
        {
            public static class Image
            {
                private static readonly Guid s_imageSummary = new Guid("6444048F-4C8B-11D1-8B70-080036B11A03");
                public static PropertyKey HorizontalSize { get { return new PropertyKey(s_imageSummary, 3); } }
                public static PropertyKey VerticalSize { get { return new PropertyKey(s_imageSummary, 4); } }
            }
        }
    }
}
