/*
 * Keeps a disk cache of images derived from resources: shell thumbnails, cropped, fitted and
 * stretched copies of images, and zipped full-screen widgets built around an image. StartUp must
 * run first, because it sets the cache folder and the Recent object that the thumbnail path
 * depends on. Each public getter builds a file name from the source's name, its last-write ticks
 * and the requested geometry. If that file already exists it is reused; otherwise it is rendered.
 * Either way the getter stamps the file's last-access time. Close then trims the folder to the
 * configured maximum by deleting the files with the oldest access times, so those stamps serve as
 * the recency record.
 */
namespace ZennoLix.Sign.Manager {
    using System;
    using System.IO;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Runtime.InteropServices;
    using System.Text.RegularExpressions;
    using System.Xml.XPath;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Runtime.ExceptionServices;
    using System.Security;

    using Microsoft.WindowsAPICodePack.Shell;

    using ZennoLix.Sign.Model;
    using ZennoLix.Sign.Utility;

    /// <summary>
    /// ResourcePool is a singleton that is responsible for handling cached thumbnails of various resources.
    /// </summary>
    public class ResourcePool {
        
        /// <summary>
        /// Created lazily by GetInstance on its first call; every later call returns the same
        /// object.
        /// </summary>
        static ResourcePool c_Instance;
        /// <summary>
        /// ResourcePool is a singleton. The method returns the only instance of ResourcePool.
        /// </summary>
        /// <returns>The only instance of ResourcePool.</returns>
        public static ResourcePool GetInstance() { 
            if(c_Instance == null) {
                c_Instance = new ResourcePool();
            }
            return c_Instance;
        }

        const int ADDITINAL_LENGTH = 60;
        /// <summary>
        /// Upper bound on the number of files Close leaves in the pool folder; set by StartUp.
        /// </summary>
        int m_MaxFiles;
        /// <summary>
        /// Stays empty until StartUp runs, so Path.Combine with it before then yields a bare file
        /// name relative to the current directory.
        /// </summary>
        string m_ResourcePoolDir = String.Empty;

        /// <summary>
        /// Stores the per-path unique names that the shell thumbnail file names are built from.
        /// </summary>
        Recent m_Recent;

        ResourcePool() { }

        /// <summary>
        /// Counts every file in the pool folder, including any not created by this class.
        /// </summary>
        private int FilesCount { 
            get {
                return Directory.GetFiles(m_ResourcePoolDir).Length;
            }
        }

        /// <summary>
        /// Returns the path of resource pool.
        /// </summary>
        public string WorkingPath { 
            get {
                return m_ResourcePoolDir;
            }
        }

        /// <summary>
        /// Returns the additional length for rectangle.
        /// </summary>
        public int AdditinalLength { 
            get {
                return ADDITINAL_LENGTH;
            }
        }

        /// <summary>
        /// Starts the ResourcePool.
        /// </summary>
        /// <param name="resource_pool_path">The path of resource pool.</param>
        /// <param name="max_files_count_in_resource_pool">The maximum files count in resource pool.</param>
        /// <param name="recent">The Recent that manages the recent visited package path.</param>
        public void StartUp(string resource_pool_path, int max_files_count_in_resource_pool, Recent recent) { 
            m_MaxFiles = max_files_count_in_resource_pool;
            m_ResourcePoolDir = resource_pool_path;

            // Creates the folder when missing, so the later existence checks and saves have a
            // target directory.
            if(!Directory.Exists(m_ResourcePoolDir)) {
                Directory.CreateDirectory(m_ResourcePoolDir);
            }

            m_Recent = recent;
        }

        /// <summary>
        /// Closes the ResourcePool.
        /// </summary>
        public void Close() { 
            // Example: with 120 files and a maximum of 100, the 20 files with the earliest
            // last-access times are deleted; at or under the maximum nothing is removed.
            int files_count = FilesCount;

            if(files_count <= m_MaxFiles) {
                return;
            }

            // Ascending by last-access time, so the first entries are the least recently served
            // files.
            string[] files = _getSortedFilesByUsedTime();
            for(int i = 0; i < files_count-m_MaxFiles; i++) {
                File.Delete(files[i]);
            }
        }

