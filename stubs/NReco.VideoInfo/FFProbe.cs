// Stand-in for NReco.VideoInfo, a wrapper around the ffprobe tool. It hands the work to ffprobe
// (the program's folder or the PATH, e.g. Debian's ffmpeg package) and reads its XML output.
// Without ffprobe the file is reported to have no streams, so no video stream is found.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace NReco.VideoInfo
{
    /// <summary>
    /// Runs the first ffprobe found, looking in the program folder before PATH, and keeps only each
    /// stream's codec type, width and height, with 0 for a missing size.
    /// </summary>
    public class FFProbe
    {
        public MediaInfo GetMediaInfo(string inputFile)
        {
            string tool = FindTool();
            if (tool == null)
                return new MediaInfo(new MediaInfo.StreamInfo[0]);

            var psi = new ProcessStartInfo(tool, "-v quiet -print_format xml -show_streams \"" + inputFile + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = true
            };
            using (var process = Process.Start(psi))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new FFProbeException("ffprobe failed with exit code " + process.ExitCode);
                var streams = XDocument.Parse(output).Descendants("stream").Select(s => new MediaInfo.StreamInfo(
                    (string)s.Attribute("codec_type"),
                    (int?)s.Attribute("width") ?? 0,
                    (int?)s.Attribute("height") ?? 0)).ToArray();
                return new MediaInfo(streams);
            }
        }

        private static string FindTool()
        {
            var dirs = new[] { AppDomain.CurrentDomain.BaseDirectory }
                .Concat((Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator));
            foreach (var dir in dirs.Where(d => d.Length > 0))
            {
                foreach (var name in new[] { "ffprobe.exe", "ffprobe" })
                {
                    string path = Path.Combine(dir, name);
                    if (File.Exists(path))
                        return path;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Holds streams only, unlike the library's MediaInfo, which also carries duration and format
    /// names.
    /// </summary>
    public class MediaInfo
    {
        public MediaInfo(StreamInfo[] streams)
        {
            Streams = streams;
        }

        public StreamInfo[] Streams { get; private set; }

        public class StreamInfo
        {
            public StreamInfo(string codecType, int width, int height)
            {
                CodecType = codecType;
                Width = width;
                Height = height;
            }

            public string CodecType { get; private set; }
            public int Width { get; private set; }
            public int Height { get; private set; }
        }
    }

    public class FFProbeException : Exception
    {
        public FFProbeException(string message) : base(message)
        {
        }
    }
}
