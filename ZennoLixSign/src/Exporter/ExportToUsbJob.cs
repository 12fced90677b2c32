/*
 * Copies a translated playlist to a local or removable drive. Do calls _export_to_local_path,
 * which asks before overwriting an existing export folder and retries some I/O errors.
 * _copy_export_files does the copying through a retry queue, and _remove_unnessesory_files then
 * deletes stale files. Cancel only sets JobStatus; the copy loop checks it between files, and Do
 * does not replace a Cancel status with Success or Fail. User prompts go through InvokeWarning,
 * and the caller can decline them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.InteropServices;

using ZennoLix.Utility;
using ZennoLix.Adapi;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Synchronizer;
using ExportMode = ZennoLix.Sign.Synchronizer.ExportMode;
using ZennoLix.Localization;
using ZennoLix.Sign.Manager;

namespace ZennoLix.Sign.Exporter {
    public class ExportToUsbJob : ExportBaseJob {

        /// <summary>
        /// Name of the password config file, written only when a password is given.
        /// </summary>
        private readonly string EXPORT_FILENAME_CONFIG_XML = "config.xml";
        /// <summary>
        /// Limits both the path-level retries on I/O errors and the number of attempts per file in
        /// the copy queue.
        /// </summary>
        private const int EXPORT_TO_USB_MAX_RETRY_COUNT = 10;

        private string _password = string.Empty;

        public ExportToUsbJob(Playlist source, Uri location, string password, ExportDataProvider dataProvider)
            : base(source, location, ExportMode.USB, dataProvider) {
            // A null password becomes empty, which means no config.xml is written.
            _password = password ?? string.Empty;
        }

        public override void Cancel() {
            JobStatus = ExportJobStatus.Cancel;
        }

        public override void Do() {
            var target =  CheckAndGetTranslateData();
            if (target == null) {
                JobStatus = ExportJobStatus.Fail;   //未處理或正在處理, 處理失敗
                return;
            }

            if (JobStatus == ExportJobStatus.Cancel)
                return;

            // Only exceptions that _export_to_local_path catches are turned into a result here;
            // any other exception leaves Do.
            bool res = _export_to_local_path(target.Data, _exportLocation, _password, true);
            if (res) {
                if (JobStatus != ExportJobStatus.Cancel) {
                    JobStatus = ExportJobStatus.Success;                //匯出成功
                }
            }
            else {
                if (JobStatus != ExportJobStatus.Cancel) {
                    JobStatus = ExportJobStatus.Fail;                   //匯出失敗
                }
            }
        }

        private bool _export_to_local_path(TranslateResult exportInfo, Uri rootpath, string password, bool confirmOverwrite) {
            
            string path = rootpath.LocalPath;
            // The content folder sits inside the root folder, for example
            // <drive>/RootDir/ContentDir.
            string finalRootPath = Path.Combine(path, exportInfo.RootDir);
            string finalContentPath = Path.Combine(finalRootPath, exportInfo.ContentDir);
            int retry = 0;
            string exceptionmsg = string.Empty;

            // retry runs from 0 to 10, so there can be up to 11 passes. The user is prompted after
            // each of the first ten retryable failures, and the eleventh failure ends the loop
            // with the final warning.
            while (retry <= EXPORT_TO_USB_MAX_RETRY_COUNT) {
                try {
                    if (confirmOverwrite) {
                        if (Directory.Exists(finalRootPath)) {
                            // The overwrite question is asked only on the first pass, so retries
                            // after an I/O error do not ask again.
                            if (retry == 0) {
                                string confirmMessage = string.Format("{0}{1}{2}{3}{4}",LangManager.GetInstance().Text("Text.Warning.CleanRemovableStorage.1"),Environment.NewLine + Environment.NewLine,LangManager.GetInstance().Text("Text.Warning.CleanRemovableStorage.2"),Environment.NewLine, LangManager.GetInstance().Text("Text.Warning.CleanRemovableStorage.3"));
                                var confirmArgs = new ExportWarningEventArgs(confirmMessage, true);
                                // If the user declines, the method returns without a final error
                                // warning.
                                if (!InvokeWarning(confirmArgs) || confirmArgs.Cancel) {
                                    return false;
                                }
                            }
                        }
                    }
                    // A false result from the copy (files left uncopied or a cancel) returns at
                    // once without showing an error message.
                    if (_copy_export_files(path, finalRootPath, finalContentPath, password, ref exportInfo)) {
                        return true;
                    }
                    else {
                        return false;
                    }
                }
                catch (FileNotFoundException fex) {
                    exceptionmsg = string.Format("{0}{1}{2}", LangManager.GetInstance().Text("Text.Export.Failed"), Environment.NewLine + Environment.NewLine, fex.Message);
                    break;
                }
                catch (PathTooLongException) {
                    exceptionmsg = String.Format(LangManager.GetInstance().Text("Text.Warning.ExportPathTooLong"), finalContentPath);
                    break;
                }
                catch (IOException iex) {

                    exceptionmsg = string.Format("{0}{1}{2} {3}", LangManager.GetInstance().Text("Text.Export.Failed"), Environment.NewLine + Environment.NewLine, path, iex.Message);
                
                    // Only the low 16 bits of the HRESULT are compared. Codes 32 and 33 are
                    // retried; any other IOException ends the loop with its message.
                    long hr = Marshal.GetHRForException(iex) & 0xffff;
                
                    //判斷為IO Exception時，Retry num內不斷嘗試匯出
                    if (32 == hr || 33 == hr) {
                        if (retry < EXPORT_TO_USB_MAX_RETRY_COUNT) {
                            var retryArgs = new ExportWarningEventArgs(exceptionmsg, true) { Retry = true };
                            // The retry prompt can be declined; in that case the method returns
                            // without showing the message again.
                            if (!InvokeWarning(retryArgs) || retryArgs.Cancel) {
                                return false;
                            }
                        }
                        ++retry;
                        continue;
                    }
                }
                break;
            }

            // The error text reaches the user as a warning that can't be cancelled.
            if (!string.IsNullOrEmpty(exceptionmsg)) {
                InvokeWarning(new ExportWarningEventArgs(exceptionmsg, false));
            }
            return false;
        }

        /// <summary>
        /// Checks only the files directly inside the two folders, not subfolders. A file survives
        /// only if its lower-cased full path is in validfilepath.
        /// </summary>
        private void _remove_unnessesory_files(string destFolder, string mediaFolder, IEnumerable<string> validfilepath) {
            List<FileInfo> rmList = new List<FileInfo>();

            string[] targetDirs = {destFolder, mediaFolder};
            foreach (var dirPath in targetDirs) {
                DirectoryInfo dir = new DirectoryInfo(dirPath);
               
                foreach (var file in dir.GetFiles()) {
                    if (!validfilepath.Contains(file.FullName.ToLower())) {
                        rmList.Add(file);
                    }
                }
            }

            // The try wraps the whole loop, so one failed delete stops the remaining deletions,
            // and the export still counts as successful.
            try {
                foreach (var file in rmList) {
                    file.Delete();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Queues every copy (script files to destFolder, content files to mediaFolder, and an
        /// optional config.xml to basePath), then works through the queue round robin. A failed
        /// copy goes to the back of the queue and is retried later instead of being retried at
        /// once.
        /// </summary>
        private bool _copy_export_files(string basePath, string destFolder, string mediaFolder, string psw, ref TranslateResult exportInfo) {
            LinkedList<CopyFileExecutor> proc_queue = new LinkedList<CopyFileExecutor>();
            LinkedList<CopyFileExecutor> fault_queue = new LinkedList<CopyFileExecutor>();
            LinkedList<CopyFileExecutor> suc_queue = new LinkedList<CopyFileExecutor>();

            try {
                if (!Directory.Exists(destFolder)) {
                    Directory.CreateDirectory(destFolder);
                }
                foreach (TransFileInfo item in exportInfo.ScriptFiles) {
                    proc_queue.AddLast(new CopyFileExecutor(this, item.SourceFile, Path.Combine(destFolder, item.TransedValue), true));
                }

                if (!Directory.Exists(mediaFolder)) {
                    Directory.CreateDirectory(mediaFolder);
                }
                foreach (TransFileInfo item in exportInfo.ContentFiles) {
                    proc_queue.AddLast(new CopyFileExecutor(this, item.SourceFile, Path.Combine(mediaFolder, item.TransedValue), false));
                }

                if (!String.IsNullOrEmpty(psw)) {
                    ConfigXml configXml = new ConfigXml();
                    configXml.Security.Password = psw;
                    // The temp file name uses the time of day down to ten-thousandths of a second
                    // plus config.xml, so it is unique only within a day.
                    string tmpFilename = DateTime.Now.ToString("HHmmssffff");
                    string tmpFilePath = Path.Combine(Settings.GetInstance().TmpPath, tmpFilename + EXPORT_FILENAME_CONFIG_XML);
                    Xml.SerializeToXml(configXml, tmpFilePath);
                    // config.xml goes to the drive root (basePath), outside the two folders that
                    // are cleaned up.
                    proc_queue.AddLast(new CopyFileExecutor(this, tmpFilePath, Path.Combine(basePath, EXPORT_FILENAME_CONFIG_XML), true));
                }

                List<string> validfilepath = new List<string>();
                foreach (var x in proc_queue) {
                    // Destination paths are lower-cased so that the cleanup comparison ignores
                    // case.
                    validfilepath.Add(x.DestFilePath.ToLower());
                }

                CopyFileExecutor copyExecutor = proc_queue.FirstOrDefault();

                while (copyExecutor != null && JobStatus != ExportJobStatus.Cancel) {
                    proc_queue.RemoveFirst();

                    // An executor whose ExecuteCount has reached 10 leaves the queue and counts as
                    // a failure.
                    if (EXPORT_TO_USB_MAX_RETRY_COUNT <= copyExecutor.ExecuteCount) {
                        //exception count exceed maximum retry count
                        fault_queue.AddLast(copyExecutor);
                    }
                    else if (copyExecutor.CopyFile()) {
                        //successfully executed
                        suc_queue.AddLast(copyExecutor);
                    }
                    else {
                        //copy failed and retry later
                        proc_queue.AddLast(copyExecutor);
                    }

                    copyExecutor = proc_queue.FirstOrDefault();
                }

                // Cleanup is skipped on cancel, so a partial export keeps the old files next to
                // the new ones.
                if (JobStatus != ExportJobStatus.Cancel) {
                    _remove_unnessesory_files(destFolder, mediaFolder, validfilepath);
                }
            }
            finally {
                // Every executor is disposed, whether it succeeded, failed or was left behind by a
                // cancel or an exception.
                foreach (var item in proc_queue) {
                    item.Dispose();
                }
                foreach (var item in fault_queue) {
                    item.Dispose();
                }
                foreach (var item in suc_queue) {
                    item.Dispose();
                }
            }

            // True only when every queued copy succeeded; files left by a cancel or files that
            // reached the retry limit both give false.
            return (0 == proc_queue.Count && 0 == fault_queue.Count);
        }

    }
}
