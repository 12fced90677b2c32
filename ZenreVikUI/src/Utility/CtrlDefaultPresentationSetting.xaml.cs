/*
 * A user control whose layout comes entirely from its markup; the code only loads it.
 */
namespace ZenreVik.UI.Utility
{
    using System.Windows.Controls;

    /// <summary>
    /// CtrlDefaultPresentationSetting.xaml 的互動邏輯
    /// </summary>
    public partial class CtrlDefaultPresentationSetting : UserControl
    {
        public CtrlDefaultPresentationSetting()
        {
            InitializeComponent();
        }
    }
}
