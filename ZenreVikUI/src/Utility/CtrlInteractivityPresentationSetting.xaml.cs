/*
 * A user control that loads its markup and adds a bindable ShowTypeImage flag, which reads true
 * unless it is set otherwise. It also declares a change-notification event for plain properties.
 */
namespace ZenreVik.UI.Utility
{
    using System.Windows;
    using System.Windows.Controls;


    /// <summary>
    /// CtrlInteractivityPresentationSetting.xaml 的互動邏輯
    /// </summary>
    public partial class CtrlInteractivityPresentationSetting : UserControl
    {
        public CtrlInteractivityPresentationSetting()
        {
            InitializeComponent();
        }

        public bool ShowTypeImage
        {
            get { return (bool)GetValue(ShowTypeImageProperty); }
            set { SetValue(ShowTypeImageProperty, value); }
        }
        /// <summary>
        /// Registered with a default of true, so reading ShowTypeImage gives true until a setter,
        /// style or binding changes it.
        /// </summary>
        public static readonly DependencyProperty ShowTypeImageProperty =
            DependencyProperty.Register("ShowTypeImage", typeof(bool), typeof(CtrlInteractivityPresentationSetting), new PropertyMetadata(true));


        #region OberservableObject
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The handler is copied to a local before the null check, so an unsubscribe in between
        /// cannot leave it null.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }
        #endregion
    }
}