        /// <summary>
        /// Gets the thumbnail of src.
        /// </summary>
        /// <param name="src">The path of src.</param>
        /// <remarks>If the thumbnail 
        /// of src is not existed in ResourcePool, a thumbnail will be created and inserted 
        /// into ResourcePool. Otherwise, the exist one will be got from ResourcePool.</remarks>
        /// <returns>Returns the thumbnail of src.</returns>
        public Uri GetVideoThumbnail(Uri src) { 
            // When the shell cannot produce a thumbnail or the file is missing, the bundled
            // video.png is returned instead of null.
            Uri default_thumbnail = new Uri(Path.Combine(Settings.GetInstance().InternalImagesDir, "video.png"));
            return _get_windows_thumbnail(src, default_thumbnail);
        }

        /// <summary>
        /// Gets the thumbnail of video input.
        /// </summary>
        /// <returns>Returns the default thumbnail of video input.</returns>
        public Uri GetVideoinThumbnail() {
            // Always the bundled image; no cache file is read or written.
            Uri default_thumbnail = new Uri(Path.Combine(Settings.GetInstance().InternalImagesDir, "videoin.png"));
            return default_thumbnail;
        }

        /// <summary>
        /// Gets the thumbnail of text.
        /// </summary>
        /// <param name="src">The path of src.</param>
        /// <returns>Returns the default thumbnail of text.</returns>
        public Uri GetTextThumbnail(Uri src) {
            // The src argument is not read; the bundled text.png is always returned.
            Uri default_thumbnail = new Uri(Path.Combine(Settings.GetInstance().InternalImagesDir, "text.png"));
            return default_thumbnail;
        }

        /// <summary>
        /// Gets the thumbnail of file by getting the first frame of src.
        /// </summary>
        /// <param name="src">The path of src.</param>
        /// <remarks>If the thumbnail 
        /// of src is not existed in ResourcePool, a thumbnail will be created and inserted 
        /// into ResourcePool. Otherwise, the exist one will be got from ResourcePool.</remarks>
        /// <returns>Returns the thumbnail of src.</returns>
        public Uri GetFileThumbnail(Uri src) { 
            // Passing null as the fallback makes this return null whenever the file is missing or
            // the shell yields no bitmap.
            return _get_windows_thumbnail(src, null);
        }

        /// <summary>
        /// Gets the cropped image by the src and crop area, size, and left-top corrdinate.
        /// </summary>
        /// <param name="srcUri">The path of the src</param>
        /// <param name="sizeZone">The size of crop area.</param>
        /// <param name="width">The width of rendered template.</param>
        /// <param name="ptLeftTop">The left-top corrdinate of crop area.</param>
        /// <param name="specialType">A special handling is required for legacy SD templates.</param>
        /// <returns></returns>
        public Uri GetCroppedImage(Uri srcUri, Size sizeZone, int width, System.Drawing.Point ptLeftTop, TemplateSpecialType specialType = TemplateSpecialType.None) { 
            try {
                // The crop area mapped back to source pixels, together with the zone width, the
                // special type and the source's last-write time, identifies the cache file; an
                // unreadable image gives Rectangle.Empty here.
                Rectangle rect = _get_cropped_rect(srcUri.LocalPath, sizeZone, width, ptLeftTop);
                string dest_file_uri = _getPoolFilename(srcUri, sizeZone.Width, rect, specialType);
                if(dest_file_uri != String.Empty) {
                    if(!File.Exists(dest_file_uri)) {
                        // Returns null when _crop_image reports failure, which it does for an
                        // empty zone size.
                        if(false == _crop_image(srcUri.LocalPath, dest_file_uri, sizeZone, width, ptLeftTop, specialType)) {
                            return null;
                        }
                    }

                    // Refreshing the access time on cache hits as well as on new files moves the
                    // entry to the end of Close's deletion order.
                    _markAccessTime(dest_file_uri);
                    
                    return new Uri(dest_file_uri);
                } else {
                    return null;
                }
            } catch {
                return null;
            }
        }

