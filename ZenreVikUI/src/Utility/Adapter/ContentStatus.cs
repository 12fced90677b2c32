using System;
using System.ComponentModel;
using ZennoLix.Sign.Synchronizer;

namespace ZenreVik.UI.Utility.Adapter
{
    /// <summary>Whether a playlist's content is being sent now, following the ContentSynchronizer.</summary>
    public class ContentStatus : INotifyPropertyChanged, IDisposable
    {
        readonly Guid _playlistId;

        public ContentStatus(Guid playlistId)
        {
            _playlistId = playlistId;
            // The singleton keeps a reference to this instance through the handler until Dispose
            // runs, so an undisposed instance stays reachable.
            ContentSynchronizer.GetInstance().StatusChanged += _synchronizer_StatusChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>True from the moment the export is queued until it succeeds, fails or is cancelled.</summary>
        public bool IsProcessing
        {
            get
            {
                ProcessingState state;
                // A playlist the synchronizer has no state for counts as not processing.
                if (!ContentSynchronizer.GetInstance().GetContentState(_playlistId, out state))
                    return false;

                switch (state.Status)
                {
                    case ProcessingStatus.pending:
                    case ProcessingStatus.playlist_translate:
                    case ProcessingStatus.playlist_upload:
                    case ProcessingStatus.export_processing:
                        return true;
                    default:
                        return false;
                }
            }
        }

        void _synchronizer_StatusChanged(object sender, SynchronizerStatusChangedEventArgs e)
        {
            // Events for other playlists are ignored. The notification carries no value; bindings
            // re-read IsProcessing, which asks the synchronizer again.
            if (e.SourceID == _playlistId)
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsProcessing"));
        }

        public void Dispose()
        {
            ContentSynchronizer.GetInstance().StatusChanged -= _synchronizer_StatusChanged;
        }
    }
}
