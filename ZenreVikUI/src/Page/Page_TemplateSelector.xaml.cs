/*
 * Shows the template list for the user to pick from, and reports the UUID of the picked template
 * so that navigation can continue. On Loaded it creates a Page_TemplateSelectorViewModel, makes it
 * the DataContext and subscribes to its FilteredTemplatesChanged event. On Unloaded it removes the
 * subscription, clears the DataContext and unloads the view model. Moving forward depends on a
 * list selection in three places: CanExecute enables GoToNextPage only then, ConfirmSwitch stores
 * the selected UUID and refuses an empty one, and a double-click runs GoToNextPage directly. A
 * mouse press or a refiltered list clears the selection, and a refiltered list also scrolls back
 * to the top.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace ZenreVik.UI.Page
{
    /// <summary>
    /// Page_TemplateSelector.xaml 的互動邏輯
    /// </summary>
    public partial class Page_TemplateSelector : UserControl, IPage
    {

        /// <summary>
        ///  被選擇的樣板UUID
        /// </summary>
        public Guid SelectedTaskID
        {
            get { return _selectedTaskID; }
        }

        // 提供交給頁面的 viewmodel
        private Page_TemplateSelectorViewModel _viewmodel = null;
        /// <summary>
        /// Changed only by ConfirmSwitch, the double-click handler and _clear_selected_task, so it
        /// can lag behind the list box selection between those calls.
        /// </summary>
        private Guid _selectedTaskID = Guid.Empty;

        /// <summary>
        /// 初始化 Page_TemplateSelector
        /// </summary>
        public Page_TemplateSelector()
        {
            InitializeComponent();
        }

        // 由 presenter 呼叫，通知使用者重新整理樣板清單
        public void Refresh()
        {
            // _viewmodel is only created in UserControl_Loaded, so this must not be called before
            // the page has loaded.
            _viewmodel.Refresh();
        }

        // 檢查是否可以離開本頁
        public bool ConfirmSwitch(enumPage page)
        {
            // Going back needs no template, so it always succeeds; every other target captures the
            // current selection and is refused when the result is Guid.Empty.
            if (page != enumPage.Previous)
            {
                // 目前不需要檢查，只需要更新目前選擇的 taskID
                this._selectedTaskID = this._get_select_task_id();

                // 如果沒有選擇任何樣板便切換下一頁，則回傳 false
                return (this._selectedTaskID != Guid.Empty);
            }

            return true;
        }

        // 實作 IPage.Excute 函式
        public void Execute(ref CommandExcuteArgs args, CommandType command)
        {
            args.handled = false;
        }

        // 實作 IPage.CanExcute 函式
        public void CanExecute(ref CommandExcuteArgs args, CommandType command)
        {
            args.handled = false;

            // GoToNextPage is the only command this page answers, and it is enabled exactly while
            // the list box has a selected item.
            if (command == CommandType.GoToNextPage)
            {
                args.handled = true;
                args.result = (this._listbox.SelectedItem != null);
            }
        }

        // 清除頁面的選取樣板
        private void _clear_selected_task()
        {
            _selectedTaskID = Guid.Empty;
            _listbox.SelectedItem = null;
        }

        // 取得選中樣板的 ID
        private Guid _get_select_task_id()
        {
            if (_listbox.SelectedItem == null)
                return Guid.Empty;

            // The cast assumes every list item is a TemplateInfo, as the view model's Items
            // collection holds.
            var template = (Utility.Adapter.TemplateInfo)_listbox.SelectedItem;
            return template.UUID;
        }

        private void _scroll_to_top()
        {
            // Invoke runs synchronously on the control's dispatcher, and the count check keeps an
            // empty list from indexing Items[0].
            Dispatcher.Invoke((Action)delegate
            {
                if (this._listbox.Items.Count > 0)
                    this._listbox.ScrollIntoView(this._listbox.Items[0]);
            });
        }

        // UserControl Loaded 事件處理函式
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Resets any previous selection before a fresh view model is bound.
            this._clear_selected_task();

            // 實作UI 的 View-ViewModel，並指定於 DataContext
            _viewmodel = new Page_TemplateSelectorViewModel();
            this.DataContext = _viewmodel;

            // 註冊事件接收 ViewModel 更新資料來源的通知
            _viewmodel.FilteredTemplatesChanged += new EventHandler(_viewmodel_FilteredTemplatesChanged);

            // 若本來早已載入樣板則置頂顯示
            if (ManagerService.TemplateProvider.IsLoaded)
            {
                // The view model constructor already fills the list when templates are loaded, so
                // the list starts at the top in that case.
                _scroll_to_top();
            }
        }

        // UserControl Unloaded 事件處理函式
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // 取消註冊資料更新事件
            _viewmodel.FilteredTemplatesChanged -= new EventHandler(_viewmodel_FilteredTemplatesChanged);

            this.DataContext = null;
            _viewmodel.Unload();
        }

        // DoubleClick 事件發生時
        private void _listbox_ItemDoubleClicked(object sender, RoutedEventArgs e)
        {
            // 確定已經正確選到 Task
            if ((this._selectedTaskID = this._get_select_task_id()) == Guid.Empty)
                return;

            // 呼叫離開此頁之前的輸入檢查
            var command = ZenreVik.Commands.GoToNextPage;
            // The command is only executed when it currently reports that it can run.
            if (!command.CanExecute(null)) return;
            command.Execute(this);
        }

        // 滑鼠按下時
        private void _listbox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any mouse press in the list drops both the list selection and the stored ID.
            this._clear_selected_task();
        }

        // 由 ViewModel 傳回過濾過的資料來源時
        private void _viewmodel_FilteredTemplatesChanged(object sender, EventArgs e)
        {
            // Queued on the dispatcher, so the clear and scroll run on the UI thread after the
            // handler that replaced Items returns.
            Dispatcher.BeginInvoke((Action)delegate
            {
                _clear_selected_task();
                _scroll_to_top();
            });
        }

    }
}
