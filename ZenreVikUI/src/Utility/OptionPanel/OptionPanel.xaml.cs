using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ZenreVik.UI.Utility.OptionPanel
{
    /// <summary>
    /// OptionPanel.xaml 的互動邏輯
    /// </summary>
    public partial class OptionPanel : UserControl, INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Member
        /// <summary>
        /// Event that fires when a PropertyValue change has occurred
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
        /// <summary>
        /// Creates one instance of each detail view, shows the None detail first and binds the
        /// control to itself.
        /// </summary>
        public OptionPanel()
        {
            InitializeComponent();

            // ChangeContent finds details by exact type among these instances, so the list must
            // hold one of each type it can choose.
            PageViewModels.Add(new OptionPanel_Detail_None());
            PageViewModels.Add(new OptionPanel_Detail_Text());
            PageViewModels.Add(new OptionPanel_Detail_Playloop());
            CurrentPageViewModel = PageViewModels[0];

            this.DataContext = this;
        }

        /// <summary>
        /// 使用者介面語系改變
        /// </summary>
        public void CultureChanged()
        {
            // Only the detail on display is told about the change; the hidden ones are not.
            CurrentPageViewModel.CultureChanged();
        }

        IOptionPanel_Detail _currentPageViewModel;
        public IOptionPanel_Detail CurrentPageViewModel
        {
            get
            {
                return _currentPageViewModel;
            }
            set
            {
                // The value must not be null, because the setter subscribes to TitleChanged on it
                // without a check.
                if (_currentPageViewModel != value)
                {
                    // 取消舊的 OptionPanelDetail 關聯事件
                    if (_currentPageViewModel != null)
                    {
                        // Removing a new delegate instance works because delegates compare equal
                        // on the same target and method.
                        _currentPageViewModel.TitleChanged -= new EventHandler(OptionPanelDetail_TitleChanged);
                    }

                    _currentPageViewModel = value;

                    // 設定 OptionPanelDetail 關聯事件
                    _currentPageViewModel.TitleChanged += new EventHandler(OptionPanelDetail_TitleChanged);

                    // 通知改變
                    OnPropertyChanged("CurrentPageViewModel");
                    // PanelTitle is read from the current detail, so it has to be refreshed
                    // together with it.
                    OnPropertyChanged("PanelTitle");
                }
            }
        }

        List<IOptionPanel_Detail> _pageViewModels;
        public List<IOptionPanel_Detail> PageViewModels
        {
            get
            {
                // Created on first access, so the constructor can add to it before any other
                // setup.
                if (_pageViewModels == null)
                    _pageViewModels = new List<IOptionPanel_Detail>();
                return _pageViewModels;
            }
        }

        public string PanelTitle
        {
            get
            {
                if (CurrentPageViewModel != null)
                {
                    return CurrentPageViewModel.Title;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// 切換內容視窗
        /// </summary>
        public void ChangeContent(string strID)
        {
            // Starts with the None detail, which is also chosen again by the default case.
            var type = typeof(OptionPanel_Detail_None);
            // Text elements map to the Text detail and Playloop elements to the Playloop detail.
            // Every other element type shows None.
            switch (ManagerService.TemplateManager.GetElementType(strID))
            {
                case ZennoLix.Sign.Model.ELEMENT_TYPE.Text:
                    {
                        type = typeof(OptionPanel_Detail_Text);
                        break;
                    }
                case ZennoLix.Sign.Model.ELEMENT_TYPE.Playloop:
                    {
                        type = typeof(OptionPanel_Detail_Playloop);
                        break;
                    }
                default:
                    type = typeof(OptionPanel_Detail_None);
                    break;
            }

            // The detail is switched only when its type differs, so picking another element of the
            // same kind reuses the shown instance.
            if(CurrentPageViewModel == null || CurrentPageViewModel.GetType() != type)
            {
                // FirstOrDefault returns null when no instance of the type exists, and the
                // UpdateContent call below needs an instance.
                CurrentPageViewModel = (from vm in PageViewModels where vm.GetType() == type select vm).FirstOrDefault();
            }
            // Runs on every call, even when the detail stays the same, so the shown content
            // follows the new element ID.
            CurrentPageViewModel.UpdateContent();
        }

        // OptionPanelDetail 頁面的 title 屬性改變時。
        private void OptionPanelDetail_TitleChanged(object sender, EventArgs e)
        {
            // A title change from the current detail is forwarded as a PanelTitle change for the
            // binding.
            OnPropertyChanged("PanelTitle");
        }

        /// <summary>
        /// 引發 PropertyChanged 事件。
        /// </summary>
        /// <param name="name">發生改變的目標物件屬性名稱。</param>
        protected void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
