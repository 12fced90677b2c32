/*
 * Static helpers for a WPF desktop app. They read media dimensions (FFProbe for video, Windows
 * shell properties for images), convert images between GDI+ Bitmap/Image and WPF
 * BitmapImage/BitmapSource, validate file names and IPv4 strings, convert integer lists to and
 * from range strings, and zip, unzip and copy directories. Several methods report failure through
 * a bool, a null or an empty result instead of throwing. BitmapToBitmapSource first resizes
 * through ShrinkImage, then runs the HBITMAP conversion on the application dispatcher when it is
 * called from another thread. GetFirmwareCompatibleListByTag relies on ExtractZip and reuses an
 * extraction folder whose name comes from the archive's write time.
 */
using ZennoLix.Localization;
using ICSharpCode.SharpZipLib.Zip;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Translator.Item;
using Microsoft.WindowsAPICodePack.Shell;
using Microsoft.WindowsAPICodePack.Shell.PropertySystem;
using Newtonsoft.Json;
using NReco.VideoInfo;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

#pragma warning disable

namespace ZennoLix.Sign.Utility
{
    public static class CommonAPIs
    {
        /// <summary>
        /// Frees the GDI bitmap handle that Bitmap.GetHbitmap creates in _create_BitmapSource;
        /// without this call each conversion would leave one GDI object allocated.
        /// </summary>
        [DllImport("gdi32.dll")]
        static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Total character budget that AvailableFileLength reduces by the resource suffix length
        /// and the export path length.
        /// </summary>
        private const int WINDOWS_MAX_PATH = 250;  // only 250 to avoid to break the max path, original is 259

        /// <summary>
        /// One FFProbe instance is shared by every call to GetVideoResolution.
        /// </summary>
        private static NReco.VideoInfo.FFProbe _ffProbe = new FFProbe();

