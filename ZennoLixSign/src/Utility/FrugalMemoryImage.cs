/*
 * Keeps an image either in memory or in a cache file on disk so memory can be freed on demand.
 * Reads and saves compare the in-memory timestamp with the cache file's last write time and use
 * whichever is newer, falling back to the default image held by ThreadSafeImage. DecreaseMemory
 * writes a newer in-memory image to the cache file before clearing memory, and LoadToMemory reads
 * a newer cache file back. A per-instance lock serializes cache file access.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;

namespace ZennoLix.Sign.Utility
{
    public class FrugalMemoryImage : IDisposable
    {
        public void Dispose()
        {
            if (_image != null)
                _image.Dispose();
        }
        /// <summary>
        /// The constructor replaces this PNG default with the given format.
        /// </summary>
        ImageFormat _imgfmt = ImageFormat.Png;
            
        public FrugalMemoryImage(Uri file_cache_root, string key, Uri defaultfile, ImageFormat imgfmt)
        {
            _imgfmt = imgfmt;

            // The extension is the lowercased format name, for example "png" for ImageFormat.Png.
            string extendfilename = new ImageFormatConverter().ConvertToString(imgfmt).ToLower();

            // Example: key "a1" with PNG gives "<cache root>\a1.png".
            _file_cached  = string.Format("{0}.{1}", Path.Combine(file_cache_root.LocalPath, key), extendfilename);
            _image        = new ThreadSafeImage(defaultfile);            
        }

        private object    _lockCacheFile = new object();
        private string    _file_cached;
        private ThreadSafeImage _image;
        /// <summary>
        /// MinValue means memory holds nothing newer than any cache file.
        /// </summary>
        DateTime _timestamp_last_update_image = DateTime.MinValue;

        public Image Image
        {
            get
            {
                DateTime timestamp_cached_file=Cached_File_Time;

                // Memory wins on a tie or when no cache file exists; for example, a file written
                // after the last assignment is read from disk instead.
                if(_timestamp_last_update_image>=timestamp_cached_file || DateTime.MinValue==timestamp_cached_file)
                    return _image.Image;
                
                lock(_lockCacheFile)
                {
                    // The loaded image is handed to the caller without being stored, so every such
                    // read loads from disk again.
                    return CommonAPIs.GetImage(new Uri(_file_cached));                
                }
            }

            set
            {
                _image.Image = value;
                // DateTime.Now and GetLastWriteTime are both local times, so the two timestamps
                // compare directly.
                _timestamp_last_update_image = DateTime.Now;
            }
        }

        public void Save(string filename, System.Drawing.Imaging.ImageFormat format)
        {
            DateTime timestamp_cached_file=Cached_File_Time;

            // Uses the same newest-source rule as the Image getter.
            if(_timestamp_last_update_image>=timestamp_cached_file || DateTime.MinValue==timestamp_cached_file)
            {
                _image.Save(filename, format);
                return;
            }
            
            lock(_lockCacheFile)
            {
                // The cache file is copied byte for byte, so the format argument does not apply in
                // this branch.
                File.Copy(_file_cached, filename, true);
            }            
        }

        public void DecreaseMemory()
        {
            // Writes only when memory is newer than the file, which includes the case where no
            // cache file exists yet.
            if(_timestamp_last_update_image>Cached_File_Time)
            {
                // ThreadSafeImage returns a copy or the default image, so disposing it here leaves
                // the stored image intact.
                using(var img = _image.Image)
                {
                    if(img!=null)
                    {
                        lock(_lockCacheFile)
                        {
                            try
                            {
                                img.Save(_file_cached, _imgfmt);  
                            }
                            catch(Exception)
                            {
                                return;
                            }
                        }                        
                    }                        
                }
            }

            
            // Memory and its timestamp are cleared only when saving did not fail, so later reads
            // fall back to the cache file or default image.
            _image.Image=null;
            _timestamp_last_update_image=DateTime.MinValue;
        }

        public void LoadToMemory()
        {
            // Loads only when the cache file is newer than memory.
            if(_timestamp_last_update_image<Cached_File_Time)
            {                
                lock(_lockCacheFile)
                {
                    using(var img = CommonAPIs.GetImage(new Uri(_file_cached)))
                    { 
                        // The setter stores a clone and stamps the current time, so disposing img
                        // afterwards is fine and later reads use memory.
                        this.Image = img;
                    }                        
                }
            }
        }       

        DateTime Cached_File_Time
        {
            get
            {
                // MinValue when there is no cache file, which every caller treats as "use memory".
                DateTime timestamp=DateTime.MinValue;

                if (File.Exists(_file_cached))
                   timestamp=System.IO.File.GetLastWriteTime(_file_cached);

                return timestamp;
            }
        }
    }
}
