/*
 * Defines the data passed to update listeners: a progress percentage, a completion outcome with
 * cancel flag, file path and reason, and the result of an update check. Setters are internal or
 * private, so code outside the assembly can only read these values.
 */
using System;
using System.Windows;

using SAUpdater.UI;
using SAUpdater.MUI;



namespace SAUpdater
{
    public class UpdateProgressChangedEventArgs : EventArgs
    {
        public int Percentage { get; internal set; }
    }
    public class UpdateCompleteEventArgs : EventArgs
    {
        public bool IsCancel { get; internal set; }
        public string DownloadFilePath { get; internal set; }
        public string Reason { get; internal set; }
    }

    public class UpdateCheckResult
    {
        public bool IsUpdateAvailable { get; private set; }
        public string NewVersion { get; private set; }
        public string NewFeature { get; private set; }
        public string Reason { get; private set; }

        /// <summary>
        /// Each factory fills only its own fields. A no-update result leaves NewVersion and
        /// NewFeature null, and an available result leaves Reason null.
        /// </summary>
        public static UpdateCheckResult CreateNoUpdateResult(string reason)
        {
            return new UpdateCheckResult()
            {
                IsUpdateAvailable = false,
                Reason = reason
            };
        }
        public static UpdateCheckResult CreateUpdateAvailableResult(string newVersion, string newFeature)
        {
            return new UpdateCheckResult()
            {
                IsUpdateAvailable = true,
                NewVersion = newVersion,
                NewFeature = newFeature
            };
        }
    }
}
