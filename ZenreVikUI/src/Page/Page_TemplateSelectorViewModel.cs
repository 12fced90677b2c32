/*
 * Builds the filtered and sorted template list for the selector page, and tracks load progress
 * while templates are still loading. The constructor sets up the filter condition from the current
 * playlist or from add-mode parameters. It subscribes to the provider's progress and completion
 * events and to the condition's change event, and it fills the list at once if templates are
 * already loaded. The list is filled in two ways: _update_template_list queues a clear and the
 * adds on the application dispatcher, while a filter change builds a new collection, replaces
 * Items and raises FilteredTemplatesChanged. Unload removes all three handlers and sets a flag
 * that stops an update that is still running.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace ZenreVik.UI.Page
{
    internal class Page_TemplateSelectorViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// PropertyChanged Event 到期時發生，通知 data binding 的對象資料已經變更。
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        ///  PropertyChanged Event 實作函式
        /// </summary>
        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// 樣板頁面資料被過濾後，更新資料來源時，發出的事件通知
        /// </summary>
        public event EventHandler FilteredTemplatesChanged;
        /// <summary>
        /// Exposes the same condition instance whose FilterConditionChanged event this view model
        /// handles.
        /// </summary>
        public Utility.Adapter.TemplateFilterCondition FilterCondition { get { return this._condition; } }
        #region Private Data member
        /// <summary>
        /// 頁面過濾條件
        /// </summary>
        private Utility.Adapter.TemplateFilterCondition _condition = new Utility.Adapter.TemplateFilterCondition();

        /// <summary>
        /// 顯示於頁面的樣板清單
        /// </summary>
        /// <remarks>使用 ObservableCollection 使得 view 在 items 有所變更時，資料也連帶更新。</remarks>
        private ObservableCollection<Utility.Adapter.TemplateInfo> _items = new ObservableCollection<Utility.Adapter.TemplateInfo>();

        /// <summary>
        /// 顯示於頁面的樣板清單(上層呼叫的屬性)
        /// </summary>
        public ObservableCollection<Utility.Adapter.TemplateInfo> Items { get { return _items; } set { if (_items != value) { _items = value; NotifyPropertyChanged("Items"); } } }

        /// <summary>
        /// 進度指示的屬性，範圍0~100
        /// </summary>
        private int _progress = 0;
        //　下層呼叫
        public int Progress { get { return _progress; } set { if (_progress != value) { _progress = value; NotifyPropertyChanged("Progress"); } } }
        
        /// <summary>
        /// 進度條的 Visibility
        /// </summary>
        private bool _showProgress = false;
        // 上層呼叫
        public bool ShowProgress { get { return _showProgress; } set { if (_showProgress != value) { _showProgress = value; NotifyPropertyChanged("ShowProgress"); } } }
        #endregion

        /// <summary>
        /// ViewModel 的進入點，初始
        /// </summary>
        public Page_TemplateSelectorViewModel()
        {
            // 初始化過濾條件
            init_filter_condition();

            // 設定事件通知接收端
            ManagerService.TemplateProvider.TemplateLoadCompleted += new ZennoLix.Sign.Manager.TemplateProvider.TemplateLoadCompletedEventHandler(TemplateProvider_TemplateLoadCompleted);
            ManagerService.TemplateProvider.TemplateLoadProgressChanged += new ZennoLix.Sign.Manager.TemplateProvider.TemplateLoadProgressChangeEventHandler(TemplateProvider_TemplateLoadProgressChanged);
            // Filter changes rebuild the list through _condition_FilterConditionChanged instead of
            // _update_template_list.
            _condition.FilterConditionChanged += new Utility.Adapter.TemplateFilterCondition.FilterConditionChangedEventHandler(_condition_FilterConditionChanged);

            // 如果尚未載入，顯示進度條
            ShowProgress = !ManagerService.TemplateProvider.IsLoaded;
            // 啟動
            Load();
        }

        // 通知進度條的 Progress value 有所更新
        private void TemplateProvider_TemplateLoadProgressChanged(object sender, int progress)
        {
            // The Progress setter raises PropertyChanged only when the value really changes, so
            // repeated equal reports cause no binding updates.
            Progress = progress;
        }

        /// <summary>
        /// 由這裡啟動樣板清單更新程序。
        /// </summary>
        /// <remarks>如果過濾條件需要重新評估，需要重新更新樣板清單。</remarks>
        private void Load()
        {
            // When templates are not loaded yet, nothing happens here;
            // TemplateProvider_TemplateLoadCompleted fills the list later.
            if (ManagerService.TemplateProvider.IsLoaded)
            {
                _update_template_list();
            }
        }

        // 卸載
        public void Unload()
        {
            ManagerService.TemplateProvider.TemplateLoadCompleted -= new ZennoLix.Sign.Manager.TemplateProvider.TemplateLoadCompletedEventHandler(TemplateProvider_TemplateLoadCompleted);
            ManagerService.TemplateProvider.TemplateLoadProgressChanged -= new ZennoLix.Sign.Manager.TemplateProvider.TemplateLoadProgressChangeEventHandler(TemplateProvider_TemplateLoadProgressChanged);
            _condition.FilterConditionChanged -= new Utility.Adapter.TemplateFilterCondition.FilterConditionChangedEventHandler(_condition_FilterConditionChanged);
            // Makes a running _update_template_list return before it queues any more adds.
            _isUnload = true;
            Items.Clear();
            GC.Collect();
        }

        /// <summary>
        /// 由頁面那邊取得資料來源
        /// </summary>
        private void _condition_FilterConditionChanged(object sender, EventArgs arg)
        {
            // Builds a new collection and then swaps it in whole, so the view rebinds once through
            // the Items property change instead of seeing one add per item.
            var items = new ObservableCollection<Utility.Adapter.TemplateInfo>();

            // 逐一讀取樣板資訊，過濾出來的通過過濾要求的予以顯示
            foreach (var item in ManagerService.TemplateProvider.Templates.OrderBy(t => new Utility.Adapter.TemplateInfo(t)))
            {
                // IsFilterOut returning true hides the template; only templates that pass the
                // filter are wrapped and shown.
                if (!_condition.IsFilterOut(item))
                {
                    items.Add(new Utility.Adapter.TemplateInfo(item));
                }
            }

            // 設定至 Items 供 XML 讀取
            Items = items;

            // 發出通知訊息
            if (FilteredTemplatesChanged != null)
            {
                // Raised only after Items has been replaced, so the page's handler clears and
                // scrolls against the new list.
                FilteredTemplatesChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// 處理 XML 讀取樣板的事件
        /// </summary>
        private void TemplateProvider_TemplateLoadCompleted(object sender, EventArgs args)
        {
            // 隱藏進度
            ShowProgress = false;

            // 要求套用解析度選項偏好
            _set_layout_option_visibility(restrictedSpecialType: ZennoLix.Sign.Model.TemplateSpecialType.None);

            // 強迫更新樣板清單於 UI 上面
            _update_template_list();
        }

        /// <summary>
        /// 載入樣板清單時、套用完解析度選項後，判斷解析度選項是否需要顯示。
        /// </summary>
        private void _set_layout_option_visibility(ZennoLix.Sign.Model.TemplateSpecialType restrictedSpecialType = ZennoLix.Sign.Model.TemplateSpecialType.None)
        {
            // Walks the templates and stops at the first one for which
            // SetResolutionOptionVisibility returns true; if none returns true, every template is
            // tried.
            foreach (ZennoLix.Sign.Model.TaskFileInfo task_file in ManagerService.TemplateProvider.Templates)
            {
                // 如果成功呼叫 SetOptionVisibility 的話，代表已 UI 已經初始化並且已設定過解析度選項偏好。(true)
                if (_condition.SetResolutionOptionVisibility(task_file, restrictedSpecialType))
                {
                    break;
                }
            }
        }

        // 初始化 UI 的解析度選項
        private void init_filter_condition()
        {
            // 初始化樣板過濾條件
            _condition.ResetCondition();

            // With a current playlist, the accepted layout comes from the size of the playlist's
            // thumbnail and from its special type.
            if (ManagerService.EditInfoManager.CurrentPlaylist != null)
            {
                var playlist = ManagerService.EditInfoManager.CurrentPlaylist;

                // 解析度與猜案特殊類型過濾條件
                var func_filter = playlist.FuncFilter;

                // The thumbnail is disposed once its Size has been read; if it is null, the
                // condition keeps its reset state and visibility is not checked.
                using (var img = playlist.Thumbnail)
                {
                    if (img != null)
                    {
                        // Only the no-filter case passes true as the last SetAcceptLayout argument
                        // and then checks the option visibility against the playlist's special
                        // type.
                        if (func_filter.IsNoFilter)
                        {
                            // 設定可接受樣板的功能限制
                            _condition.SetAcceptLayout(img.Size, playlist.TemplateSpecialType, false, true);

                            // 完成後檢查解析度選項按鈕是否可以顯示
                            _set_layout_option_visibility(playlist.TemplateSpecialType);
                        }
                        else
                        {
                            // 設定可接受樣板的功能限制
                            _condition.SetAcceptLayout(img.Size, playlist.TemplateSpecialType, false, false);
                        }
                    }
                }
            }
            else
            {
                // Tracks whether the add-mode parameters supplied a layout limit; when they did,
                // the visibility check at the end is skipped.
                bool apply_resolution_option = false;

                // 當為 Add Mode 時，條件設定為 App Engine 交付的內容
                if (ManagerService.EditInfoManager.AddMode == ZennoLix.Sign.Manager.Utility.EnumAddMode.Playlist)
                {
                    // The as cast gives null for any other parameter type, which then leaves the
                    // condition in its reset state.
                    var param = ManagerService.EditInfoManager.AddParam as ZennoLix.Sign.Model.PlaylistCreationParameter;

                    if (param != null && !param.FuncFilter.IsNoFilter)
                    {
                        var func_filter = param.FuncFilter;

                        if (func_filter.Support_Layout.IsLimited)
                        {
                            // Builds the accepted size from the width and height of the
                            // parameter's Support_Layout.
                            var size = new System.Drawing.Size(func_filter.Support_Layout.Width,
                                                               func_filter.Support_Layout.Height);

                            _condition.SetAcceptLayout(size, ZennoLix.Sign.Model.TemplateSpecialType.None, true, false);
                            apply_resolution_option = true;
                        }
                    }
                }

                // 完成後檢查解析度選項按鈕是否可以顯示
                if (!apply_resolution_option)
                {
                    _set_layout_option_visibility(ZennoLix.Sign.Model.TemplateSpecialType.None);
                }
            }
        }

        public void Refresh()
        {
            // Uses the current filter condition as it stands and refills the list through the
            // dispatcher.
            this._update_template_list();
        }

        /// <summary>
        /// Set only by Unload and never reset, so an instance cannot fill its list again once it
        /// has been unloaded.
        /// </summary>
        private bool _isUnload = false;

        // 取得樣板清單後，過濾不需要的項目。
        private void _update_template_list()
        {
            // Queued ahead of the adds below, so a refill replaces the list instead of appending to it.
            System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)delegate
            {
                Items.Clear();
            });

            // The templates are enumerated on the calling thread, and each match is added through
            // its own queued Background-priority dispatcher call.
            foreach (var item in ManagerService.TemplateProvider.Templates.OrderBy(t => new Utility.Adapter.TemplateInfo(t)))
            {
                // 如果在卸載的過程中，跳出工作
                if (_isUnload) return;

                if (!_condition.IsFilterOut(item))
                {
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)delegate
                    {
                        Items.Add(new Utility.Adapter.TemplateInfo(item));
                    });
                }
            }

            System.Windows.Application.Current.Dispatcher.BeginInvoke((Action)delegate
            {
                _condition.InitFinished = true;
            }, System.Windows.Threading.DispatcherPriority.Background);
        }

    }
}
