/*
 * Exposes a text style's font, size and color as WPF types for binding. Values are converted on
 * each read and write, and a change notification is raised only when a written value differs.
 * Getters fall back to an empty family, zero and black when no style was given, and setters write
 * straight into the wrapped style.
 */
namespace ZenreVik.UI.Utility.Adapter
{
    using System.Windows.Media;
    using ZennoLix.Sign.Model;

    internal class WrapTextStyle : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Held by reference from the caller, so setters change that same instance.
        /// </summary>
        private ZennoLix.Sign.Model.TextStyle _style = null;
        public WrapTextStyle(ZennoLix.Sign.Model.TextStyle style)
        {
            this._style = style;
        }

        #region WPF Properties
        public FontFamily Font
        {
            get
            {
                if (this._style != null)
                    return new FontFamily(this._style.Font);

                return new FontFamily(string.Empty);
            }

            set
            {
                // Stores the family's ToString text. The comparison ignores case, so a change of
                // letter case alone is neither written back nor notified.
                string fontName = value.ToString();
                if (string.Compare(_style.Font, fontName, true) == 0)
                    return;

                _style.Font = fontName;
                OnPropertyChanged("Font");
            }
        }

        public double Fontsize
        {
            get
            {
                if (this._style != null)
                    return _style.Fontsize;

                return 0;
            }

            set
            {
                // Uses exact double equality, so any difference, however small, is stored and
                // notified.
                if (this._style.Fontsize == value)
                    return;

                _style.Fontsize = value;
                OnPropertyChanged("Fontsize");
            }
        }

        public Color Color
        {
            get
            {
                if (this._style != null)
                {
                    var color = _style.Color;
                    // Copies all four channels, alpha included, from the System.Drawing color.
                    return Color.FromArgb(color.A, color.R, color.G, color.B);
                }

                return Colors.Black;
            }

            set 
            {
                // The incoming WPF color is turned into a System.Drawing color before comparing,
                // so both sides use System.Drawing equality.
                System.Drawing.Color new_color = System.Drawing.Color.FromArgb(value.A, value.R, value.G, value.B);
                if (_style.Color == new_color)
                    return;

                _style.Color = new_color;
                OnPropertyChanged("Color");
            }
        }
        #endregion

        #region Observer Pattern
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(name));
            }
        }
        #endregion
    }

}
