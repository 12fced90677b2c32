/*
 * Wraps a SlideInfo for binding. It exposes the slide's thumbnail and duration, mirrors its
 * interactivity list as WrapInteractivityInfo wrappers, and tracks the selected wrapper by UUID.
 * The wrapper list is rebuilt whole whenever the slide's own interactivity collection changes, and
 * Dispose detaches that subscription.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Media.Imaging;

using ZennoLix.Sign.Manager.Utility;
using ZennoLix.Sign.Utility;
using ZennoLix.Sign.Utility.ValueConverter;

namespace ZenreVik.UI.Utility.Adapter
{
    public class WrapSlideInfo : INotifyPropertyChanged, IDisposable, IDynamicImage
    {
        #region Fields

        public SlideInfo Content
        {
            get { return _content; }
        }
        private SlideInfo _content;

        public System.Drawing.Image Thumbnail
        {
            get
            {
                if (Content == null)
                    return null;
                return Content.Thumbnail;
            }
        }


        /// <summary>
        /// Writes go straight into the wrapped SlideInfo, and a notification is raised only when
        /// the value actually changes.
        /// </summary>
        public int Duration
        {
            get { return _content.Duration; }
            set
            {
                if (_content.Duration != value)
                {
                    _content.Duration = value;
                    OnPropertyChanged("Duration");
                }
            }
        }

        public ObservableCollection<WrapInteractivityInfo> Interactivity
        {
            get { return _Interactivity; }
        }
        private ObservableCollection<WrapInteractivityInfo> _Interactivity =
            new ObservableCollection<WrapInteractivityInfo>();


        public WrapInteractivityInfo SelectedInteractivity
        {
            get
            {
                return Interactivity.FirstOrDefault(a => a.UUID == SelectedInteractivityID);
            }
            set
            {
                SelectedInteractivityID = (value != null) ? value.UUID : Guid.Empty;
            }
        }

        /// <summary>
        /// Accepts only an ID present in Interactivity; any other value, including one for a
        /// removed entry, becomes Guid.Empty. Because selection is stored as an ID,
        /// SelectedInteractivity is resolved on each read and finds a matching wrapper after a
        /// rebuild.
        /// </summary>
        public Guid SelectedInteractivityID
        {
            private get { return _selectedid; }
            set
            {
                _selectedid = (Interactivity.FirstOrDefault(a => a.UUID == value) != null) ?
                                value : Guid.Empty;
                OnPropertyChanged("SelectedInteractivity");
            }
        }
        private Guid _selectedid = Guid.Empty;

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                _isExpanded = value;
                OnPropertyChanged("IsExpanded");
            }
        }
        private bool _isExpanded;

        #endregion
        #region Public APIs

        /// <summary>
        /// info must be non-null. The subscription is made before the first build so later changes
        /// are mirrored.
        /// </summary>
        public WrapSlideInfo(SlideInfo info)
        {
            _content = info;
            _content.Interactivity.CollectionChanged += Interactivity_CollectionChanged;
            _clear_interactivity();
            _init_interactivity();
        }

        public void Dispose()
        {
            _content.Interactivity.CollectionChanged -= Interactivity_CollectionChanged;
            _clear_interactivity();
        }

        /// <summary>
        /// Converts the thumbnail to a BitmapSource at the given width; a thumbnail that is not a
        /// Bitmap is passed on as null.
        /// </summary>
        public BitmapSource CreateImage(int width)
        {
            using (Bitmap img = Thumbnail as Bitmap)
            {
                return CommonAPIs.BitmapToBitmapSource(img, width);
            }
        }

        #endregion

        #region Interfaces

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Any change, whatever its kind, clears and rebuilds every wrapper rather than applying
        /// the change item by item.
        /// </summary>
        void Interactivity_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            _clear_interactivity();
            _init_interactivity();
        }

        void _init_interactivity()
        {
            foreach (var interactivity in _content.Interactivity)
            {
                _Interactivity.Add(new WrapInteractivityInfo(Content, interactivity));
            }
        }

        void _clear_interactivity()
        {
            _Interactivity.Clear();
        }
        #endregion

        /// <summary>
        /// Forwards a culture change to each interactivity wrapper.
        /// </summary>
        public virtual void CultureChange()
        {
            foreach (var item in Interactivity)
            {
                item.CultureChange();
            }
        }
    }

}
