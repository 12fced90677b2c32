/*
 * Checks a server for a newer installer and downloads it. A background task loads the update XML:
 * first the base file, then a deploy-level copy, then a copy on an alternate server, with each
 * later one that loads replacing the earlier. It compares the XML version with the current one,
 * confirms the installer is an .msi that answers an HTTP request, and stores that installer's Uri.
 * DownloadAsync later reads the stored Uri, so a successful check must come before it. WebClient
 * progress and completion events are passed on through this class's own events.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Net;
using SAUpdater.FileFormat;
using System.IO;

namespace SAUpdater
{
    public class Updater
    {
        private static Updater c_Instance;

        /// <summary>
        /// Creates the instance on the first call and returns that same object on every later call.
        /// </summary>
        public static Updater GetInstance()
        {
            if (c_Instance == null)
            {
                c_Instance = new Updater();
            }
            return c_Instance;
        }

        public delegate void UpdateCompleteEventHandler(object sender, UpdateCompleteEventArgs args);
        public delegate void UpdateProgressChangeEventHandler(object sender, UpdateProgressChangedEventArgs args);

        /// <summary>
        /// 下载进度改变的事件
        /// </summary>
        public event Updater.UpdateProgressChangeEventHandler UpdateProgressChanged;

        /// <summary>
        /// 下载结束的事件
        /// </summary>
        public event Updater.UpdateCompleteEventHandler UpdateCompleted;

        /// <summary>
        /// Gets value indicating whether the download task is in progress.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                // Before the first DownloadAsync call no WebClient exists, so the updater reports
                // that it is not busy.
                if (m_downloadAgent == null)
                    return false;

                return m_downloadAgent.IsBusy;
            }
        }

        #region Member variables
        /// <summary>
        /// Set only when a check reaches the .msi branch; DownloadAsync downloads from whatever the
        /// last such check stored.
        /// </summary>
        private Uri m_serverMsiUri;
        private WebClient m_downloadAgent;
        private string m_downloadLocalFilePath;
        #endregion

        /// <summary>
        /// The task never returns null. When there is no update, its result holds a reason the
        /// caller can show to the user.
        /// </summary>
        public Task<UpdateCheckResult> CheckUpdateAvailableAsync(string serverLink,string xmlFileName, Guid upgradeCode, Version currentVersion, bool silent,int deployLevel)
        {
            Task<UpdateCheckResult> createTask = Task.Factory.StartNew(() =>
            {
                UpdateXml xmlInfo = null;

                #region Parse Xml
                Uri serverUri = new Uri(serverLink);
                UriBuilder ub = new UriBuilder(serverUri);
                ub.Path = System.IO.Path.Combine(ub.Path, xmlFileName);
                xmlInfo = UpdateXml.LoadFrom(ub.Uri, upgradeCode);

                // A level above zero looks in a subfolder named after the level, such as
                // "/updates/2/update.xml" for level 2. If that file fails to load, the base XML is
                // kept.
                if (deployLevel > 0)
                {
                    UriBuilder lb = new UriBuilder(serverUri);
                    lb.Path = System.IO.Path.Combine(lb.Path, deployLevel.ToString(), xmlFileName);
                    UpdateXml levelXmlInfo = UpdateXml.LoadFrom(lb.Uri, upgradeCode);
                    if (levelXmlInfo != null)
                    {
                        xmlInfo = levelXmlInfo;
                    }
                }
                // LoadFrom returns null on any load error or when no product matches the upgrade
                // code. So null here means no usable XML was found at the base or level location.
                if (xmlInfo == null)
                {
                    return UpdateCheckResult.CreateNoUpdateResult("Could not load the xml from the server.");
                }

                // The value is non-null only when the XML's alternate server string matches the
                // http/ftp pattern. The same file name is tried there, and the current XML is kept
                // if that load fails.
                if (xmlInfo.OtherDownloadServer != null)
                {
                    UriBuilder otherUb = new UriBuilder(xmlInfo.OtherDownloadServer);
                    otherUb.Path = System.IO.Path.Combine(otherUb.Path, xmlFileName);
                    UpdateXml other = UpdateXml.LoadFrom(otherUb.Uri, upgradeCode);
                    if (other != null)
                    {
                        xmlInfo = other;
                    }
                }
                #endregion

                #region Check version
                // A missing or unparsable version reads as 0.0.0.0. Such an XML therefore never
                // offers an update.
                if (xmlInfo.Version <= currentVersion)
                {
                    return UpdateCheckResult.CreateNoUpdateResult(SAUpdater.MUI.MUIHandler.GetMUIWording(SAUpdater.MUI.Messages.UpdateUnAvailableMessage, null));
                }
                #endregion

                #region Find latest verison of file msi
                string filePath = xmlInfo.File;
                // File returns an empty string when no Uri can be built. An empty string has no
                // extension, so that case also lands here.
                if (!Path.GetExtension(filePath).Equals(".msi", StringComparison.InvariantCultureIgnoreCase))
                {
                    return UpdateCheckResult.CreateNoUpdateResult("Could not get the path of the new installer.");
                }
                else
                {
                    m_serverMsiUri = new Uri(filePath);

                    // This check runs before the update is reported, so the user is offered only
                    // an installer the server actually serves.
                    if (!_check_http_exist(m_serverMsiUri))
                    {
                        return UpdateCheckResult.CreateNoUpdateResult("Network connection is unavailable.");
                    }
                }
                #endregion

                return UpdateCheckResult.CreateUpdateAvailableResult(xmlInfo.Version.ToString(), xmlInfo.Feature);
            });

            return createTask;
        }

        /// <summary>
        /// Start download latest installer.
        /// </summary>
        /// <param name="localDownloadFolder">Local download folder.</param>
        public void DownloadAsync(string localDownloadFolder,string name)
        {
            // The folder is created if it is missing. The second check skips the download if the
            // folder still does not exist.
            if (!Directory.Exists(localDownloadFolder))
            {
                Directory.CreateDirectory(localDownloadFolder);
            }
            if (Directory.Exists(localDownloadFolder))
            {
                // One WebClient is reused for every download. Handlers are removed before they are
                // added again, so each event reaches this class only once per download.
                if (m_downloadAgent == null)
                {
                    m_downloadAgent = new WebClient();
                }
                else
                {
                    m_downloadAgent.DownloadProgressChanged -= _download_progress_changed;
                    m_downloadAgent.DownloadFileCompleted -= _download_completed;
                }
                m_downloadAgent.DownloadProgressChanged += _download_progress_changed;
                m_downloadAgent.DownloadFileCompleted += _download_completed;

                // The file name is kept so the completion handler can report the full local path.
                m_downloadLocalFilePath = Path.Combine(localDownloadFolder, name);
                m_downloadAgent.DownloadFileAsync(m_serverMsiUri, m_downloadLocalFilePath);
            }
        }

        /// <summary>
        /// Cancel the download
        /// </summary>
        public void CancelDownload()
        {
            // A cancelled download still raises DownloadFileCompleted with Cancelled set. That
            // event reaches callers as UpdateCompleted with IsCancel true.
            if (m_downloadAgent != null)
            {
                if (m_downloadAgent.IsBusy)
                {
                    m_downloadAgent.CancelAsync();
                }
            }
        }

        /// <summary>
        /// Release the resource
        /// </summary>
        public void Close()
        {
            // Removing the handlers stops any later events from this WebClient from reaching
            // UpdateProgressChanged or UpdateCompleted.
            if (m_downloadAgent != null)
            {
                if (m_downloadAgent.IsBusy)
                {
                    m_downloadAgent.CancelAsync();
                }
                m_downloadAgent.DownloadProgressChanged -= _download_progress_changed;
                m_downloadAgent.DownloadFileCompleted -= _download_completed;
            }
        }

        private void _download_progress_changed(object sender, DownloadProgressChangedEventArgs e) 
        {
            if (UpdateProgressChanged != null) 
            {
                // Passes on WebClient's progress value, which runs from 0 to 100.
                UpdateProgressChanged(this, new UpdateProgressChangedEventArgs() {Percentage = e.ProgressPercentage});
            }
        }
        private void _download_completed(object sender, System.ComponentModel.AsyncCompletedEventArgs e) 
        {
            if (UpdateCompleted != null) 
            {
                // Cancellation is checked first, so a cancelled download is reported as a cancel
                // with its own reason even if an error is also set.
                if (e.Cancelled)
                {
                    UpdateCompleted(this, new UpdateCompleteEventArgs()
                    {
                        IsCancel = true,
                        DownloadFilePath = null,
                        Reason = "User cancels the download."
                    });
                }
                else if (e.Error != null)
                {
                    UpdateCompleted(this, new UpdateCompleteEventArgs()
                    {
                        IsCancel = false,
                        DownloadFilePath = null,
                        Reason = e.Error.Message
                    });
                }
                else
                {
                    // Only a download that finished without cancel or error reports the local path
                    // built in DownloadAsync.
                    UpdateCompleted(this, new UpdateCompleteEventArgs()
                    {
                        IsCancel = false,
                        DownloadFilePath = m_downloadLocalFilePath,
                        Reason = null
                    });
                }
            }
        }

        #region Private Methods
        private bool _check_http_exist(Uri uri)
        {
            bool result = false;
            HttpWebRequest webRequest = null;
            HttpWebResponse response = null;

            try
            {
                webRequest = WebRequest.Create(uri) as HttpWebRequest;
                // GetResponse throws on non-success statuses such as 404 and on network failures.
                // The catch turns all of these into false, so only a 200 response returns true.
                response = webRequest.GetResponse() as HttpWebResponse;

                result = (response.StatusCode == HttpStatusCode.OK) ? true : false;
            }
            catch
            {
                result = false;
            }
            finally
            {
                // The response is closed on every path so its connection is released.
                if (response != null)
                    response.Close();
            }

            return result;
        }
        #endregion
    }

}
