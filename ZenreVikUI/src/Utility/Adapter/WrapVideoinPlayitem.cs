/*
 * Adapts a VideoinPlayitem model for the editing UI. It reads no file path: both thumbnails come
 * from one fixed resource-pool thumbnail, whatever the item holds. Duration and FillMode write
 * through to the model only on a real change, with FillMode converting between localized labels
 * and the Stretch and Fit options. UpdateSetting copies both from another such wrapper after the
 * base class has applied its settings.
 */
using ZennoLix.Sign.Model.Playloops;
using ZennoLix.Sign.Utility;
using System;
using System.Windows.Media.Imaging;

namespace ZenreVik.UI.Utility.Adapter
{
    internal class WrapVideoinPlayitem : WrapPlayitem
    {
        internal WrapVideoinPlayitem(VideoinPlayitem item, string zoneID)
            : base(item, zoneID)
        {
        }

        #region internal properties

        private VideoinPlayitem VideoinItem
        {
            get { return Item as VideoinPlayitem; }
        }

        #endregion

        public override BitmapImage Thumbnail
        {
            get
            {                
                // The call takes no argument, so every Videoin item shows the same thumbnail.
                return CommonAPIs.GetBitmapImage(ManagerService.ResourcePool.GetVideoinThumbnail(), 0);
            }
        }

        public int Duration
        {
            get
            {
                return VideoinItem.Duration;
            }
            set
            {
                // Equal values return early, so copying an unchanged duration raises nothing.
                if (VideoinItem.Duration != value)
                {
                    VideoinItem.Duration = value;
                    OnItemDataChanged("Duration", false);
                    //notify other UI object if such data changed.
                    OnPropertyChanged("Duration");
                }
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
                return VideoinItem.FillOption;
            }
        }

        public string FillMode
        {
            get
            {
                // Only Stretch and Fit have labels; any other option shows as an empty string.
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

                // Labels are compared in the current language; an unmatched string leaves update
                // false, and only the notification below is raised.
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

                if (update && VideoinItem.FillOption != fillOption)
                {
                    VideoinItem.FillOption = fillOption;
                    OnItemDataChanged("FillMode", true);
                }

                // notify those on binding "FillMode"
                OnPropertyChanged("FillMode");
            }
        }
        
        #endregion

        public override Uri PreviewThumbnail
        {
            get
            {
                // Read straight from ResourcePool.GetInstance() rather than through
                // ManagerService.ResourcePool, and returned as a URI instead of a loaded bitmap.
                return ZennoLix.Sign.Manager.ResourcePool.GetInstance().GetVideoinThumbnail();
            }
        }


        public override void CultureChange()
        {
            // FillMode's label depends on the current language, so it is raised again after a
            // switch.
            OnPropertyChanged("FillMode");
            base.CultureChange();
        }

        public override WrapPlayitem Clone()
        {
            return new WrapVideoinPlayitem(VideoinItem.Clone() as VideoinPlayitem, _zoneID);
        }

        public override void UpdateSetting(WrapPlayitem itemNewSetting)
        {
            base.UpdateSetting(itemNewSetting);

            WrapVideoinPlayitem newSetting = itemNewSetting as WrapVideoinPlayitem;
            if (newSetting == null)
            {
                return;
            }

            // Duration is copied before FillMode; each setter decides on its own whether anything
            // changed.
            this.Duration = newSetting.Duration;
            this.FillMode = newSetting.FillMode;
        }
    }
}
