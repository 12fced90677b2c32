/*
 * Provides the system toolbar, exposing only the shared SetConfig command through ConfigCommand.
 * It sets no DataContext of its own, Information holds a value without change notification, and
 * culture changes need no work here.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZennoLix.Sign.Manager;
using ZennoLix.Weblib;

namespace ZenreVik.UI.Toolbar
{
    /// <summary>
    /// Toolbar_System.xaml 的互動邏輯
    /// </summary>
    public partial class Toolbar_System : System.Windows.Controls.UserControl, IToolbar 
    {
        public Toolbar_System()
        {
            InitializeComponent();
        }
        #region IToolbar 成員

        void IToolbar.CultureChanged()
        {
        }

        public string Information
        {
            get;
            set;
        }
        #endregion

        public ICommand ConfigCommand
        {
            get
            {
                return Commands.SetConfig;
            }
        }
    }
}
