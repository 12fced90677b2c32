/*
 * Ticker item editor that forwards its button clicks and double-clicks to listeners as EditorEvent
 * notifications, and shows a text thumbnail preview. Setting ThumbnailFilePath stores the path and
 * raises PreviewImage, so binding re-reads that getter, which loads the thumbnail through the
 * resource pool.
 */
namespace ZenreVik.UI.Utility.ItemEditor
{
  using System;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;
  using System.Windows.Media;
  using System.ComponentModel;
  using ZennoLix.Sign.Utility;

  /// <summary>
  /// Interaction logic for TickerEditor.xaml
  /// </summary>
  public partial class TickerEditor : UserControl, INotifyPropertyChanged, IItemEditor
  {
    #region Property Changed
    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(string name) {
      if (this.PropertyChanged != null) {
        this.PropertyChanged(this, new PropertyChangedEventArgs(name));
      }
    }
    #endregion

    #region Editor Event
    public event EventHandler<ItemEditorEventArgs> EditorEvent;
    /// <summary>
    /// Wraps the event type in ItemEditorEventArgs and does nothing when no handler is attached.
    /// </summary>
    private void _send_event(ItemEditorEvent etype)
    {
      if (this.EditorEvent != null) {
        this.EditorEvent(this, new ItemEditorEventArgs() { EventType = etype });
      }
    }
    #endregion

    #region Private Members
    private Uri _filepath = null;

    #endregion

    #region Constructor

    public TickerEditor()
    {
      this.InitializeComponent();
    }
    #endregion

    #region Public Properties

    /// <summary>
    /// Built anew on every read, so nothing is cached between reads.
    /// </summary>
    public System.Windows.Media.ImageSource PreviewImage
    {
      get
      {
        return CommonAPIs.GetBitmapImage(ManagerService.ResourcePool.GetTextThumbnail(_filepath), 0);
      }
    }
    /// <summary>
    /// Write-only; the stored path is read back only through PreviewImage.
    /// </summary>
    public Uri ThumbnailFilePath
    {
      set
      {
        _filepath = value;
        this.OnPropertyChanged("PreviewImage");
      }
    }
    #endregion

    #region Event Handlers

    private void btnSelectFile_Click(object sender, RoutedEventArgs e)
    {
      this._send_event(ItemEditorEvent.SelectFile);
    }

    private void btnSelectWidget_Click(object sender, RoutedEventArgs e)
    {
      this._send_event(ItemEditorEvent.SelectWidget);
    }

    private void This_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      this._send_event(ItemEditorEvent.DoubleClick);
    }

    private void This_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // Marking the press handled keeps later handlers on its route, such as parent elements, from
      // reacting to it.
      e.Handled = true;
    }

    #endregion
  }
}
