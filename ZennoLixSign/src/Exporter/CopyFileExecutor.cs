/*
 * Copies one file to a destination for an export job in 1 MiB chunks, and checks the job's status
 * after each chunk so that a cancel stops the copy and removes the partial file. Unless overwrite
 * is requested, CopyFile first skips the work when the destination already has the same length and
 * UTC write time. A finished copy stamps the source's write time on the destination, so a later
 * call sees the pair as the same. Each real copy on the same instance waits one second longer than
 * the previous one before it starts.
 */
using System;
using System.IO;
using System.Threading;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Manager;

namespace ZennoLix.Sign.Exporter
{
    class CopyFileExecutor : IDisposable
    {
        private const int RETRY_WAITING_MSEC = 1000;
        private string _src;
        private string _dest;
        private bool _overwrite;
        private ExportBaseJob _job;
        private int _copyCount;

        public void Dispose()
        {
            // Clearing the job makes IsCanceled report true, so a copy loop that is still running
            // stops after its current chunk.
            Job = null;
        }



        public CopyFileExecutor(ExportBaseJob job, string src, string dest, bool overwrite)
        {
            Job = job;
            SrcFilePath = src;
            DestFilePath = dest;
            IsOverwrite = overwrite;
        }

        private ExportBaseJob Job
        {
            get { return _job; }
            set
            {
                _job = value;
            }
        }

        public string SrcFilePath
        {
            get { return _src; }
            private set { _src = value; }
        }

        public string DestFilePath
        {
            get { return _dest; }
            private set { _dest = value; }
        }

        private bool IsOverwrite
        {
            get { return _overwrite; }
            set { _overwrite = value; }
        }

        public int ExecuteCount
        {
            get { return _copyCount; }
        }

        private bool IsCanceled
        {
            get
            {
                if (Job == null)
                {
                    return true;
                }
                else
                {
                    return ExportJobStatus.Cancel == Job.JobStatus;
                }
            }
        }

        public bool CopyFile()
        {
            // When overwrite is off and the destination matches, true is returned without copying
            // and without counting an attempt.
            if (!IsOverwrite)
            {
                if (_is_same_file())
                {
                    return true;
                }
            }
            return _copy_file();
        }

        private bool _is_same_file()
        {
            FileInfo srcfileinfo = new FileInfo(SrcFilePath);
            FileInfo destfileinfo = new FileInfo(DestFilePath);
            return destfileinfo.Exists && (srcfileinfo.LastWriteTimeUtc == destfileinfo.LastWriteTimeUtc
                                && srcfileinfo.Length == destfileinfo.Length);
        }

        private bool _copy_file()
        {
            bool ret = true;

            // Paths that are equal when case is ignored are treated as one file: success is
            // returned with no wait and no increment of the counter.
            if (SrcFilePath.ToLower() == DestFilePath.ToLower())
            {
                return ret;
            }

            
            //Give the usb system some time....
            //because some rom file is on the same
            //usb drive, you can not copy these files all at once. We
            //need to add retry or sleep to let system have time to copy 
            //the files.
            Thread.Sleep(RETRY_WAITING_MSEC * _copyCount);
            // The first copy sleeps 0 ms; the counter then makes the second copy sleep 1000 ms and
            // the third 2000 ms.
            _copyCount++;


            byte[] buffer = new byte[1024 * 1024];

            try
            {
                // CreateNew below fails if the destination exists, so any old file is deleted
                // first.
                if (File.Exists(DestFilePath))
                {
                    File.Delete(DestFilePath);
                }

                using (FileStream fs = new FileStream(SrcFilePath, FileMode.Open, FileAccess.Read))
                {
                    long totallength = fs.Length;
                    using (FileStream fsd = new FileStream(DestFilePath, FileMode.CreateNew, FileAccess.Write))
                    {
                        long byteRead = 0;
                        int _readlength = 0;
                        while ((_readlength = fs.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            byteRead += _readlength;

                            fsd.Write(buffer, 0, _readlength);

                            // Cancel is checked only after a chunk has been written, so up to 1
                            // MiB more is copied after the job is canceled.
                            if (IsCanceled)
                            {
                                ret = false;
                                break;
                            }
                        }
                    }
                }

                if (!ret)
                {
                    // A canceled copy leaves no partial destination file behind.
                    if (File.Exists(DestFilePath))
                    {
                        File.Delete(DestFilePath);
                    }
                }
                else
                {
                    // Matching write times let _is_same_file skip this file on the next run
                    // without overwrite.
                    File.SetLastWriteTime(DestFilePath, File.GetLastWriteTime(SrcFilePath));
                }
            }
            catch (UnauthorizedAccessException)
            {
                // Only access errors become false; other IO exceptions propagate to the caller.
                ret = false;
            }
            return ret;
        }
    }
}
