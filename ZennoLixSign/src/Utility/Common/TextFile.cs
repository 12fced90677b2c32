using System.IO;
using System.Text;

namespace ZennoLix.Utility
{
    public static class TextFile
    {
        /// <summary>
        /// A reader for a text file of unknown encoding: a byte order mark decides; without one, text
        /// that is valid UTF-8 is read as UTF-8, anything else in the system code page.
        /// </summary>
        public static StreamReader StreamReaderWithEncodingDetection(Stream stream)
        {
            Encoding encoding = Encoding.Default;
            if (stream.CanSeek)
            {
                long start = stream.Position;
                var bytes = new byte[stream.Length - start];
                int read = 0, n;
                while (read < bytes.Length && (n = stream.Read(bytes, read, bytes.Length - read)) > 0)
                    read += n;
                stream.Position = start;
                try
                {
                    new UTF8Encoding(false, true).GetString(bytes, 0, read);
                    encoding = Encoding.UTF8;
                }
                catch (DecoderFallbackException)
                {
                }
            }
            return new StreamReader(stream, encoding, true);
        }
    }
}
