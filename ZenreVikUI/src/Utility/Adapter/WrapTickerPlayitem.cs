/*
 * Adapts a TickerPlayitem model, whose source is a file chosen by path, for the editing UI. Font
 * size, effect and crawl direction are exposed as localized strings and converted back in their
 * setters. Colors are converted between System.Drawing and WPF types, with the background's alpha
 * exposed separately as a 0–100 opacity. Each setter writes the model only on a real change and
 * reports it with OnItemDataChanged. It then raises PropertyChanged for its property and any
 * property derived from it; all setters but Duration do this even when nothing changed.
 * UpdateSetting copies all eight settable properties from another ticker wrapper.
 */
using ZennoLix.Sign.Model.Playloops;
using ZennoLix.Sign.Utility;
using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace ZenreVik.UI.Utility.Adapter
{
    internal class WrapTickerPlayitem : WrapPlayitem
    {
        internal WrapTickerPlayitem(TickerPlayitem item, string zoneID)
            : base(item, zoneID)
        {
        }

        #region internal properties

        private TickerPlayitem TickerItem
        {
            get { return Item as TickerPlayitem; }
        }

        #endregion

        public override bool IsSettingValid
        {
            get
            {
                // A ticker counts as valid only once a file path is set; an empty path makes the
                // setting invalid.
                return !string.IsNullOrEmpty(FilePath);
            }
        }



        public string Name
        {
            get
            {
                // Path.GetFileName of an empty FilePath returns an empty string, so a ticker with
                // no file shows no name.
                return Path.GetFileName(FilePath);
            }
        }
        public string FilePath
        {
            get
            {
                if (TickerItem != null && !string.IsNullOrEmpty(TickerItem.FilePath))
                {
                    Uri uri = new Uri(TickerItem.FilePath);
                    return uri.LocalPath;
                }

                return string.Empty;
            }
            set
            {
                // The value is stored as given and compared with the stored string, not with the
                // local form the getter returns. So a stored file URI and the same file as a local
                // path count as different and cause a write.
                if (TickerItem != null && TickerItem.FilePath != value)
                {
                    TickerItem.FilePath = value;
                    OnItemDataChanged("FilePath", true);
                }

                // Name, FilePath and Thumbnail all derive from the path, so all three are raised
                // even when nothing changed.
                OnPropertyChanged("Name");
                OnPropertyChanged("FilePath"); // preview
                OnPropertyChanged("Thumbnail");
            }
        }

        public override BitmapImage Thumbnail
        {
            get
            {
                // With no file, a null URI is passed to GetTextThumbnail as is.
                Uri txtFileUri = string.IsNullOrEmpty(FilePath) ? null : new Uri(FilePath);
                Uri thumbnailUri = ManagerService.ResourcePool.GetTextThumbnail(txtFileUri);
                return CommonAPIs.GetBitmapImage(thumbnailUri, 0);
            }
        }
        public int Duration
        {
            get
            {
                return TickerItem.Duration;
            }
            set
            {
                if (TickerItem.Duration != value)
                {
                    TickerItem.Duration = value;
                    OnItemDataChanged("Duration", false);
                    //notify other UI object if such data changed.
                    OnPropertyChanged("Duration");
                }
            }
        }

        public string FontSize
        {
            get
            {
                // Font sizes outside Small, Normal and Large show as an empty string.
                switch (TickerItem.FontSize)
                {
                    case TextFontSize.Small:
                        return ManagerService.LangManager.Text("Header.Ticker.FontSize.Small");

                    case TextFontSize.Normal:
                        return ManagerService.LangManager.Text("Header.Ticker.FontSize.Normal");

                    case TextFontSize.Large:
                        return ManagerService.LangManager.Text("Header.Ticker.FontSize.Large");

                    default:
                        return string.Empty;
                }
            }
            set
            {
                bool update = false;
                TextFontSize fontSize = TextFontSize.Normal;

                // An unmatched label leaves update false. The model is untouched, but FontSize is
                // still raised so the control shows the current label again.
                if (value == ManagerService.LangManager.Text("Header.Ticker.FontSize.Small"))
                {
                    fontSize = TextFontSize.Small;
                    update = true;
                }
                else if (value == ManagerService.LangManager.Text("Header.Ticker.FontSize.Normal"))
                {
                    fontSize = TextFontSize.Normal;
                    update = true;
                }
                else if (value == ManagerService.LangManager.Text("Header.Ticker.FontSize.Large"))
                {
                    fontSize = TextFontSize.Large;
                    update = true;
                }

                if (update && TickerItem.FontSize != fontSize)
                {
                    TickerItem.FontSize = fontSize;
                    OnItemDataChanged("FontSize", true);
                }

                // notify those on binding "FontSize"
                OnPropertyChanged("FontSize");
            }
        }

        public string Effect
        {
            get
            {
                switch (TickerItem.Effect)
                {
                    case SignTextEffect.Crawl:
                        return ManagerService.LangManager.Text("Header.Ticker.Effect.Crawl");

                    case SignTextEffect.Scroll:
                        return ManagerService.LangManager.Text("Header.Ticker.Effect.Scroll");

                    case SignTextEffect.None:
                        return ManagerService.LangManager.Text("Header.Ticker.Effect.Static");

                    default:
                        return string.Empty;
                }
            }
            set
            {
                bool update = false;
                SignTextEffect effect = SignTextEffect.None;
                // Each effect implies a scroll direction: Crawl uses Up, Scroll uses Down and
                // Static (SignTextEffect.None) uses Left.
                ScrollDirection direction = ScrollDirection.Left;

                if (value == ManagerService.LangManager.Text("Header.Ticker.Effect.Crawl"))
                {
                    effect = SignTextEffect.Crawl;
                    direction = ScrollDirection.Up;
                    update = true;
                }
                else if (value == ManagerService.LangManager.Text("Header.Ticker.Effect.Scroll"))
                {
                    effect = SignTextEffect.Scroll;
                    direction = ScrollDirection.Down;
                    update = true;
                }
                else if (value == ManagerService.LangManager.Text("Header.Ticker.Effect.Static"))
                {
                    effect = SignTextEffect.None;
                    direction = ScrollDirection.Left;
                    update = true;
                }

                // Direction is written together with the effect and only when the effect changes,
                // so picking the current effect again leaves whatever direction the model already
                // holds.
                if (update && TickerItem.Effect != effect)
                {
                    TickerItem.Effect = effect;
                    TickerItem.Direction = direction;
                    OnItemDataChanged("Effect", true);
                }

                // notify those on binding "Effect"
                OnPropertyChanged("Effect");
                // ShowCrawlOption is computed from the effect, so it is raised with Effect for
                // bindings to re-read.
                OnPropertyChanged("ShowCrawlOption");
            }
        }
        public bool ShowCrawlOption
        {
            get
            {
                // Reads Item directly so that a missing or non-ticker item gives false instead of
                // an exception; only the Crawl effect returns true.
                TickerPlayitem ticker = Item as TickerPlayitem;
                if (ticker == null)
                {
                    return false;
                }

                if (ticker.Effect != SignTextEffect.Crawl)
                {
                    return false;
                }

                return true;
            }
        }
        public string CrawlDirection
        {
            get
            {
                switch (TickerItem.WritingDirection)
                {
                    case TextWritingDirection.LeftToRight:
                        return ManagerService.LangManager.Text("Header.Ticker.WritingDirection.Ltr");

                    case TextWritingDirection.RightToLeft:
                        return ManagerService.LangManager.Text("Header.Ticker.WritingDirection.Rtl");

                    default:
                        return string.Empty;
                }
            }
            set
            {
                bool update = false;
                // The initial RightToLeft is never written unless one of the labels matches, which
                // also sets update.
                TextWritingDirection direction = TextWritingDirection.RightToLeft;

                if (value == ManagerService.LangManager.Text("Header.Ticker.WritingDirection.Ltr"))
                {
                    direction = TextWritingDirection.LeftToRight;
                    update = true;
                }
                else if (value == ManagerService.LangManager.Text("Header.Ticker.WritingDirection.Rtl"))
                {
                    direction = TextWritingDirection.RightToLeft;
                    update = true;
                }

                if (update && TickerItem.WritingDirection != direction)
                {
                    TickerItem.WritingDirection = direction;
                    OnItemDataChanged("WritingDirection", true);
                }

                // notify those on binding "CrawlDirection"
                OnPropertyChanged("CrawlDirection");
            }
        }

        public long BackgroundOpacity
        {
            get
            {
                // Scales alpha 0–255 to a rounded percentage: A = 128 gives 128 * 100 / 255 =
                // 50.2, shown as 50.
                return (long)System.Math.Round((TickerItem.Background.A * 100) / (double)255);
            }
            set
            {
                // Reverse scaling: 50 gives 127.5, which Math.Round's default to-even rounding
                // makes 128, so 50 round-trips to A = 128. The value is expected in 0–100, and
                // nothing clamps it before the byte cast.
                byte alpha = (byte)System.Math.Round((value * 255) / (double)100);
                if (alpha != TickerItem.Background.A)
                {
                    // Only alpha changes; red, green and blue are kept from the current
                    // background.
                    TickerItem.Background = System.Drawing.Color.FromArgb(alpha, TickerItem.Background.R, TickerItem.Background.G, TickerItem.Background.B);
                    OnItemDataChanged("BackgroundOpacity", true);
                }

                OnPropertyChanged("BackgroundOpacity");
            }
        }

        public System.Windows.Media.Color BackgroundColor
        {
            get
            {

                System.Drawing.Color color = TickerItem.Background;
                // Returns an opaque color built from red, green and blue only; the background's
                // alpha is reached through BackgroundOpacity instead.
                return System.Windows.Media.Color.FromRgb(color.R, TickerItem.Background.G, TickerItem.Background.B);

            }
            set
            {
                // Keeps the current alpha, so changing the color never alters the opacity, just as
                // the opacity setter never alters the color.
                System.Drawing.Color color = System.Drawing.Color.FromArgb(TickerItem.Background.A, value.R, value.G, value.B);
                if (color != TickerItem.Background)
                {
                    TickerItem.Background = color;
                    OnItemDataChanged("BackgroundColor", true);
                }

                OnPropertyChanged("BackgroundColor");
            }
        }

        public System.Windows.Media.Color ForegroundColor
        {
            get
            {
                System.Drawing.Color color = TickerItem.Foreground;
                // Unlike the background, the foreground carries its alpha in both directions.
                return System.Windows.Media.Color.FromArgb(color.A, TickerItem.Foreground.R, TickerItem.Foreground.G, TickerItem.Foreground.B);
            }
            set
            {
                System.Drawing.Color color = System.Drawing.Color.FromArgb(value.A, value.R, value.G, value.B);
                if (color != TickerItem.Foreground)
                {
                    TickerItem.Foreground = color;
                    OnItemDataChanged("ForegroundColor", true);
                }

                OnPropertyChanged("ForegroundColor");
            }
        }

        public override bool CanOpenedByWindowsProgram
        {
            get
            {
                return true;
            }
        }

        public override void OpenByWindowsProgram()
        {
            CommonAPIs.OpenByWindowsProgram(new Uri(FilePath));
        }

        public override void CultureChange()
        {
            // These three labels come from LangManager and must be re-read after a language
            // change.
            OnPropertyChanged("FontSize");
            OnPropertyChanged("Effect");
            OnPropertyChanged("CrawlDirection");
            base.CultureChange();
        }

        public override System.Windows.Media.Color PreviewBackgroundColor
        {
            get
            {
                System.Drawing.Color color = TickerItem.Background;
                // The preview uses the full background color including alpha, unlike
                // BackgroundColor.
                return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
            }
        }

        public override WrapPlayitem Clone()
        {
            return new WrapTickerPlayitem(TickerItem.Clone() as TickerPlayitem, _zoneID);
        }

        public override void UpdateSetting(WrapPlayitem itemNewSetting)
        {
            WrapTickerPlayitem newSetting = itemNewSetting as WrapTickerPlayitem;
            if (newSetting == null)
            {
                return;
            }

            // Opacity and color write separate channels of the same background, so either order
            // keeps both values. Each label-based setter here matches because both wrappers read
            // their labels from the same LangManager.
            this.BackgroundOpacity = newSetting.BackgroundOpacity;
            this.BackgroundColor = newSetting.BackgroundColor;
            this.ForegroundColor = newSetting.ForegroundColor;
            this.Effect = newSetting.Effect;
            this.FilePath = newSetting.FilePath;
            this.FontSize = newSetting.FontSize;
            this.Duration = newSetting.Duration;
            this.CrawlDirection = newSetting.CrawlDirection;
        }
    }
}
