/*
 * Turns a text file into a ticker by pairing a shared widget file from the internal content folder
 * with SMIL parameters that carry the text and its styling. The file's lines are preprocessed,
 * joined and sent inline as the lines parameter. As a result, the published media item is the
 * widget, named through wellname, rather than the text file. The item's effect, scroll direction,
 * font size and writing direction are each mapped to widget parameter strings. Null input or a
 * missing text file returns null.
 */
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Translator.Smil.Attribute;
using ZennoLix.Sign.Translator.Smil.Element;
using ZennoLix.Sign.Translator.Smil.Element.MediaElement;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;

using PlayItem = ZennoLix.Sign.Model.Playloops.Playitem;
using TickerItem = ZennoLix.Sign.Model.Playloops.TickerPlayitem;
using SignTextEffect = ZennoLix.Sign.Model.Playloops.SignTextEffect;
using ScrollDirection = ZennoLix.Sign.Model.Playloops.ScrollDirection;
using TextFontSize = ZennoLix.Sign.Model.Playloops.TextFontSize;
using TextWritingDirection = ZennoLix.Sign.Model.Playloops.TextWritingDirection;
using ZennoLix.Sign.Model;

namespace ZennoLix.Sign.Translator.Item
{
    class TickerTranslator : IPlayitemTranslator
    {
        /// <summary>
        /// Flip interval sent as the interval parameter for the None and Scroll effects.
        /// </summary>
        private const int TICKER_FLIP_INTERVAL = 7;

        /// <summary>
        /// Font size values passed to the widget as strings for Small, Normal and Large.
        /// </summary>
        private const string TICKER_FONT_SIZE_SMALL = "0.5";
        private const string TICKER_FONT_SIZE_NORMAL = "0.63";
        private const string TICKER_FONT_SIZE_LARGE = "0.75";

        #region IPlayitemTranslator Members

        public new Type PlayItemType
        {
            get
            {
                return typeof(TickerItem);
            }
        }

        public PlayitemTranslateResult Translate(PlayItem playitem, Rectangle elementPos, string region_playloop_id, GetWellNameCallback wellname, int playloopItemCount,
            TemplateSpecialType templateSpecialType = TemplateSpecialType.None)
        {
            if (playitem == null)
                return null;

            TickerItem item = playitem as TickerItem;
            Uri fileUri = new Uri(item.FilePath);

            if (!File.Exists(fileUri.LocalPath))
                return null;

            // Every ticker uses this same widget file; only the parameters differ from item to
            // item.
            string wgt_file = Path.Combine(Settings.GetInstance().InternalContentDir, "textTicker.wgt");
            string wgt__file_remote_path = wellname(wgt_file);

            // Tells the preprocessing whether the effect is Crawl, so crawling text can be
            // prepared differently.
            string[] lines = TranslateHelper.TextPreProcess(fileUri.LocalPath, SignTextEffect.Crawl == item.Effect);
            StringBuilder contents = new StringBuilder();
            // A newline goes only between lines, so lines a, b and c become a, newline, b,
            // newline, c with no trailing newline; no lines give an empty string.
            foreach (string line in lines)
            {
                if (contents.Length > 0)
                    contents.Append("\n");
                contents.Append(line);
            }

            // Declared as an application/widget reference lasting the item's duration; the widget
            // reads the parameters added below.
            Smil_Media_Base media = new Smil_Media_Ref()
            {
                Region = region_playloop_id,
                SystemComponent = "http://www.w3.org/1999/xhtml",
                Duration = item.Duration,
                MediaType = "application/widget",
            };

            media.Add(new Smil_Parameter("lines", contents.ToString()));
            // Background becomes color and foreground becomes foreColor, each converted by an
            // explicit cast to Smil_Attr_Color and then its string form.
            media.Add(new Smil_Parameter("color", ((Smil_Attr_Color)item.Background).ToString()));
            media.Add(new Smil_Parameter("foreColor", ((Smil_Attr_Color)item.Foreground).ToString()));

            media.Add(new Smil_Parameter("margin", 0.ToString()));

            // None and Scroll both get the flip interval, Crawl gets setCrawlDuration false
            // instead, and any other effect adds no effect parameter.
            switch (item.Effect)
            {
                case SignTextEffect.None:
                    media.Add(new Smil_Parameter("interval", TICKER_FLIP_INTERVAL.ToString()));
                    break;
                case SignTextEffect.Crawl:
                    media.Add(new Smil_Parameter("setCrawlDuration", "false"));
                    break;
                case SignTextEffect.Scroll:
                    media.Add(new Smil_Parameter("interval", TICKER_FLIP_INTERVAL.ToString()));
                    break;
            }
            switch (item.Direction)
            {
                // None maps to caption and the other handled directions to their own keywords; a
                // value not listed adds no direction parameter.
                case ScrollDirection.None:
                    media.Add(new Smil_Parameter("direction", "caption"));
                    break;
                case ScrollDirection.Left:
                    media.Add(new Smil_Parameter("direction", "scrollleft"));
                    break;
                case ScrollDirection.Up:
                    media.Add(new Smil_Parameter("direction", "up"));
                    break;
                case ScrollDirection.Down:
                    media.Add(new Smil_Parameter("direction", "down"));
                    break;
                case ScrollDirection.Right:
                    throw new NotImplementedException();
            }
            switch (item.FontSize)
            {
                case TextFontSize.Large:
                    media.Add(new Smil_Parameter("fontSize", TICKER_FONT_SIZE_LARGE));
                    break;
                case TextFontSize.Small:
                    media.Add(new Smil_Parameter("fontSize", TICKER_FONT_SIZE_SMALL));
                    break;
                case TextFontSize.Normal:
                // Normal and any size not listed fall back to the normal font size.
                default:
                    media.Add(new Smil_Parameter("fontSize", TICKER_FONT_SIZE_NORMAL));
                    break;
            }
            // Only left-to-right and right-to-left add a WritingDirection parameter; any other
            // value leaves it out.
            switch (item.WritingDirection)
            {
                case TextWritingDirection.LeftToRight:
                    media.Add(new Smil_Parameter("WritingDirection", "ltr"));
                    break;
                case TextWritingDirection.RightToLeft:
                    media.Add(new Smil_Parameter("WritingDirection", "rtl"));
                    break;
            };

            PlayitemTranslateResult result = new PlayitemTranslateResult(item.Duration,false);

            // The widget's local path and its remote name are registered here, not the text
            // file's.
            result.AddMediaItem(wgt_file, wgt__file_remote_path, media);

            return result;
        }

        #endregion
    }
}
