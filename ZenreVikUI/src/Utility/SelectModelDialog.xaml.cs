/*
 * A dialog that lists selectable player models through a SelectPlayerModelViewModel set as its
 * DataContext and reports the user's choice through DialogResult. The caller then reads
 * PlaylistFuncFilter, which depends on how many models the view model holds.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
// ----------------------------------------------------------------------------
namespace ZenreVik.UI.Utility
{
    public partial class SelectModelDialog : Window
    {
        SelectPlayerModelViewModel _viewModel = new SelectPlayerModelViewModel();
        public SelectModelDialog()
        {
            InitializeComponent();
            DataContext = _viewModel;
        }

        public ZennoLix.Sign.Model.PlaylistFuncFilter PlaylistFuncFilter
        {
            get
            {
                // A filter is built only when exactly one player model is listed. Zero or several
                // models give NoFuncFilter.
                if (_viewModel.SelectPlayerModels.Count() == 1)
                    return new ZennoLix.Sign.Model.PlaylistFuncFilter(_viewModel.SelectPlayerModels[0].FuncFilter);
                else
                    return ZennoLix.Sign.Model.PlaylistFuncFilter.NoFuncFilter;
            }
        }

        /// <summary>
        /// DragMove lets the user move the window by dragging this element. WPF requires the left
        /// mouse button to be down when DragMove is called, which this mouse-down handler provides.
        /// </summary>
        private void border_MouseMove_MouseLeftButtonDown(object sender, 
            System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// When the window was shown with ShowDialog, setting DialogResult closes it, and
        /// ShowDialog returns this value.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void btnContinue_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
