namespace ZenreVik.UI.Utility.ItemEditor
{
  using System.Windows;
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for NoContentEditor.xaml
  /// </summary>
  public partial class NoContentEditor : UserControl
  {
    /// <summary>
    /// Empty placeholder editor; its XAML holds only an empty Grid.
    /// </summary>
    public NoContentEditor()
    {
      this.InitializeComponent();
    }

  }
}
