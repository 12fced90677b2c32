/*
 * Carries one job status notification: the new status, the job's export mode and optional
 * description, progress and error strings, all fixed at construction. ExportBaseJob's JobStatus
 * setter passes null for all three strings.
 */
using System;
using ZennoLix.Sign.Synchronizer;

namespace ZennoLix.Sign.Exporter
{
    public class JobStatusChangeEventArgs : EventArgs
    {
        public ExportJobStatus JobStatus { get; private set; }
        public string Error { get; private set; }
        public string Description { get; private set; }
        public string Progress { get; private set; }
        public ExportMode ExportMode { get; private set; }

        public JobStatusChangeEventArgs(ExportJobStatus jobStatus, ExportMode mode, string description, string progress, string error)
        {
            this.JobStatus = jobStatus;
            this.ExportMode = mode;
            this.Description = description;
            this.Progress = progress;
            this.Error = error;
        }
    }

}
