/*
 * Adapts an ImagePlayitem model for the editing UI. Getters read the wrapped item, and setters
 * write through to it, report the change with OnItemDataChanged and notify bindings with
 * OnPropertyChanged. FillMode converts both ways between localized LangManager labels and
 * FillOption values. UpdateSetting copies Duration and fill mode from another image wrapper. The
 * template manager recalculates the item's scale setting when the mode switches to Crop, and again
 * whenever _modify_default_setting is called.
 */
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Model.Playloops;
using ZennoLix.Sign.Utility;
using System;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;

namespace ZenreVik.UI.Utility.Adapter
{
    internal class WrapImagePlayitem : WrapPlayitem
    {
        internal WrapImagePlayitem(ImagePlayitem item, string zoneID)
            : base(item, zoneID)
        {
        }

        #region internal properties

        public ImagePlayitem ImageItem
        {
            get { return Item as ImagePlayitem; }
        }

        #endregion
        public string Name {
            get
            {
                Uri imageUri = new Uri(ImageItem.FilePath);
                return Path.GetFileName(imageUri.LocalPath);
            }
        }

        public override BitmapImage Thumbnail
        {
            get
            {
                // get image from resource pool?
                Uri imageUri = new Uri(ImageItem.FilePath);

                BitmapImage thumbnail = CommonAPIs.GetBitmapImage(ManagerService.ResourcePool.GetFileThumbnail(imageUri), 0);
                // When no bitmap could be made from the pool's thumbnail, the image file itself is
                // loaded instead.
                if (thumbnail == null)
                {
                    thumbnail = CommonAPIs.GetBitmapImage(imageUri, 0);
                }

                return thumbnail;
            }
        }

        public int Duration
        {
            get
            {
                return ImageItem.Duration;
            }
            set
            {
                // Only a real change touches the model and raises events, so binding the same
                // value back causes no further notification.
                if (ImageItem.Duration != value)
                {
                    ImageItem.Duration = value;
                    OnItemDataChanged("Duration", false);
                    //notify other UI object if such data changed.
                    OnPropertyChanged("Duration");
                }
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
                return ImageItem.FillOption;
            }
        }

        public string FillMode
        {
            get
            {
                // Maps each option to its localized label; an option outside these three shows as
                // an empty string.
                switch (FillOption)
                {
                    case FillOption.Fit:
                        return ManagerService.LangManager.Text("Header.Fit");

                    case FillOption.Strech:
                        return ManagerService.LangManager.Text("Header.Stretch");

                    case FillOption.Crop:
                        return ManagerService.LangManager.Text("Header.Crop");

                    default:
                        return string.Empty;
                }
            }
            set
            {
                bool update = false;
                FillOption fillOption = FillOption.Crop;

                // Matching is by localized text in the current language, so value must be a label
                // made from one of these LangManager keys. Any other string leaves update false
                // and the model unchanged.
                if (value == ManagerService.LangManager.Text("Header.Fit"))
                {
                    fillOption = FillOption.Fit;
                    update = true;
                }
                else if (value == ManagerService.LangManager.Text("Header.Stretch"))
                {
                    fillOption = FillOption.Strech;
                    update = true;
                }
                else if (value == ManagerService.LangManager.Text("Header.Crop"))
                {
                    fillOption = FillOption.Crop;
                    update = true;
                }

                // The FillMode notification after this block is raised even when nothing changed,
                // so a control that sent an unknown string is reset to the current label.
                if (update && ImageItem.FillOption != fillOption)
                {
                    ImageItem.FillOption = fillOption;
                    OnItemDataChanged("FillMode", true);
                }

                // notify those on binding "FillMode"
                OnPropertyChanged("FillMode");
            }
        }

        public override System.Windows.Media.Color PreviewBackgroundColor
        {
            get
            {
                return System.Windows.Media.Colors.Transparent;
            }
        }
        public override WrapPlayitem Clone()
        {
            return new WrapImagePlayitem(ImageItem.Clone() as ImagePlayitem, _zoneID);
        }

        public override void UpdateSetting(WrapPlayitem itemNewSetting)
        {
            base.UpdateSetting(itemNewSetting);

            WrapImagePlayitem newSetting = itemNewSetting as WrapImagePlayitem;
            if (newSetting == null)
            {
                return;
            }

            this.Duration = newSetting.Duration;

            // Both wrappers read their labels through the same LangManager, so equal options give
            // equal strings. The scale setting is recalculated only when the mode switched to
            // Crop, and only for the element currently being edited.
            if (FillMode != newSetting.FillMode)
            {
                FillMode = newSetting.FillMode;
                if (FillMode == ManagerService.LangManager.Text("Header.Crop"))
                {
                    _update_image_scale_setting(ManagerService.EditInfoManager.CurrEditElementID);
                }
            }
        }

        protected override void _modify_default_setting(string elementID)
        {
            _update_image_scale_setting(elementID);
        }

        private void _update_image_scale_setting(string elementID)
        {
            // Because the local is passed by ref, an object the template manager assigns back
            // lands only in this local and is not stored in the wrapper; changes made to the
            // existing object do reach it.
            ImagePlayitem item = this.ImageItem;
            ELEMENT_TYPE elementType = ManagerService.TemplateManager.GetElementType(elementID);
            // Playloop elements ask for Stretch as the fit option; every other element type asks
            // for Crop, which FitOption.Stretch also is (fill the zone, crop the rest).
            ManagerService.TemplateManager.GetImageScaleSetting(elementID, elementType == ELEMENT_TYPE.Playloop ? ZennoLix.Sign.Manager.FitOption.Stretch : ZennoLix.Sign.Manager.FitOption.Stretch, ref item);
        }
    }
}
