/*
 * Lets the user edit the settings of a list of playitems on clones, so changes reach the caller's
 * items only when OK is pressed. Assigning Items keeps the originals, clones each one, subscribes
 * to the clone's PropertyChanged and counts items per kind in four GlobalPlayitemSetting objects.
 * Every clone change or binding validation error re-decides whether OK is enabled. Apply copies
 * checked global fields onto clones of the matching kind, and OK copies clones back into originals
 * pairwise by index, so both lists must keep the same length and order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Collections;
using System.ComponentModel;

using ZennoLix.Sign.Utility.DataValidator;

using ZenreVik.UI.Utility.Adapter;

namespace ZenreVik.UI.Utility
{
    /// <summary>
    /// PlayItemsSettingDialog.xaml 的互動邏輯
    /// </summary>
    public partial class PlayItemsSettingDialog : Window, INotifyPropertyChanged
    {
        #region Constructor

        /// <summary>
        /// The four global settings are built before DataContext is set to this window, so the XAML
        /// bindings on the Global*Setting properties find existing objects; those properties have
        /// no setter and raise no change notification.
        /// </summary>
        public PlayItemsSettingDialog()
        {
            _gVideoSetting = new GlobalPlayitemSetting(typeof(ZennoLix.Sign.Model.Playloops.VideoPlayitem));
            _gImageSetting = new GlobalPlayitemSetting(typeof(ZennoLix.Sign.Model.Playloops.ImagePlayitem));
            _gPPTSetting = new GlobalPlayitemSetting(typeof(ZennoLix.Sign.Model.Playloops.PowerPointPlayitem));
            _gWidgetSetting = new GlobalPlayitemSetting(typeof(ZennoLix.Sign.Model.Playloops.WidgetPlayitem));
            InitializeComponent();
            DataContext = this;
        }

        #endregion

        #region 數據成員

        /// <summary>
        /// Parallel lists: index i of _itemsOriginal holds the caller's item and index i of
        /// _itemsToModify holds its clone, a pairing _update_original_items relies on.
        /// </summary>
        ObservableCollection<WrapPlayitem> _itemsOriginal = new ObservableCollection<WrapPlayitem>();
        ObservableCollection<WrapPlayitem> _itemsToModify = new ObservableCollection<WrapPlayitem>();

        #endregion

        #region Window_Closing

        /// <summary>
        /// Detaches the handler from each clone so later changes to those items no longer call
        /// _update_ok_button on this window.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            foreach (WrapPlayitem item in _itemsToModify)
            {
                item.PropertyChanged -= new PropertyChangedEventHandler(item_PropertyChanged);
            }
        }

        #endregion

        #region 屬性 Items

        // 被詢問的 Playitems
        public IEnumerable<WrapPlayitem> Items
        {
            // Reads return the clones being edited (the dialog's item list binds to them), not the
            // originals.
            get
            {
                return _itemsToModify;
            }

            // Unhooks and clears the previous clones first; a null value leaves both lists empty
            // and returns before the OK button state is updated.
            set
            {
                foreach (WrapPlayitem item in _itemsToModify)
                {
                    item.PropertyChanged -= new PropertyChangedEventHandler(item_PropertyChanged);
                }
                _itemsOriginal.Clear();
                _itemsToModify.Clear();

                if (value == null) return;
                foreach (WrapPlayitem item in value)
                {
                    _itemsOriginal.Add(item);
                    WrapPlayitem nItem = item.Clone();
                    nItem.PropertyChanged += new PropertyChangedEventHandler(item_PropertyChanged);
                    _itemsToModify.Add(nItem);

                    // Counts each kind in its global setting, e.g. two image items and one video
                    // item add 2 to GlobalImageSetting.Count and 1 to GlobalVideoSetting.Count;
                    // wrapper types outside these four are cloned but counted nowhere.
                    if (item is WrapImagePlayitem)
                        _gImageSetting.Count += 1;
                    else if (item is WrapVideoPlayitem)
                        _gVideoSetting.Count += 1;
                    else if (item is WrapPowerPointPlayitem)
                        _gPPTSetting.Count += 1;
                    else if (item is WrapWidgetPlayitem)
                        _gWidgetSetting.Count += 1;
                }

                // Sets the OK state for the new list, disabling it at once if any clone already
                // reports IsSettingValid as false.
                _update_ok_button();
            }
        }

        #endregion

        #region 屬性 GlobalVideoSetting

        GlobalPlayitemSetting _gVideoSetting;

        public GlobalPlayitemSetting GlobalVideoSetting
        {
            get
            {
                return _gVideoSetting;
            }
        }

        #endregion

        #region 屬性 GlobalImageSetting

        GlobalPlayitemSetting _gImageSetting;

        public GlobalPlayitemSetting GlobalImageSetting
        {
            get
            {
                return _gImageSetting;
            }
        }

        #endregion

        #region 屬性 GlobalPPTSetting

        GlobalPlayitemSetting _gPPTSetting;

        public GlobalPlayitemSetting GlobalPPTSetting
        {
            get
            {
                return _gPPTSetting;
            }
        }

        #endregion

        #region 屬性 WidgetSetting

        GlobalPlayitemSetting _gWidgetSetting;

        public GlobalPlayitemSetting GlobalWidgetSetting
        {
            get
            {
                return _gWidgetSetting;
            }
        }

        #endregion

        #region item_PropertyChanged

        /// <summary>
        /// Fires for any property of any clone, so edits made in the list or through Apply re-check
        /// the OK button right away.
        /// </summary>
        void item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            _update_ok_button();
        }

        #endregion

        #region _update_ok_button

        /// <summary>
        /// OK is enabled only when every clone reports a valid setting and the validation handler
        /// holds no error; the first invalid item ends the check early, and with no items only the
        /// handler decides.
        /// </summary>
        private void _update_ok_button()
        {
            // 若存在著 無效的項目設定
            foreach (WrapPlayitem item in Items)
            {
                if (!item.IsSettingValid)
                {
                    // 禁用 確定 按鈕
                    btnOKCancel.OKIsEnabled = false;
                    return;
                }
            }

            if (_validationErrorHandler.HasError)
            {
                // 有格式驗證錯誤存在
                btnOKCancel.OKIsEnabled = false;
                return;
            }

            // 啟用 確定 按鈕
            btnOKCancel.OKIsEnabled = true;
        }

        #region _update_original_items

        /// <summary>
        /// Pushes each clone's settings into the original at the same index through UpdateSetting;
        /// both lists are filled together in the Items setter, so their lengths match.
        /// </summary>
        private void _update_original_items()
        {
            for (int i = 0; i < _itemsToModify.Count(); i++)
            {
                WrapPlayitem itemModifed = _itemsToModify[i];
                WrapPlayitem itemOriginal = _itemsOriginal[i];
                itemOriginal.UpdateSetting(itemModifed);
            }
        }

        #endregion

        #region 事件處理 OKCancel

        /// <summary>
        /// Originals are updated before Close; the Cancel path skips this step, so edits made on
        /// the clones are dropped.
        /// </summary>
        private void OKCancel_OkClick(object sender, RoutedEventArgs e)
        {
            // 接受修改
            _update_original_items();

            // 確定
            DialogResult = true;
            Close();
        }

        private void OKCancel_CancelClick(object sender, RoutedEventArgs e)
        {
            // 取消
            DialogResult = false;
            Close();
        }

        #endregion

        #endregion

        #region Implements INotifyPropertyChanged
        
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the window itself; the null check covers the case of no
        /// subscribers.
        /// </summary>
        protected void OnPropertyChanged(String name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion

        #region 事件處理

        #region Window_ValidationError

        /// <summary>
        /// Records the binding validation errors reported to the window, so HasError reflects
        /// whether any field currently holds invalid input.
        /// </summary>
        ValidationErrorHandler _validationErrorHandler = new ValidationErrorHandler();
        
        /// <summary>
        /// Each added or removed error updates the tracker first, then the OK state, and Apply
        /// stays disabled while any error remains, so invalid global values are not copied onto
        /// items.
        /// </summary>
        private void Window_ValidationError(object sender, ValidationErrorEventArgs e)
        {
            _validationErrorHandler.ErrorUpdate(e);
            _update_ok_button();
            btnApplyGlobalSetting.IsEnabled = _validationErrorHandler.HasError ? false : true;
        }

        #endregion

        #region btnApplyGlobalSetting_Click

        /// <summary>
        /// For each clone, a global field is copied only when its IsCheck flag is set: images take
        /// Duration and FillMode, videos only FillMode, PowerPoint items Duration and FillMode,
        /// widgets only Duration. Example: with the image IsCheckDuration on and IsCheckFillMode
        /// off, every image clone gets the global Duration and keeps its own FillMode. Only clones
        /// change here, and originals are touched only on OK.
        /// </summary>
        private void btnApplyGlobalSetting_Click(object sender, RoutedEventArgs e)
        {
            foreach (WrapPlayitem item in _itemsToModify)
            {
                if (item is WrapImagePlayitem)
                {
                    WrapImagePlayitem imageItem = (item as WrapImagePlayitem);
                    if (imageItem == null) return;

                    if (_gImageSetting.IsCheckDuration)
                        imageItem.Duration = _gImageSetting.Duration;

                    if (_gImageSetting.IsCheckFillMode)
                        imageItem.FillMode = _gImageSetting.FillMode;
                }
                else if (item is WrapVideoPlayitem)
                {
                    WrapVideoPlayitem videoItem = (item as WrapVideoPlayitem);
                    if (videoItem == null) return;

                    if (_gVideoSetting.IsCheckFillMode)
                        videoItem.FillMode = _gVideoSetting.FillMode;
                }
                else if (item is WrapPowerPointPlayitem)
                {
                    WrapPowerPointPlayitem pptItem = (item as WrapPowerPointPlayitem);
                    if (pptItem == null) return;

                    if (_gPPTSetting.IsCheckDuration)
                        pptItem.Duration = _gPPTSetting.Duration;

                    if (_gPPTSetting.IsCheckFillMode)
                        pptItem.FillMode = _gPPTSetting.FillMode;
                } 
                else if (item is WrapWidgetPlayitem)
                {
                    WrapWidgetPlayitem widgetItem = (item as WrapWidgetPlayitem);
                    if (widgetItem == null) return;

                    if (_gWidgetSetting.IsCheckDuration)
                        widgetItem.Duration = _gWidgetSetting.Duration;
                }

            }
        }

        #endregion

        #endregion
    }
}
