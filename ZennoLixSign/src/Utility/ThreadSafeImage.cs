/*
 * Guards one GDI+ image with a reader-writer lock and hands out copies instead of the stored
 * instance. The getter returns a clone of the stored image, or a fresh load of the default path
 * when none is stored. The setter disposes the old image and stores a clone of the new one, so
 * callers keep ownership of what they pass and receive. Save writes the stored image or copies the
 * default file.
 */
using System;
using System.IO;
using System.Drawing;
using System.Threading;
using System.Drawing.Imaging;

namespace ZennoLix.Sign.Utility
{
    public class ThreadSafeImage : IDisposable
    {
        /// <summary>
        /// NoRecursion makes a thread that re-enters the lock it already holds throw
        /// LockRecursionException.
        /// </summary>
        ReaderWriterLockSlim _lock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);

        public ThreadSafeImage()
        {
        }

        public ThreadSafeImage(Uri defaultImagePath)
        {
            _defaultImagePath = defaultImagePath;
        }

        /// <summary>
        /// Nulling each field after disposal makes a repeated Dispose do nothing.
        /// </summary>
        public void Dispose()
        {
            if (_lock != null)
            {
                _lock.Dispose();
                _lock = null;
            }

            if (_image != null)
            {
                _image.Dispose();
                _image = null;
            }
        }

        Uri _defaultImagePath;
        Image _image;

        public Image Image
        {
            get
            {
                Image image = null;

                _lock.EnterReadLock();

                try
                {
                    if (_image != null)
                    {
                        // The caller gets its own clone and must dispose it; the stored image is
                        // never handed out.
                        image = (Image)_image.Clone();
                    }
                    else if (_defaultImagePath != null)
                    {
                        // The default is reloaded on every call, and the result is null when
                        // neither source exists.
                        image = CommonAPIs.GetImage(_defaultImagePath);
                    }
                }
                catch (Exception) { }
                finally
                {
                    _lock.ExitReadLock();
                }

                return image;
            }

            set
            {
                _lock.EnterWriteLock();

                try
                {
                    // Disposal happens under the write lock, so no reader can be cloning this
                    // image at the same time.
                    if (_image != null)
                    {
                        _image.Dispose();
                    }

                    if (value != null)
                    {
                        _image = (Image)value.Clone();
                    }
                    else
                    {
                        _image = null;
                    }
                }
                finally
                {
                    _lock.ExitWriteLock();
                }
            }
        }

        public void Save(string filename, ImageFormat format)
        {
            // Save only reads _image, so a read lock lets several saves run at once.
            _lock.EnterReadLock();

            try
            {
                // Errors are swallowed, so a failed save writes nothing and reports nothing.
                if (_image != null)
                {
                    _image.Save(filename, format);
                }
                else if (_defaultImagePath != null)
                {
                    var dest = new Uri(filename);

                    // Skips the copy when the destination is the default file itself, since a file
                    // cannot be copied onto itself.
                    if (_defaultImagePath.LocalPath != dest.LocalPath)
                    {
                        File.Copy(_defaultImagePath.LocalPath, dest.LocalPath, true);
                    }
                }
            }
            catch (Exception) { }
            finally
            {
                _lock.ExitReadLock();
            }
        }
	}
}