        /// <summary>
        /// Gets the fit image by stretching the small side to fill zone.
        /// </summary>
        /// <param name="srcUri"></param>
        /// <param name="sizeZone"></param>
        /// <returns></returns>
        public Uri GetFitImage(Uri srcUri, Size sizeZone, TemplateSpecialType specialType = TemplateSpecialType.None) {
            Size sizeImage;
            // The fit needs the source resolution; an unreadable image gives null.
            if(false == CommonAPIs.GetImageResolution(srcUri, out sizeImage)) {
                return null;
            }

            Rectangle rectZone = new Rectangle(0, 0, sizeZone.Width, sizeZone.Height);
            Rectangle rectCropped;
            // The fitted size becomes the rendered width and its centring offset becomes the crop
            // origin. When the fitted image is narrower or shorter than the zone, that offset is
            // negative, and _crop_image then saves the result as PNG.
            if(GetImageFillFitSetting(rectZone, sizeImage, FitOption.Fit, out rectCropped)) {
                return GetCroppedImage(srcUri, rectZone.Size, rectCropped.Width, rectCropped.Location, specialType);
            } else {
                return null;
            }
        }

        /// <summary>
        /// Gets the strech image that fills the zone by scaling the image.
        /// </summary>
        /// <param name="srcUri"></param>
        /// <param name="sizeZone"></param>
        /// <returns></returns>
        public Uri GetStrechImage(Uri srcUri, Size sizeZone, TemplateSpecialType specialType = TemplateSpecialType.None) {
            try {
                // The name uses the zone itself as the rect and the None flag whatever specialType
                // is; the image is scaled to the zone without keeping its aspect ratio.
                Rectangle rect = new Rectangle(0, 0, sizeZone.Width, sizeZone.Height);
                string dest_file_uri = _getPoolFilename(srcUri, sizeZone.Width, rect, TemplateSpecialType.None);
                if(dest_file_uri != String.Empty) {
                    if(!File.Exists(dest_file_uri)) {
                        if(false == _strech_image(srcUri.LocalPath, dest_file_uri, sizeZone)) {
                            return null;
                        }
                    }

                    _markAccessTime(dest_file_uri);

                    return new Uri(dest_file_uri);
                } else {
                    return null;
                }
            } catch {
                return null;
            }
        }