        /// <summary>
        /// this function uses 0 to represent unknown resolution.
        /// </summary>
        /// <param name="video_path"></param>
        /// <param name="videoSize"></param>
        /// <returns></returns>
        public static bool GetVideoResolution(string video_path, out System.Drawing.Size videoSize)
        {
            // Size starts at 0x0, so a file that has no video stream still returns true with both
            // dimensions 0; only an exception (a path that cannot form a URI, or a probe failure)
            // returns false.
            videoSize = new System.Drawing.Size();

            try
            {
                int width = 0, height = 0;

                // new Uri needs an absolute path or URI; a relative path throws
                // UriFormatException, which the catch turns into false. LocalPath gives ffprobe a
                // plain file path.
                MediaInfo mediaInfo = _ffProbe.GetMediaInfo((new Uri(video_path)).LocalPath);

                foreach (var stream in mediaInfo.Streams)
                {
                    // Only the first stream whose codec type is video is used; audio and other
                    // streams are skipped.
                    if (stream.CodecType == "video")
                    {
                        width = stream.Width;
                        height = stream.Height;
                        break;
                    }
                }

                videoSize.Width = width;
                videoSize.Height = height;
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Assumes the list is already sorted by the same comparer and scans linearly to the first
        /// element that is not less than item. The new item therefore goes before existing equal
        /// elements: adding 3 to [1,3,3,5] stops at i = 1 and inserts there. A null comparer falls
        /// back to Comparer&lt;T&gt;.Default.
        /// </summary>
        public static void AddSorted<T>(this IList<T> list, T item, IComparer<T> comparer = null)
        {
            if (comparer == null)
                comparer = Comparer<T>.Default;

            int i = 0;
            while (i < list.Count && comparer.Compare(list[i], item) < 0)
                i++;

            list.Insert(i, item);
        }

        #region COMMON API
        /// <summary>
        /// Get Local IP Address
        /// </summary>
        /// <returns></returns>
        public static string GetLocalIPAddress()
        {
            IPHostEntry host;
            // Resolves the machine's own host name and returns the first IPv4 address in the order
            // DNS returns them; IPv6 entries are skipped and null means none was found. Exceptions
            // from Dns are not caught here.
            host = Dns.GetHostEntry(Dns.GetHostName());
            foreach (IPAddress ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    return ip.ToString();
                }
            }
            return null;
        }

        /// <summary>
        /// The method is fork from WinForm.PictureBox
        /// An alias of Image.FromFile
        /// </summary>
        /// <param name="filepath"></param>
        /// <returns></returns>
        public static BitmapImage GetBitmapImage(Uri filepath, int DecodeWidth = 0)
        {
            BitmapImage _bitmapImage = new BitmapImage();
            _bitmapImage.BeginInit();
            _bitmapImage.UriSource = filepath;

            #region Following steps help WPF to release the file handle after FromFile loadings the bitmap
            // Following two crticial steps help WPF to release the file handle after FromFile loadings the bitmap
            _bitmapImage.CreateOptions = BitmapCreateOptions.IgnoreColorProfile;
            _bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            #endregion

            // A DecodeWidth of 0 keeps the full size. Setting only the width makes WPF scale the
            // height to keep the aspect ratio, so a 4000x3000 file with DecodeWidth 800 decodes to
            // 800x600.
            if (DecodeWidth != 0)
            {
                _bitmapImage.DecodePixelWidth = DecodeWidth;
            }
            _bitmapImage.EndInit();
            // Freezing makes the bitmap read-only so it can be used from threads other than the
            // one that loaded it.
            _bitmapImage.Freeze();

            return _bitmapImage;
        }

        public static bool GetImageResolution(Uri fileUri, out System.Drawing.Size szImage)
        {
            // A missing file gives Size.Empty and false. Otherwise the method returns true even
            // when the shell cannot report a dimension; that dimension is then 0.
            if (!System.IO.File.Exists(fileUri.LocalPath)) {
                szImage = System.Drawing.Size.Empty;
                return false;
            }

            szImage = new System.Drawing.Size();
            // Dimensions come from the Windows property system (System.Image.HorizontalSize and
            // VerticalSize), not from decoding the image; the ShellFile is disposed as soon as
            // both values are read.
            using (ShellFile sFile = ShellFile.FromFilePath(fileUri.LocalPath)) {
                string sWidth = _get_shell_property_value(sFile.Properties.GetProperty(SystemProperties.System.Image.HorizontalSize));
                string sHeight = _get_shell_property_value(sFile.Properties.GetProperty(SystemProperties.System.Image.VerticalSize));
                // An empty string from _get_shell_property_value means the property is absent and
                // maps to 0; text that is not numeric makes Convert.ToInt32 throw, and nothing
                // here catches it.
                szImage.Width = sWidth.Length == 0 ? 0 : Convert.ToInt32(sWidth);
                szImage.Height = sHeight.Length == 0 ? 0 : Convert.ToInt32(sHeight);
            }
            return true;
        }

        /// <summary>
        /// The method is fork from WinForm.PictureBox
        /// An alias of Image.FromFile
        /// </summary>
        /// <param name="filepath"></param>
        /// <returns></returns>
        public static System.Drawing.Image GetImage(Uri filepath)
        {
            // A missing file or another I/O error gives null; other exceptions, such as invalid
            // image data rejected by Image.FromStream, reach the caller.
            try
            {
                // The whole file is copied into memory so the FileStream can close on return and
                // leave no lock on the file. The MemoryStream is left open because GDI+ needs the
                // source stream for the lifetime of an image created from it.
                using (var fs = new System.IO.FileStream(filepath.LocalPath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    var imageBytes = new byte[fs.Length];
                    fs.Read(imageBytes, 0, (int)fs.Length);
                    var ms = new System.IO.MemoryStream();
                    ms.Write(imageBytes, 0, (int)fs.Length);
                    return System.Drawing.Image.FromStream(ms);
                }
            }
            catch (System.IO.FileNotFoundException)
            {
                return null;
            }
            catch (System.IO.IOException)
            {
                return null;
            }
        }


        /// <summary>
        /// Delegate type that lets Dispatcher.Invoke call _create_BitmapSource with the bitmap as
        /// its argument.
        /// </summary>
        private delegate BitmapSource CreateBitmapSourceCallback(System.Drawing.Bitmap bitmap);
        /// <summary>
        /// Converts through an HBITMAP: GetHbitmap makes a GDI copy, CreateBitmapSourceFromHBitmap
        /// builds the WPF source from it, and the finally block frees the handle even if the
        /// conversion throws.
        /// </summary>
        private static BitmapSource _create_BitmapSource(System.Drawing.Bitmap bitmap)
        {
            IntPtr _hBitmap = bitmap.GetHbitmap();
            BitmapSource bitmapSrc = null;
            try
            {
                bitmapSrc = Imaging.CreateBitmapSourceFromHBitmap(_hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                DeleteObject(_hBitmap);
            }
            return bitmapSrc;
        }

        /// <summary>
        /// The method is fork from WinFormBitmap
        /// </summary>
        /// <param name="bitmap"></param>
        /// <returns></returns>
        public static BitmapSource BitmapToBitmapSource(Bitmap bitmap, int DecodeWidth = 0)
        {
            try
            {
                // The target width defaults to the source width, and the height is scaled in
                // proportion and truncated to int: a 1920x1080 bitmap with DecodeWidth 960 calls
                // ShrinkImage(bitmap, 960, 540).
                double DecodePixelWidth = (DecodeWidth != 0) ? DecodeWidth : bitmap.Width;

                // ShrinkImage always returns a new image (a clone or a resized copy), so disposing
                // it here leaves the caller's bitmap intact.
                using (var newimage = (System.Drawing.Bitmap)ShrinkImage(bitmap, (int)DecodePixelWidth, (int)(DecodePixelWidth * bitmap.Height / bitmap.Width)))
                {
                    // Off the UI thread, the conversion runs through a synchronous Invoke on the
                    // application dispatcher, so the returned BitmapSource is created on that
                    // thread.
                    if (InvokeRequired == true)
                    {
                        return Application.Current.Dispatcher.Invoke(new CreateBitmapSourceCallback(_create_BitmapSource), newimage) as BitmapSource;
                    }
                    else
                    {
                        return _create_BitmapSource(newimage);
                    }
                }
            }
            catch (NullReferenceException)
            {
                // Any failure, including a null bitmap, yields an empty BitmapImage instead of
                // null, so callers always receive an object.
                return new BitmapImage();
            }
            catch (Exception e)
            {
                string msg = e.Message;

                return new BitmapImage();
            }
        }

        /// <summary>
        /// Compares the calling thread's dispatcher with the application's.
        /// Dispatcher.CurrentDispatcher creates a dispatcher for a thread that has none, so on a
        /// worker thread the two differ and this is true.
        /// </summary>
        private static bool InvokeRequired
        {
            get { return (System.Windows.Threading.Dispatcher.CurrentDispatcher != Application.Current.Dispatcher); }
        }

        //https://en.wikipedia.org/wiki/BMP_file_format
        //https://stackoverflow.com/a/12273211/8214224
        //https://stackoverflow.com/a/54068033/8214224
        public static bool ConvertBitmapImageToImage(out System.Drawing.Image img, BitmapImage bmp)
        {
            img = default(System.Drawing.Image);

            try
            {
                using (var memoryStream = new System.IO.MemoryStream())
                {
                    // The WPF frame is encoded to JPEG in memory and decoded again by GDI+. The
                    // image data therefore goes through JPEG compression on the way.
                    var encoder = new JpegBitmapEncoder() { Frames = { BitmapFrame.Create(bmp) } };
                    encoder.Save(memoryStream);
                    // This bitmap is backed by memoryStream. The next statement copies it into
                    // img, so img stays usable after the using block disposes the stream.
                    System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(memoryStream);
                    /* Width 和 Height 在bmp會被Clone成真實尺寸，不能有縮放 */
                    img = new System.Drawing.Bitmap(bitmap);
                }
            }
            catch (Exception)
            {
                // Any encoding or decoding failure ends with img null and a false return.
                img = null;
            }

            return (img != null);
        }

        /// <summary>
        /// Original code is from -
        /// https://stackoverflow.com/a/20486890/8214224
        /// </summary>
        /// <param name="img_input"></param>
        /// <param name="minWidth"></param>
        /// <param name="minHeight"></param>
        /// <returns></returns>
        public static System.Drawing.Image ShrinkImage(System.Drawing.Image img_input, int minWidth, int minHeight)
        {
            if (img_input == null)
            {
                return null;
            }

            // Works on a clone, so the input is never changed and the result can always be
            // disposed on its own.
            var img_intermedia = (System.Drawing.Image)img_input.Clone();

            var size = img_intermedia.Size;
            // Only the longer side is bounded: landscape images by minWidth, portrait and square
            // ones by minHeight, and the other side is scaled with integer division. For example,
            // 4000x3000 with minWidth 800 becomes 800x600, and 1000x2000 with minHeight 500
            // becomes 250x500. Images already within the bound keep their size and are never
            // enlarged.
            if (size.Width > size.Height)
            {
                if (size.Width > minWidth)
                {
                    size.Height = minWidth * size.Height / size.Width;
                    size.Width = minWidth;
                }
            }
            else
            {
                if (size.Height > minHeight)
                {
                    size.Width = minHeight * size.Width / size.Height;
                    size.Height = minHeight;
                }
            }

            // The image is redrawn only when the size changed; otherwise the clone is returned as
            // it is.
            if (size != img_intermedia.Size)
            {
                var bitmap = new System.Drawing.Bitmap(size.Width, size.Height);
                using (var g = System.Drawing.Graphics.FromImage(bitmap))
                {
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.DrawImage(img_intermedia, new System.Drawing.Rectangle(new System.Drawing.Point(0, 0), size),
                        new System.Drawing.Rectangle(new System.Drawing.Point(0, 0), img_intermedia.Size),
                        System.Drawing.GraphicsUnit.Pixel);
                }
                img_intermedia = bitmap;
            }

            return img_intermedia;
        }

        /// <summary>
        /// Parses with the current culture, so separators follow the user's settings: in a culture
        /// that uses a comma as the decimal separator, "1,5" with NumberStyles.Float counts as
        /// numeric.
        /// </summary>
        public static bool isNumeric(string val, NumberStyles NumberStyle)
        {
            Double result;
            return Double.TryParse(val, NumberStyle, CultureInfo.CurrentCulture, out result);
        }
        #endregion

        #region General Validation
        /// <summary>
        /// Only the file-name part is checked, so a directory part may contain these characters.
        /// Any space, apostrophe or plus fails, for example "a b.txt".
        /// </summary>
        public static bool isFilenameValid(string filename)
        {
            bool isValid = true;
            if (System.IO.Path.GetFileName(filename).Contains(" ") ||
                System.IO.Path.GetFileName(filename).Contains("'") ||
                System.IO.Path.GetFileName(filename).Contains("+"))
            {
                isValid = false;
            }
            return isValid;
        }

        /// <summary>
        /// Validate the format is "999.999.999.999" and each number should less than 256.
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public static bool isIPAddressValid(string address)
        {
            if (!Regex.IsMatch(address, @"\b\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}\b")) {
                return false;
            }
            IPAddress ip;
            return IPAddress.TryParse(address, out ip);
        }

        /// <summary>
        /// Pleas verify "ip" with isIPAddressValid first, and then use this function.
        /// </summary>
        /// <param name="ip">IP</param>
        /// <returns></returns>
        public static string GetIPDomain(string ip)
        {
            if (!isIPAddressValid(ip)) {
                return string.Empty;
            }

            IPAddress val;
            if (!IPAddress.TryParse(ip, out val)) {
                return string.Empty;
            }
            return ip.Substring(0, ip.LastIndexOf('.'));
        }

        public static bool isNameValidToPath(string name)
        {
            // Path-invalid characters are checked first, then characters forbidden in file names,
            // including both slashes and the colon, so the name must be a single path segment:
            // "a/b" fails. A null name throws.
            char[] invalidPathChars = System.IO.Path.GetInvalidPathChars();
            int pos = name.IndexOfAny(invalidPathChars);

            // If we got a hit, return false
            if (pos != -1)
                return false;

            char[] invalidFilenameChars = { '<', '>', ':', '"', '/', '\\', '|', '?', '*' };
            pos = name.IndexOfAny(invalidFilenameChars);

            // If we got a hit, return false
            if (pos != -1)
                return false;

            return true;
        }
        #endregion

        #region Array Convert to Range String / Range String Convert to Array
        /// <summary>
        /// Convert {2,3,4,5,8,9,10,26} to 2-5,8-10,26
        /// </summary>
        /// <param name="integers"></param>
        /// <returns></returns>
        public static string ConvertToRangeExpansion(List<int> integers)
        {
            // Duplicates are removed and the values sorted first, so the input order does not
            // matter.
            List<int> setOfDistinctIntegers = integers.Distinct().ToList();
            setOfDistinctIntegers.Sort();
            List<string> rangeStringList = new List<string>();

            // An empty list gives an empty string, and one distinct value gives just that number.
            if (0 == setOfDistinctIntegers.Count)
            {
                return string.Empty;
            }
            else if (1 == setOfDistinctIntegers.Count)
            {
                return setOfDistinctIntegers[0].ToString();
            }

            int rangeStringBegin = setOfDistinctIntegers[0];
            int rangeStringEnd = setOfDistinctIntegers[0];
            // Trace for {2,3,4,5,8,9,10,26}: the run grows 2..5; the gap at 8 emits "2-5" and
            // starts a new run; 9 and 10 extend it; the gap at the last value, 26, emits "8-10",
            // and the final branch adds "26".
            for (int i = 1; i < setOfDistinctIntegers.Count; i++)
            {
                int current = setOfDistinctIntegers[i];

                if (current == rangeStringEnd + 1)
                {
                    rangeStringEnd = current;
                    if (i != setOfDistinctIntegers.Count - 1)
                        continue;
                }

                // This point is reached when the run breaks at a gap or when current is the last
                // value; the run is written as "a-b", or as one number if it holds a single value.
                if (rangeStringBegin != rangeStringEnd)
                    rangeStringList.Add(string.Format("{0}-{1}", rangeStringBegin, rangeStringEnd));
                else
                    rangeStringList.Add(rangeStringBegin.ToString());

                // Before the end, current starts the next run. At the end, a current value that
                // did not extend the run is its own single-value run and is added separately.
                if (i != setOfDistinctIntegers.Count - 1)
                {
                    rangeStringBegin = current;
                    rangeStringEnd = current;
                }
                else if (rangeStringEnd != current)
                {
                    rangeStringList.Add(current.ToString());
                }
            }
            // Runs are joined with a comma and a space, giving "2-5, 8-10, 26".
            return string.Join(", ", rangeStringList);
        }

        /// <summary>
        /// 2-5, 8- 10, 26 to {2,3,4,5,8,9,10,26}
        /// </summary>
        /// <param name="rangeString"></param>
        /// <returns>Empty value is returned if the format is wrong.</returns>
        public static List<int> ParseRangeExpansion(string rangeString)
        {
            bool valid = true;
            List<int> expandedIntegers = new List<int>();

            Regex regNumber = new Regex(@"(-?\d+)");
            Regex regRange = new Regex(@"(?<f>-?\d+)-(?<s>-?\d+)");

            // Each comma-separated item must be valid; one bad item clears everything. An empty
            // input or "1,,2" therefore gives an empty list, because an empty item matches neither
            // regex.
            foreach (var item in rangeString.Split(new char[] { ',' }))
            {
                // All spaces are removed from the item, so "8- 10" becomes "8-10".
                string str = item.Replace(" ", string.Empty);

                //
                // (-5) - (-0) ...
                //

                if (regRange.IsMatch(str))
                {
                    // Range form. Re-formatting the parsed pair must reproduce the item exactly,
                    // which rejects leading zeros and trailing text ("08-10", "2-5x"), and first
                    // must not exceed second, so "5-2" fails. Negatives work: "-5--1" gives
                    // -5..-1. A failed range does not fall through to the single-number branch.
                    var result = regRange.Match(str, 0);
                    // Numbers outside the int range make Convert.ToInt32 throw OverflowException,
                    // which this method does not catch.
                    int first = Convert.ToInt32(result.Groups["f"].Value);
                    int second = Convert.ToInt32(result.Groups["s"].Value);

                    if (first <= second && string.Format("{0}-{1}", first, second) == str)
                    {
                        // The count is second - first + 1, so "2-5" adds 2, 3, 4 and 5.
                        expandedIntegers.AddRange(Enumerable.Range(first, second - first + 1).Select(v => Convert.ToInt32(v)));
                        continue;
                    }
                }

                //
                // (-5) (-4) (-3) (-2) (-1) (-0) ...
                //

                else if (regNumber.IsMatch(str))
                {
                    var result = regNumber.Match(str, 0);
                    // The matched number must be the whole item: "-3" is accepted, "3a" is not.
                    if (result.Groups[1].Success && result.Value == str)
                    {
                        expandedIntegers.Add(Convert.ToInt32(result.Value));
                        continue;
                    }
                }

                // find invalid source ....
                valid = false;
                break;
            }

            // Partial results are discarded, so the caller gets either every value or an empty
            // list.
            if (!valid)
            {
                expandedIntegers.Clear();
            }

            return expandedIntegers;
        }
        #endregion

        public static void OpenByWindowsProgram(Uri uri)
        {
            string path = uri.LocalPath;
            if (path == null || path == "")
                return;

            // A missing file is ignored silently.
            if (!System.IO.File.Exists(path))
                return;

            try
            {
                // Any error from starting the process is swallowed.
                System.Diagnostics.Process.Start(path);
            }
            catch { }
        }

        public static int AvailableFileLength
        {
            get
            {
                // Reserves the larger of the two suffix lengths. For example, with suffixes of 20
                // and 40 and an export path length of 90, the result is 250 - 40 - 90 = 120.
                int editResourceLength = Math.Max(ResourcePool.GetInstance().AdditinalLength, PowerPointTranslateHelper.ADDITINAL_LENGTH);
                return WINDOWS_MAX_PATH - editResourceLength - AvailableExportPathLength;
            }
        }

        public static int AvailableExportPathLength
        {
            get
            {
                // The longer of the working path and the current presentation's user-resource
                // image path, so the budget covers whichever is longer.
                Presentation presentation = EditInfoManager.GetInstance().CurrentPresentation;
                int connectStringLen = Math.Max(ResourcePool.GetInstance().WorkingPath.Length,
                    PresentationParser.GetEditUserResourceImg(presentation).Length);
                return connectStringLen;
            }
        }

        static string _get_shell_property_value(IShellProperty value)
        {
            // A missing property or a null value gives an empty string, which GetImageResolution
            // turns into 0.
            if (value is null || value.ValueAsObject is null) {
                return string.Empty;
            }
            return value.ValueAsObject.ToString();
        }

        public static List<string> GetFirmwareCompatibleListByTag(Uri firmwarePath, string tag, string unzipBaseDir)
        {
            var result = new List<string>();
            try {
                // The extraction folder is named "pkg_" plus the archive's UTC last-write ticks.
                // An unchanged archive reuses an earlier extraction, and a rewritten archive gets
                // a new folder.
                var dirFirmProductType = new System.IO.DirectoryInfo(
                    $@"{System.IO.Path.Combine(unzipBaseDir, $"pkg_{System.IO.File.GetLastWriteTimeUtc(firmwarePath.LocalPath).Ticks.ToString()}")}")
                ;
                string errorMessage;
                // Extraction runs only when the folder is missing. Refresh is needed because
                // DirectoryInfo caches Exists from when it was created.
                if (!dirFirmProductType.Exists && ExtractZip(firmwarePath, dirFirmProductType, out errorMessage)) {
                    dirFirmProductType.Refresh();
                }
                if (dirFirmProductType.Exists) {
                    // Takes the first file named compatibility_list at any depth; if there is
                    // none, compatFileInfo is null and the resulting exception is caught below.
                    var compatFileInfo = dirFirmProductType.GetFiles("compatibility_list", System.IO.SearchOption.AllDirectories).FirstOrDefault();
                    using (var sr = new System.IO.StreamReader(compatFileInfo.FullName)) {
                        string line;
                        while ((line = sr.ReadLine()) != null) {
                            // Lines are key=value. The key is compared without case, and the value
                            // has its quotes stripped and is split on commas without trimming:
                            // MODEL="A1,B2" with tag "model" gives ["A1","B2"]. The first matching
                            // line wins.
                            var arrStr = line.Split('=');
                            if (string.Compare(arrStr[0], tag, true) == 0) {
                                var stringProductType = arrStr[1].Replace("\"", "");
                                result = stringProductType.Split(',').ToList();
                                break;
                            }
                        }
                    }
                }
            }
            catch {
                // Any failure, including a missing list file, returns an empty list.
                result.Clear();
            }
            return result;
        }

        /// <summary>
        /// Extract zip via ICSharpCode.SharpZipLib
        /// </summary>
        /// <param name="uriZipfile"></param>
        /// <param name="destDirectory"></param>
        public static bool ExtractZip(Uri uriZipfile, System.IO.DirectoryInfo destDirectory, out string errorMessage)
        {
            errorMessage = string.Empty;

            bool succ = true;
            try
            {
                FastZipEvents zipEvents = new FastZipEvents();

                // FastZip reports per-entry failures through these events instead of throwing. The
                // handlers clear the captured succ, so a partial failure returns false with
                // errorMessage still empty; only an exception fills errorMessage.
                zipEvents.DirectoryFailure += (object s, ICSharpCode.SharpZipLib.Core.ScanFailureEventArgs e) =>
                {
                    succ = false;
                };

                zipEvents.FileFailure += (object s, ICSharpCode.SharpZipLib.Core.ScanFailureEventArgs e) =>
                {
                    succ = false;
                };

                FastZip fz = new FastZip(zipEvents);

                fz.RestoreDateTimeOnExtract = true;
                // The empty filter extracts every entry, and RestoreDateTimeOnExtract gives
                // extracted files the timestamps stored in the archive.
                fz.ExtractZip(uriZipfile.LocalPath, destDirectory.FullName, "");
            }
            catch (Exception e)
            {
                errorMessage = e.Message;
                succ = false;
            }

            return succ;
        }

        /// <summary>
        /// Generate zip via ICSharpCode.SharpZipLib
        /// </summary>
        /// <param name="zipFile"></param>
        /// <param name="sourceDirectory"></param>
        public static bool CreateZip(Uri zipFile, System.IO.DirectoryInfo sourceDirectory, out string errorMessage)
        {
            errorMessage = string.Empty;
            try
            {
                FastZip fz = new FastZip();
                // recurse = true includes subdirectories, and the empty filter includes every
                // file.
                fz.CreateZip(zipFile.LocalPath, sourceDirectory.FullName, true, "");
            }
            catch (UnauthorizedAccessException)
            {
                // Access denial gets a localized message prefixed with the zip path in
                // parentheses; any other failure passes on the exception's message.
                errorMessage = "( " + zipFile.LocalPath + " ) " + LangManager.GetInstance().Text("Text.Global.NoPermissionSave");
                return false;
            }
            catch (Exception e)
            {
                errorMessage = e.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Directory.Delete must explicit expression target directory, or
        /// the target directory path doesn't exist the exception will be generated.
        /// </summary>
        /// <param name="srcDir"></param>
        /// <param name="targetDir"></param>
        /// <returns></returns>
        public static bool CopyAllDirectory(string srcDir, string targetDir, out string exceptionMessage, bool includeFiles = true, bool overwrite = true)
        {
            exceptionMessage = null;
            try
            {
                // The target is deleted completely first, so its previous contents are gone even
                // if a later step fails.
                if (System.IO.Directory.Exists(targetDir))
                    System.IO.Directory.Delete(targetDir, true);

                System.IO.Directory.CreateDirectory(targetDir);

                // All directories are created before any file is copied, so every copy finds its
                // parent folder, and empty directories are reproduced too.
                foreach (string s in System.IO.Directory.GetDirectories(srcDir, "*", System.IO.SearchOption.AllDirectories))
                {
                    // Each destination path replaces the srcDir text with targetDir: srcDir
                    // "C:\src" and targetDir "D:\dst" turn "C:\src\a\b" into "D:\dst\a\b".
                    System.IO.Directory.CreateDirectory(s.Replace(srcDir, targetDir));
                }

                // With includeFiles false, only the folder structure is copied.
                if (includeFiles)
                {
                    foreach (string s in System.IO.Directory.GetFiles(srcDir, "*", System.IO.SearchOption.AllDirectories))
                        System.IO.File.Copy(s, s.Replace(srcDir, targetDir), overwrite);
                }

                return true;
            }
            catch (Exception e)
            {
                exceptionMessage = e.Message;
                return false; 
            }
        }
    }
};
