/*
 * This panel edits the font, size and colour of the text style for the group that contains the
 * current edit element. UpdateContent resolves the group name, then _reset_data_context wraps the
 * template manager's TextStyle in a WrapTextStyle used as the DataContext. Every property change
 * on that wrapper is written back to the template manager as a new TextStyle. The clear button is
 * enabled only while the manager reports a customized style for the group, and clearing rebuilds
 * the wrapper from what the manager now returns.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;
using Xceed.Wpf.Toolkit;
using ZennoLix.Sign.Model;
using ZenreVik.UI.Utility.Adapter;
using System.Threading;

namespace ZenreVik.UI.Utility.OptionPanel
{
    /// <summary>
    /// OptionPanel_Detail_Text.xaml 的互動邏輯
    /// </summary>
    public partial class OptionPanel_Detail_Text : UserControl, IOptionPanel_Detail
    {
        public OptionPanel_Detail_Text()
        {
            
            // Bindings start with no source until UpdateContent supplies a style.
            this.DataContext = null;
            InitializeComponent();
        }
        #region IOptionPanel_Detail Members

        string IOptionPanel_Detail.Title { get { return ManagerService.LangManager.Text("Header.OptionPanelText.Title"); } }
        void IOptionPanel_Detail.UpdateContent()
        {
            // _groupname must be set before the reset, because every template manager call in this
            // panel is keyed by it.
            _groupname = ManagerService.TemplateManager.GetGroupName(ManagerService.EditInfoManager.CurrEditElementID);
            _reset_data_context();
        }

        private void _reset_data_context()
        {
            // The old wrapper's handler is detached so that later edits through it no longer write
            // to the template manager.
            if (this.DataContext != null)
            {
                WrapTextStyle styleWrapper = (WrapTextStyle)this.DataContext;
                if (styleWrapper != null)
                {
                    styleWrapper.PropertyChanged -= TextStyle_PropertyChanged;
                }
                this.DataContext = null;
            }

            TextStyle textStyle;
            // When GetTextStyle returns false, the DataContext stays null and the clear button is
            // not updated.
            if (ManagerService.TemplateManager.GetTextStyle(out textStyle, _groupname))
            {
                var textModel = new WrapTextStyle(textStyle);
                textModel.PropertyChanged += TextStyle_PropertyChanged;
                this.DataContext = textModel;

                _update_clear_button();
            }
        }
        #endregion IOptionPanel_Detail Members

        private void TextStyle_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            WrapTextStyle styleWrapper = (WrapTextStyle)this.DataContext;
            if (styleWrapper != null)
            {
                // WPF colour channels are copied one by one into a System.Drawing.Color, because
                // the model uses that type. The font family's Source string is stored as the font
                // name.
                ZennoLix.Sign.Model.TextStyle style = new TextStyle()
                {
                    Font = styleWrapper.Font.Source,
                    Fontsize = styleWrapper.Fontsize,
                    Color = System.Drawing.Color.FromArgb(styleWrapper.Color.A,
                                                          styleWrapper.Color.R,
                                                          styleWrapper.Color.G,
                                                          styleWrapper.Color.B),
                };

                ManagerService.TemplateManager.SetTextStyle(_groupname, style);
                // After saving, the group normally counts as customized, so the button state is
                // read again from the manager.
                _update_clear_button();
            }
        }

        private EventHandler m_titleChanged;
        public event EventHandler TitleChanged
        {
            add
            {
                EventHandler initialHandler = this.m_titleChanged;
                EventHandler comparand;
                do
                {
                    comparand = initialHandler;
                    initialHandler = System.Threading.Interlocked.CompareExchange(ref this.m_titleChanged, (EventHandler)Delegate.Combine(comparand, value), comparand);
                }
                while (initialHandler != comparand);
            }
            remove
            {
                EventHandler initialHandler = this.m_titleChanged;
                EventHandler comparand;
                do
                {
                    comparand = initialHandler;
                    initialHandler = System.Threading.Interlocked.CompareExchange(ref this.m_titleChanged, (EventHandler)Delegate.Remove(comparand, value), comparand);
                }
                while (initialHandler != comparand);
            }
        }
        void IOptionPanel_Detail.CultureChanged()
        {
            EventHandler handler = this.m_titleChanged;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }

        #region 觸發清除時的變化
        /// <summary>
        /// The group name keys every style lookup, save and clear for this panel.
        /// </summary>
        private string _groupname = string.Empty;
        private void btnFontSizeIncrease_Click(object sender, RoutedEventArgs e)
        {
            WrapTextStyle styleWrapper = (WrapTextStyle)this.DataContext;
            if (styleWrapper != null)
            {
                // Each click changes the size by exactly 1.0, for example 12 to 13.
                styleWrapper.Fontsize += 1.0;
                _update_clear_button();
            }
        }
        private void btnFontSizeDecrease_Click(object sender, RoutedEventArgs e)
        {
            WrapTextStyle styleWrapper = (WrapTextStyle)this.DataContext;
            if (styleWrapper != null)
            {
                styleWrapper.Fontsize -= 1.0;
                _update_clear_button();
            }
        }
        private void btnClearSettings_Click(object sender, RoutedEventArgs e)
        {
            // After the customization is cleared, the wrapper is rebuilt so the controls show the
            // style the manager now returns, and the clear button is re-evaluated.
            ManagerService.TemplateManager.ClearCustomizeTextStyle(_groupname);
            _reset_data_context();
        }
        private void _update_clear_button()
        {
            if (ManagerService.TemplateManager.IsCustomizeTextStyleExist(_groupname) == true)
            {
                btnClearSettings.IsEnabled = true;
            }
            else
            {
                btnClearSettings.IsEnabled = false;
            }
        }
        #endregion 觸發清除時的變化
    }
}
