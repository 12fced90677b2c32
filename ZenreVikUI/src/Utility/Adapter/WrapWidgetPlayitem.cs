/*
 * Adapts a WidgetPlayitem model for the editing UI and keeps bindings in step with it. The
 * constructor subscribes to the model's PropertyChanged, and the finalizer removes the handler. A
 * change of Preferences in the model is passed on as an item-data change plus notifications for
 * Preferences and IsPreferencesValueValid. A widget counts as valid only when every mandatory
 * preference has a non-empty value. UpdateSetting copies Duration and the preference values from
 * another widget wrapper's model.
 */
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Model.Playloops;
using ZennoLix.Sign.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;

namespace ZenreVik.UI.Utility.Adapter
{
    public class WrapWidgetPlayitem : WrapPlayitem
    {
        internal WrapWidgetPlayitem(WidgetPlayitem item, string zoneID)
            : base(item, zoneID)
        {
            if (WidgetItem != null)
            {
                // Subscribes only when the wrapped item is a WidgetPlayitem, since WidgetItem is
                // null otherwise.
                WidgetItem.PropertyChanged += new PropertyChangedEventHandler(WidgetPlayitem_PropertyChanged);
            }
        }
        #region internal properties

        private WidgetPlayitem WidgetItem
        {
            get { return Item as WidgetPlayitem; }
        }

        #endregion

        ~WrapWidgetPlayitem()
        {
            // Detaches the same handler the constructor attached.
            if (WidgetItem != null)
            {
                WidgetItem.PropertyChanged -= WidgetPlayitem_PropertyChanged;
            }
        }
        private void WidgetPlayitem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Preferences changes are relayed; other model properties are ignored here.
            // IsPreferencesValueValid is raised too because it is computed from the preferences.
            if ("Preferences" == e.PropertyName)
            {
                //need update
                OnItemDataChanged("Preferences", true);
                OnPropertyChanged("Preferences");
                OnPropertyChanged("IsPreferencesValueValid");
            }
        }

        public override BitmapImage Thumbnail
        {
            get
            {
                // The icon is loaded only when its file exists on disk; otherwise an empty
                // BitmapImage is returned rather than null.
                if (WidgetItem != null && WidgetItem.IconPath != null && File.Exists(WidgetItem.IconPath.LocalPath))
                {
                    return CommonAPIs.GetBitmapImage(WidgetItem.IconPath, 0);
                }
                return new BitmapImage();
            }
        }

        public override bool IsSettingValid
        {
            get
            {
                return IsPreferencesValueValid;
            }
        }

        public string Name
        {
            get
            {
                if (WidgetItem == null)
                {
                    return string.Empty;
                }

                return WidgetItem.Name;
            }
        }

        public string FilePath
        {
            get
            {
                if (WidgetItem != null)
                {
                    Uri uri = new Uri(WidgetItem.FilePath);
                    return uri.LocalPath;
                }

                return string.Empty;
            }
        }

        public int Duration
        {
            get
            {
                return WidgetItem.Duration;
            }
            set
            {
                // With no wrapped item the assignment is ignored.
                if (WidgetItem == null)
                {
                    return;
                }

                if (WidgetItem.Duration != value)
                {
                    WidgetItem.Duration = value;
                    OnItemDataChanged("Duration", false);
                    //notify other UI object if such data changed.
                    OnPropertyChanged("Duration");
                }
            }
        }

        public IEnumerable<PreferenceInfo> Preferences
        {
            get
            {
                if (WidgetItem != null)
                {
                    // AsEnumerable returns the same sequence typed as IEnumerable. With no item an
                    // empty list is returned, so loops over Preferences need no null check.
                    return WidgetItem.Preferences.AsEnumerable();
                }
                else
                {
                    return (new List<PreferenceInfo>()).AsEnumerable();
                }
            }
        }

        public bool HasMandatoryPreference
        {
            get
            {
                // Stops at the first mandatory preference; with no preferences the result is
                // false.
                foreach (PreferenceInfo info in this.Preferences)
                {
                    if (info.Mandatory)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool IsPreferencesValueValid
        {
            get
            {
                // Optional preferences are never checked. One mandatory preference with value "x"
                // and another with "" gives false; no preferences at all gives true.
                foreach (PreferenceInfo info in Preferences)
                {
                    if (info.Mandatory)
                    {
                        if (string.IsNullOrEmpty(info.Value))
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
        }
        /// <summary>
        /// Write-only: UpdateSetting uses it to hand the other widget's values to the model. It
        /// does nothing when no item is wrapped.
        /// </summary>
        private WidgetPlayitem.NameValuePair<string, string>[] PreferencesValue
        {
            set
            {
                if (WidgetItem != null)
                {
                    WidgetItem.PreferencesValue = value;
                }
            }
        }

        public override System.Windows.Media.Color PreviewBackgroundColor
        {
            get
            {
                System.Drawing.Color color = WidgetItem.PreviewBackgroundColor;
                // FromRgb makes an opaque color, so any alpha in the model's preview color is
                // dropped.
                return System.Windows.Media.Color.FromRgb(color.R, color.G, color.B);
            }
        }

        public override System.Uri PreviewThumbnail
        {
            get
            {
                return WidgetItem.IconPath;
            }
        }
        public override WrapPlayitem Clone()
        {
            // The new wrapper's constructor subscribes to the model's Clone() result, so the copy
            // relays its own Preferences changes.
            WidgetPlayitem newItem = Item.Clone() as WidgetPlayitem;
            WrapWidgetPlayitem copiedItem = new WrapWidgetPlayitem(newItem, _zoneID);
            return copiedItem;
        }
        public override void UpdateSetting(WrapPlayitem itemNewSetting)
        {
            base.UpdateSetting(itemNewSetting);

            WrapWidgetPlayitem newSetting = itemNewSetting as WrapWidgetPlayitem;
            if (newSetting == null)
            {
                return;
            }

            // Values are read from the other wrapper's model, since the wrapper's PreferencesValue
            // has no getter.
            WidgetPlayitem newWidgetItem = newSetting.Item as WidgetPlayitem;

            if (newWidgetItem == null)
            {
                return;
            }

            this.Duration = newSetting.Duration;
            this.PreferencesValue = newWidgetItem.PreferencesValue;
        }
    }
}
