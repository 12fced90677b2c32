/*
 * Adapts a VideoPlayitem model for the editing UI. FilePath turns the item's stored URI into a
 * local path and Name keeps its last segment. That path feeds both the video thumbnail from the
 * resource pool and opening the file in its associated Windows program. FillMode shows the fill
 * option as localized text, offering Stretch and Fit only, and CultureChange re-raises it so the
 * label follows a language switch. UpdateSetting copies the fill mode after the base class has
 * applied its settings.
 */
using ZennoLix.Sign.Model.Playloops;
using ZennoLix.Sign.Utility;
using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace ZenreVik.UI.Utility.Adapter
{
    internal class WrapVideoPlayitem : WrapPlayitem
    {
        internal WrapVideoPlayitem(VideoPlayitem item, string zoneID)
            : base(item, zoneID)
        {
        }

        #region internal properties

        private VideoPlayitem VideoItem
        {
            get { return Item as VideoPlayitem; }
        }

        #endregion

        public string Name
        {
            get
            {
                Uri videoUri = new Uri(VideoItem.FilePath);
                return Path.GetFileName(videoUri.LocalPath);
            }
        }



        public string FilePath
        {
            get
            {
                if (VideoItem != null)
                {
                    Uri uri = new Uri(VideoItem.FilePath);
                    return uri.LocalPath;
                }

                return string.Empty;
            }
        }

        public override BitmapImage Thumbnail
        {
            get
            {
                // FilePath is an empty string when no item is wrapped, and new Uri throws on an
                // empty string.
                Uri uri = new Uri(FilePath);
                return CommonAPIs.GetBitmapImage(ManagerService.ResourcePool.GetVideoThumbnail(uri), 0);
            }
        }


        #region FillMode

        public override bool CanEditFillOption
        {
            get
            {
                return true;
            }
        }
        public override FillOption FillOption
        {
            get
            {
                return VideoItem.FillOption;
            }
        }

        public string FillMode
        {
            get
            {
                // Options other than Stretch and Fit, such as Crop, show as an empty string.
                switch (FillOption)
                {
                    case FillOption.Strech:
                        return ManagerService.LangManager.Text("Header.Stretch");

                    case FillOption.Fit:
                        return ManagerService.LangManager.Text("Header.Fit");

                    default:
                        return string.Empty;
                }
            }
            set
            {
                bool update = false;
                FillOption fillOption = FillOption.Fit;

                // An unmatched label leaves the model unchanged; FillMode is still raised, so the
                // bound control snaps back to the current option's label.
                if (value == ManagerService.LangManager.Text("Header.Stretch"))
                {
                    fillOption = FillOption.Strech;
                    update = true;
                }
                else if (value == ManagerService.LangManager.Text("Header.Fit"))
                {
                    fillOption = FillOption.Fit;
                    update = true;
                }

                if (update && VideoItem.FillOption != fillOption)
                {
                    VideoItem.FillOption = fillOption;
                    OnItemDataChanged("FillMode", true);
                }

                // notify those on binding "FillMode"
                OnPropertyChanged("FillMode");
            }
        }

        #endregion

        public override bool CanOpenedByWindowsProgram
        {
            get
            {
                return true;
            }
        }


        public override void OpenByWindowsProgram()
        {
            CommonAPIs.OpenByWindowsProgram(new Uri(FilePath));
        }

        public override void CultureChange()
        {
            // The label comes from LangManager, so bindings must re-read it after a language
            // change.
            OnPropertyChanged("FillMode");
            base.CultureChange();
        }
        public override WrapPlayitem Clone()
        {
            return new WrapVideoPlayitem(VideoItem.Clone() as VideoPlayitem, _zoneID);
        }

        public override void UpdateSetting(WrapPlayitem itemNewSetting)
        {
            base.UpdateSetting(itemNewSetting);

            WrapVideoPlayitem newSetting = itemNewSetting as WrapVideoPlayitem;
            if (newSetting == null)
            {
                return;
            }

            // Only the fill mode is copied at this level; the setter skips unchanged options but
            // always notifies FillMode.
            FillMode = newSetting.FillMode;
        }
    }
}
