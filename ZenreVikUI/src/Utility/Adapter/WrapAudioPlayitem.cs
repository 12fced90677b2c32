/*
 * Adapts an AudioPlayitem model for XAML binding. Its read-only properties forward to the wrapped
 * item. FilePath turns the stored URI into a local path, and Thumbnail asks the resource pool for
 * a thumbnail of that path. Clone wraps the model's Clone() result with the same zone ID.
 */
using ZennoLix.Sign.Model.Playloops;
using ZennoLix.Sign.Utility;
using System;
using System.Windows.Media.Imaging;

namespace ZenreVik.UI.Utility.Adapter
{
    internal class WrapAudioPlayitem : WrapPlayitem
    {
        internal WrapAudioPlayitem(AudioPlayitem item, string zoneID)
            : base(item, zoneID)
        {
        }

        #region internal properties

        private AudioPlayitem AudioItem
        {
            get { return Item as AudioPlayitem; }
        }

        #endregion

        #region Properties for XAML

        public override BitmapImage Thumbnail
        {
            get
            {
                return CommonAPIs.GetBitmapImage(ManagerService.ResourcePool.GetFileThumbnail(new System.Uri(FilePath)), 0);
            }
        }
        public int Duration
        {
            get
            {
                return AudioItem.Duration;
            }
        }

        public string FilePath
        {
            get
            {
                System.Uri audioUri = new System.Uri(AudioItem.FilePath);
                return audioUri.LocalPath;
            }
        }

        public string Title
        {
            get
            {
                return AudioItem.Title;
            }
        }

        #endregion

        public override WrapPlayitem Clone()
        {
            return new WrapAudioPlayitem(AudioItem.Clone() as AudioPlayitem, _zoneID);
        }

        public override void UpdateSetting(WrapPlayitem itemNewSetting)
        {
        }
    }
}
