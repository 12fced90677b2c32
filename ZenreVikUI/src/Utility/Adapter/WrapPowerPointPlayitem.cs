/*
 * Adapts a PowerPointPlayitem model for the editing UI. Name and FilePath come from the item's
 * stored URI and return an empty string when no item is wrapped. That local path feeds both the
 * thumbnail and opening the file in its associated Windows program. FillMode shows the fill option
 * as localized text, offering Stretch and Fit only, and CultureChange re-raises it so the label
 * follows a language switch. UpdateSetting copies Duration and fill mode from another PowerPoint
 * wrapper after the base class has applied its part.
 */
using ZennoLix.Sign.Model.Playloops;
using ZennoLix.Sign.Utility;
using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace ZenreVik.UI.Utility.Adapter
{
    internal class WrapPowerPointPlayitem : WrapPlayitem
    {
        internal WrapPowerPointPlayitem(PowerPointPlayitem item, string zoneID)
            : base(item, zoneID)
        {
        }

        #region internal properties

        private PowerPointPlayitem PowerPointItem
        {
            get { return Item as PowerPointPlayitem; }
        }

        #endregion

        #region name display

        public string Name
        {
            get
            {
                if (PowerPointItem != null)
                {
                    Uri pptUri = new Uri(PowerPointItem.FilePath);
                    return Path.GetFileName(pptUri.LocalPath);
                }

                return string.Empty;
            }
        }

        public string FilePath
        {
            get
            {
                if (PowerPointItem != null)
                {
                    Uri pptUri = new Uri(PowerPointItem.FilePath);
                    return pptUri.LocalPath;
                }

                return string.Empty;
            }
        }
        #endregion

        public override BitmapImage Thumbnail
        {
            get
            {
                return CommonAPIs.GetBitmapImage(ManagerService.ResourcePool.GetFileThumbnail(new Uri(FilePath)), 0);
            }
        }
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
                return PowerPointItem.FillOption;
            }
        }

        public string FillMode
        {
            get
            {
                // Only Stretch and Fit have labels here; any other option, such as Crop, shows as
                // an empty string.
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

                // Labels are compared in the current language. An unmatched string leaves update
                // false, so the model keeps its option while the notification below still resets
                // the bound control.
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

                // The model is written and OnItemDataChanged raised only when the option really
                // changes.
                if (update && PowerPointItem.FillOption != fillOption)
                {
                    PowerPointItem.FillOption = fillOption;
                    OnItemDataChanged("FillMode", true);
                }

                // notify those on binding "FillMode"
                OnPropertyChanged("FillMode");
            }
        }
        public int Duration
        {
            get
            {
                return PowerPointItem.Duration;
            }
            set
            {
                // Equal values are ignored, so copying an unchanged duration in UpdateSetting
                // raises no events.
                if (PowerPointItem.Duration != value)
                {
                    PowerPointItem.Duration = value;
                    OnItemDataChanged("Duration", false);
                    OnPropertyChanged("Duration");
                }
            }
        }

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
            // FillMode's text comes from LangManager, so after a language change the binding must
            // read it again.
            OnPropertyChanged("FillMode");
            base.CultureChange();
        }

        public override WrapPlayitem Clone()
        {
            return new WrapPowerPointPlayitem(PowerPointItem.Clone() as PowerPointPlayitem, _zoneID);
        }

        public override void UpdateSetting(WrapPlayitem itemNewSetting)
        {
            base.UpdateSetting(itemNewSetting);
            WrapPowerPointPlayitem newSetting = itemNewSetting as WrapPowerPointPlayitem;
            if (newSetting == null)
            {
                return;
            }

            this.Duration = newSetting.Duration;

            // Assigned without comparing first: the setter itself skips unchanged options but
            // always raises PropertyChanged for FillMode.
            FillMode = newSetting.FillMode;
        }
    }
}
