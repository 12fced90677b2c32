/*
 * Turns a video item into one SMIL video entry for the region, with its fill option mapped to a
 * SMIL fit. It first checks that the local file exists and names it through wellname. Null input
 * or a missing file returns null, and the result's duration is taken from the item.
 */
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Translator.Smil.Attribute;
using ZennoLix.Sign.Translator.Smil.Element.MediaElement;
using ZennoLix.Utility;
using System;
using System.Drawing;
using System.IO;
using PlayItem = ZennoLix.Sign.Model.Playloops.Playitem;
using VideoItem = ZennoLix.Sign.Model.Playloops.VideoPlayitem;
using ZennoLix.Sign.Model;

namespace ZennoLix.Sign.Translator.Item
{
    class VideoTranslator : IPlayitemTranslator
    {
        #region IPlayitemTranslator Members

        public new Type PlayItemType
        {
            get
            {
                return typeof(VideoItem);
            }
        }

        public PlayitemTranslateResult Translate(PlayItem playitem, Rectangle elementPos, string region_playloop_id, GetWellNameCallback wellname, int playloopItemCount,
            TemplateSpecialType templateSpecialType = TemplateSpecialType.None)
        {
            if (playitem == null)
                return null;

            VideoItem item = playitem as VideoItem;

            Uri fileUri = new Uri(item.FilePath);

            if (!File.Exists(fileUri.LocalPath))
                return null;

            string wfile = wellname(fileUri.LocalPath);

            PlayitemTranslateResult result = new PlayitemTranslateResult(item.Duration,true);

            Smil_Media_Base sub_nets = new Smil_Media_Video()
            {
                Region = region_playloop_id,
                Fit = TranslateHelper.PlayitemFillToSmilFitType(item.FillOption),
            };
            // Only for templates without a special type does the element get a media-based
            // duration, which ties its length to the clip itself, and a fresh event ID from
            // SmilEventId.New. For special templates both are left unset.
            if (templateSpecialType == TemplateSpecialType.None)
            {
                sub_nets.Duration = Smil_DurationType.Media;
                sub_nets.ID = SmilEventId.New().ToString();
            }

            result.AddMediaItem(fileUri.LocalPath, wfile, sub_nets);

            return result;
        }

        #endregion
    }
}