        /// <summary>
        /// Gets setting to specify an image should be fit, filled, or shrank in the specified zone.
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="sizeImage"></param>
        /// <param name="fitOption"></param>
        /// <param name="rectCropped"></param>
        /// <returns></returns>
        public bool GetImageFillFitSetting(Rectangle rect, Size sizeImage, FitOption fitOption, out Rectangle rectCropped) {
            rectCropped = new Rectangle();
            Size zone_size = new Size(rect.Width, rect.Height);
            // [1] Only vary image for the not over-size images.
            if(fitOption == FitOption.Shrink && sizeImage.Width <= zone_size.Width && sizeImage.Height <= zone_size.Height) {
                rectCropped.Height = sizeImage.Height;
                rectCropped.Width = sizeImage.Width;
            }
            // [2] The other cases, vary image due to zone attributes.
            else {
                // Shrink acts like Fit once the image exceeds the zone in either dimension; any
                // other option produces a size that covers the zone.
                bool fit = fitOption == FitOption.Fit || fitOption == FitOption.Shrink;
                // -- square:        's'
                // -- landscape:     'w'
                // -- protrait:      't'
                char zone_flag = 's';
                if(zone_size.Width > zone_size.Height) zone_flag = 'w';
                else if(zone_size.Width < zone_size.Height) zone_flag = 't';

                // -- square:        's'
                // -- landscape:     'w'
                // -- protrait:      't'
                char image_flag = 's';
                if(sizeImage.Width > sizeImage.Height) image_flag = 'w';
                else if(sizeImage.Width < sizeImage.Height) image_flag = 't';

                // Same-orientation case: compares the image's width at zone height with the zone
                // width. Example: zone 200x100 and image 400x300 give 400*100/300 = 133, which is
                // under 200, so scaleT is false. Fit then pins the height and gives 133x100, while
                // the covering mode pins the width and gives 200x150.
                if(zone_flag == 'w' && image_flag == 'w' || zone_flag == 't' && image_flag == 't') {
                    if(sizeImage.Width * zone_size.Height / sizeImage.Height >= zone_size.Width) {
                        rectCropped.Size = _resize_image(true, zone_size, sizeImage, fit);
                    } else {
                        rectCropped.Size = _resize_image(false, zone_size, sizeImage, fit);
                    }
                } else if(zone_flag == 'w' && image_flag == 't') {
                    rectCropped.Size = _resize_image(false, zone_size, sizeImage, fit);
                } else if(zone_flag == 'w' && image_flag == 's') {
                    rectCropped.Size = _resize_image(false, zone_size, sizeImage, fit);

                } else if(zone_flag == 't' && image_flag == 'w') {
                    rectCropped.Size = _resize_image(true, zone_size, sizeImage, fit);
                } else if(zone_flag == 't' && image_flag == 's') {
                    rectCropped.Size = _resize_image(true, zone_size, sizeImage, fit);

                } else if(zone_flag == 's' && image_flag == 'w') {
                    rectCropped.Size = _resize_image(true, zone_size, sizeImage, fit);
                } else if(zone_flag == 's' && image_flag == 't') {
                    rectCropped.Size = _resize_image(false, zone_size, sizeImage, fit);
                } else if(zone_flag == 's' && image_flag == 's') {
                    rectCropped.Size = _resize_image(false, zone_size, sizeImage, fit);
                } else {
                    return false;
                }
            }

            // Centring offset is half the difference between the result and the zone, floored. The
            // 133x100 fit result in a 200x100 zone gives X = floor(-33.5) = -34 and Y = 0; the
            // 200x150 covering result gives X = 0 and Y = 25.
            rectCropped.X = Convert.ToInt32(Math.Floor(Convert.ToDouble(rectCropped.Width - zone_size.Width) / 2));
            rectCropped.Y = Convert.ToInt32(Math.Floor(Convert.ToDouble(rectCropped.Height - zone_size.Height) / 2));

            return true;
        }
        /// <summary>
        /// Pins the width to the parent when scaleT and fit are both true or both false, and pins
        /// the height otherwise. The other side follows the image's width-to-height ratio, rounded
        /// by Convert.ToInt32, which rounds halves to even.
        /// </summary>
        private Size _resize_image(bool scaleT, Size sizeParent, Size sizeImage, bool fit) { 
            double ratio = Convert.ToDouble(sizeImage.Width) / sizeImage.Height;
            Size sizeCropped = new Size();
            if(scaleT && fit || !scaleT && !fit) {
                sizeCropped.Width = sizeParent.Width;
                sizeCropped.Height = Convert.ToInt32(sizeCropped.Width / ratio);
            } else {
                sizeCropped.Height = sizeParent.Height;
                sizeCropped.Width = Convert.ToInt32(sizeCropped.Height * ratio);
            }

            return sizeCropped;
        }

