/*
 * Detail view for elements without specific options: the title comes from the language manager,
 * UpdateContent does nothing, and CultureChanged raises TitleChanged so the panel reads the
 * translated title again.
 */
using System;
using System.Windows.Controls;

namespace ZenreVik.UI.Utility.OptionPanel
{
	public partial class OptionPanel_Detail_None : UserControl, IOptionPanel_Detail
    {
		public OptionPanel_Detail_None()
		{
			this.InitializeComponent();
		}

        #region IOptionPanel_Detail Members
        string IOptionPanel_Detail.Title
        {
            get {
                return ManagerService.LangManager.Text("Header.OptionPanelNone.Title");
            }
        }

        void IOptionPanel_Detail.UpdateContent()
        {
        }

        public event EventHandler TitleChanged;

        public void CultureChanged()
        {
            if (TitleChanged != null)
            {
                TitleChanged(this, new EventArgs());
            }
        }

        #endregion
    }
}
