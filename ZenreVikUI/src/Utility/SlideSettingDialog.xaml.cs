/*
 * A dialog for changing a slide's duration. The constructor copies the wrapped slide's thumbnail
 * and duration into a SlideSettingDialogModel and uses that model as the DataContext, so the user
 * edits the model rather than the slide. Only the OK path writes the duration back to the
 * original; Cancel leaves the slide unchanged. The model raises PropertyChanged from each setter
 * and disposes its thumbnail image when the image is replaced or the model is finalized.
 */
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using ADAPTER = ZenreVik.UI.Utility.Adapter;
using ZennoLix.Sign.Model;
using drawing = System.Drawing;
// ---------------------------------------------------------------------------
namespace ZenreVik.UI.Utility
{
    /// <summary>
    /// Interaction logic for SlideSettingDialog.xaml
    /// </summary>
    public partial class SlideSettingDialog : Window
    {
        /// <summary>
        /// This is the slide that OK updates. The dialog never edits it directly.
        /// </summary>
        ADAPTER.WrapSlideInfo _originalSlideInfo;
        public SlideSettingDialog(ADAPTER.WrapSlideInfo info)
        {
            _originalSlideInfo = info;
            // The DataContext is set before InitializeComponent, so the bindings in the markup
            // find the model as soon as they are created.
            DataContext = new SlideSettingDialogModel()
            {
                Thumbnail = info.Thumbnail,
                Duration = info.Duration
            };
            InitializeComponent();
        }

        #region IOkCancelDialogBehavior

        private void OKCancel_OkClick(object sender, RoutedEventArgs e)
        {
            // DialogResult takes _updateInfo's return value, so OK ends with false if the
            // DataContext is no longer a SlideSettingDialogModel.
            this.DialogResult = this._updateInfo();
            this.Close();
        }

        private void OKCancel_CancelClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private bool _updateInfo()
        {
            SlideSettingDialogModel model = this.DataContext as SlideSettingDialogModel;
            if (model == null) return false;

            // Only Duration is written back. The thumbnail and Duration2 stay on the model.
            _originalSlideInfo.Duration = model.Duration;
            return true;
        }
        #endregion IOkCancelDialogBehavior
    }

    #region Model
    public class SlideSettingDialogModel : INotifyPropertyChanged
    {
        public SlideSettingDialogModel() { }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
        #endregion INotifyPropertyChanged Members

        /// <summary>
        /// The finalizer disposes the thumbnail that the model holds when it is collected.
        /// </summary>
        ~SlideSettingDialogModel()
        {
            if (_thumbnail != null)
            {
                _thumbnail.Dispose();
                _thumbnail = null;
            }
        }

        private drawing.Image _thumbnail;
        public drawing.Image Thumbnail
        {
            get { return _thumbnail; }
            set
            {
                // Assigning a new image disposes the previous one, so the model disposes every
                // image it stops holding.
                if (_thumbnail != null) _thumbnail.Dispose();
                _thumbnail = value;
                OnPropertyChanged("Thumbnail");
            }
        }

        private int _duration;
        public int Duration
        {
            get { return _duration; }
            set { _duration = value; OnPropertyChanged("Duration"); }
        }


        private int _duration2;
        public int Duration2
        {
            get { return _duration2; }
            set { _duration2 = value; OnPropertyChanged("Duration2"); }
        }
    }
    #endregion Model
}