        /// <summary>
        /// Gets the full-screen widget in the resource pool for the image.
        /// </summary>
        /// <param name="srcImage">Image for screen saver.</param>
        /// <returns>FullScreen Widget</returns>
        public Uri GetFullScreenWidget(Uri srcImage) { 
            // A missing source returns null before any naming or zipping happens.
            if(!File.Exists(srcImage.LocalPath)) return null;
            try {
                string widgetPath = _get_fullscreen_widget_name(srcImage);
                if(widgetPath != String.Empty) {
                    if(!File.Exists(widgetPath)) {
                        if(false == _create_fullscreen_widget(srcImage, widgetPath)) return null;
                    }

                    _markAccessTime(widgetPath);

                    return new Uri(widgetPath);
                } else {
                    return null;
                }
            } catch {
                return null;
            }
        }
        /// <summary>
        /// The name combines the source file name with its last-write ticks, so editing the image
        /// produces a new widget file; an I/O failure gives an empty string, which the caller
        /// treats as failure.
        /// </summary>
        private string _get_fullscreen_widget_name(Uri srcImage) {
            string widgetPath = String.Empty;
            try {
                DateTime dt = File.GetLastWriteTime(srcImage.LocalPath);
                string srcFilename = Path.GetFileNameWithoutExtension(srcImage.LocalPath);
              
                widgetPath = Path.Combine(m_ResourcePoolDir, String.Format("fullscreen_{0}_{1}.wgt", srcFilename, dt.Ticks.ToString()));
            } catch {
                widgetPath = String.Empty;
            }

            return widgetPath;
        }
        /// <summary>
        /// Copies the bundled fullscreenImage widget's content into a temp folder, adds the source
        /// image beside it, and zips the folder to widgetpath. Exceptions are not caught here; they
        /// reach GetFullScreenWidget, which returns null.
        /// </summary>
        private bool _create_fullscreen_widget(Uri srcImage, string widgetpath) { 
            // Open fullScreenImage.wgt
            Uri internal_fullscreen_widget = new Uri(Path.Combine(Settings.GetInstance().InternalContentDir, "fullscreenImage.wgt"));
            WidgetFile fullScreenImage_widget = WidgetFile.GetWidgetFile(internal_fullscreen_widget);

            string tmpdir = Path.Combine(Settings.GetInstance().TmpPath, "fullscreenImage");
            // Clears the temp folder first so that files from a previous image are not zipped into
            // this widget.
            if(Directory.Exists(tmpdir)) {
                DirectoryIO.Delete(tmpdir);
            }
            DirectoryIO.Copy(fullScreenImage_widget.ContentDir, tmpdir, true); 
            string imagePath = Path.Combine(tmpdir, Path.GetFileName(srcImage.LocalPath));
            File.Copy(srcImage.LocalPath, imagePath);
            ICSharpCode.SharpZipLib.Zip.FastZip fastZip = new ICSharpCode.SharpZipLib.Zip.FastZip();
            // The true argument includes subfolders of the temp folder in the zip.
            fastZip.CreateZip(widgetpath, tmpdir, true, "");
            return true;
        }

        /// <summary>
        /// Maps a crop given in rendered-template coordinates, where the source is drawn width
        /// pixels wide, back to source pixels. Example: a 1000-pixel-wide source rendered at 500
        /// gives ratio 0.5, so origin (10,20) with size 100x50 becomes the source rectangle
        /// (20,40,200,100). Returns Rectangle.Empty if the resolution cannot be read.
        /// </summary>
        private static Rectangle _get_cropped_rect(string srcFilePath, Size size, int width, System.Drawing.Point ptLeftTop) {
            Size sizeSrcImage;
            if(false == CommonAPIs.GetImageResolution(new Uri(srcFilePath), out sizeSrcImage)) return Rectangle.Empty;
            double ratio = Convert.ToDouble(width) / sizeSrcImage.Width;

            return new Rectangle(
                Convert.ToInt32(ptLeftTop.X / ratio),
                Convert.ToInt32(ptLeftTop.Y / ratio),
                Convert.ToInt32(size.Width / ratio),
                Convert.ToInt32(size.Height / ratio)
                );
        }
        /// <summary>
        /// Draws the mapped source area, scaled, into a new bitmap the size of the zone and writes
        /// it to dest. Returns false only for an empty size; exceptions from the save are
        /// swallowed.
        /// </summary>
        private static bool _crop_image(string srcFilePath, string dest, Size size, int width, System.Drawing.Point ptLeftTop, TemplateSpecialType specialType = TemplateSpecialType.None) { 
            if(size.IsEmpty) return false;

            using(Image src = Image.FromFile(srcFilePath)) {
                Rectangle rectMapped = _get_cropped_rect(srcFilePath, size, width, ptLeftTop);

                Rectangle rect = new Rectangle(0, 0, size.Width, size.Height);
                // Removes any earlier file at dest so the save writes a fresh copy.
                if(File.Exists(dest)) File.Delete(dest);
                using(Bitmap img = new Bitmap(size.Width, size.Height)) {

                    using(Graphics g = Graphics.FromImage(img)) {
                        g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        g.DrawImage(src, rect, rectMapped, GraphicsUnit.Pixel);
                    }

                    // LegacySD crops always keep the source's format, even when the crop area runs
                    // outside the source.
                    if(specialType == TemplateSpecialType.LegacySD) {
                        try {
                            img.Save(dest, src.RawFormat);
                        } catch {

                        }
                        // Case that the base image of the image is not scanned
                    } else if(ptLeftTop.X < 0
                    || ptLeftTop.Y < 0
                    || width - ptLeftTop.X < rect.Width
                    || (Convert.ToDouble(width) / src.Width) * src.Height - ptLeftTop.Y < rect.Height) {
                        // Reached when the crop origin is negative, or the area runs past the
                        // right edge or below the source's height at rendered scale. Those parts
                        // of the new 32-bit bitmap stay undrawn and transparent, and PNG keeps
                        // that transparency.
                        try {
                            img.Save(dest, System.Drawing.Imaging.ImageFormat.Png);
                        } catch {

                        }
                    } else {
                        // The crop lies entirely inside the source, so the source's own format is
                        // reused.
                        try {
                            img.Save(dest, src.RawFormat);
                        } catch {
                            
                        }                        
                    }
                }

                return true;
            }
        }
        /// <summary>
        /// Scales the whole source to exactly size, ignoring aspect ratio, and saves it in the
        /// source's format; returns false only for an empty size.
        /// </summary>
        private static bool _strech_image(string srcFilePath, string dest, Size size) {
            if(size.IsEmpty) return false;

            using(Image src = Image.FromFile(srcFilePath)) {
                Rectangle rectSrc = new Rectangle(0, 0, src.Width, src.Height);
                Rectangle rectDest = new Rectangle(0, 0, size.Width, size.Height);
                if(File.Exists(dest)) File.Delete(dest);
                using(Bitmap img = new Bitmap(size.Width, size.Height)) {

                    using(Graphics g = Graphics.FromImage(img)) {
                        g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                        g.DrawImage(src, rectDest, rectSrc, GraphicsUnit.Pixel);
                    }

                    try {
                        img.Save(dest, src.RawFormat);
                    } catch {

                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Setting the access time to now on every serve is what orders files for eviction in
        /// Close.
        /// </summary>
        private void _markAccessTime(string file_path) { 
            File.SetLastAccessTime(file_path, DateTime.Now);
        }
        private string[] _getSortedFilesByUsedTime() { 
            string[] files = Directory.GetFiles(m_ResourcePoolDir);
            DateTime[] accessTimes = new DateTime[files.Length];
            for(int i = 0; i < files.Length; i++) {
                accessTimes[i] = new FileInfo(files[i]).LastAccessTime;
            }
            // Sorts the file paths in step with their access-time keys, ascending, so index 0 is
            // the oldest.
            Array.Sort(accessTimes, files);
            return files;
        }

        /// <summary>
        /// Builds the name from the source name, last-write ticks, width, rect left, top, width and
        /// height, the special type as an integer, and finally the source extension. A changed
        /// source, a different geometry or a different type therefore maps to a different file.
        /// Returns an empty string on any I/O error.
        /// </summary>
        private string _getPoolFilename(Uri srcUri, int width, Rectangle rect, TemplateSpecialType specialType = TemplateSpecialType.None) { 
            try {
                DateTime dt = File.GetLastWriteTime(srcUri.LocalPath);
                string srcFilename = Path.GetFileNameWithoutExtension(srcUri.LocalPath);
                string srcExtname = Path.GetExtension(srcUri.LocalPath);
                int special_flag = (int)specialType;
                string dest_filename = string.Format("{0}_{1}_{2}_{3}_{4}_{5}_{6}_{7}{8}", srcFilename, dt.Ticks.ToString(), width.ToString(), rect.Left.ToString(), rect.Top.ToString(), rect.Width.ToString(), rect.Height.ToString(), special_flag, srcExtname);
                string dest_file_uri = Path.Combine(m_ResourcePoolDir, dest_filename);
                return dest_file_uri;
            } catch {
                return String.Empty;
            }
        }

        /// <summary>
        /// These attributes let the catch below also intercept corrupted-state exceptions raised
        /// during the native shell thumbnail call, so a bad file falls back to the default
        /// thumbnail.
        /// </summary>
        [HandleProcessCorruptedStateExceptions, SecurityCritical]
        private Uri _get_windows_thumbnail(Uri src, Uri defaultThumbnail) {
            if(null == src) {
                return defaultThumbnail;
            }

            if(!File.Exists(src.LocalPath)) {
                return defaultThumbnail;
            }

            // Uses the per-path unique name from Recent rather than the plain file name, so
            // same-named files in different folders get separate thumbnails; the last-write ticks
            // add a new entry when the file changes.
            string uniqueFilename = _getUniqueName(src);
            DateTime dt = File.GetLastWriteTime(src.LocalPath);
            string dest_file = String.Format("{0}_{1}_thumbnail.png", uniqueFilename, dt.Ticks.ToString());

            string dest_file_uri = Path.Combine(m_ResourcePoolDir, dest_file);
            if(!File.Exists(dest_file_uri)) {
                GC.Collect();

                System.Drawing.Bitmap image = null;
                try {
                    using(ShellFile shellFile = ShellFile.FromFilePath(src.LocalPath)) {
                        ShellThumbnail thumbnail = shellFile.Thumbnail;
                        thumbnail.FormatOption = ShellThumbnailFormatOption.Default;
                        image = thumbnail.Bitmap;
                    }
                } catch {
                    image = null;   
                }

                // A shell failure writes no cache file, so the next call for this source tries the
                // shell again.
                if(image == null) {
                    return defaultThumbnail;
                }

                image.Save(dest_file_uri, System.Drawing.Imaging.ImageFormat.Png);
            }

            _markAccessTime(dest_file_uri);
            return new Uri(dest_file_uri);
        }

        /// <summary>
        /// Asks Recent for the name stored for this path. When that is empty, it stores a new one:
        /// the file name stripped of all but letters, digits, dots and underscores, then a dot, the
        /// first 8 characters of a new GUID, and the original extension. The stored value is read
        /// back rather than the generated string being returned.
        /// </summary>
        private string _getUniqueName(Uri src) {
            string uniqueName = m_Recent.GetUniqueName(src.LocalPath);
            if(uniqueName.Equals(String.Empty)) {

                m_Recent.AddUniqueName(src.LocalPath, Regex.Replace(Path.GetFileNameWithoutExtension(src.LocalPath), @"[^0-9a-zA-Z._]", "") + "." + Guid.NewGuid().ToString().Substring(0, 8) + Path.GetExtension(src.LocalPath));
            }

            return m_Recent.GetUniqueName(src.LocalPath);
        }
    }
}
