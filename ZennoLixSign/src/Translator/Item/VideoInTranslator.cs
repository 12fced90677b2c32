/*
 * Turns a video-input item into one SMIL entry, built by Smil_API_VideoIn.CreateVideoIn for the
 * given region with the item's duration and its fill option mapped to a SMIL fit. No local file is
 * involved, so there is no existence check and the single-argument AddMediaItem overload is used.
 * Only a null item returns null.
 */
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Translator.Smil.API;
using ZennoLix.Sign.Translator.Smil.Element;
using ZennoLix.Sign.Translator.Smil.Element.MediaElement;
using System;
using System.Drawing;
using PlayItem = ZennoLix.Sign.Model.Playloops.Playitem;
using VideoinItem = ZennoLix.Sign.Model.Playloops.VideoinPlayitem;
using ZennoLix.Sign.Translator.Smil.Attribute;
using ZennoLix.Sign.Model;

namespace ZennoLix.Sign.Translator.Item
{
    class VideoInTranslator : IPlayitemTranslator
    {
        #region IPlayitemTranslator Members

        public new Type PlayItemType
        {
            get
            {
                return typeof(VideoinItem);
            }
        }

        public PlayitemTranslateResult Translate(PlayItem playitem, Rectangle elementPos, string region_playloop_id, GetWellNameCallback wellname, int playloopItemCount,
            TemplateSpecialType templateSpecialType = TemplateSpecialType.None)
        {
            if (playitem == null)
                return null;

            VideoinItem item = playitem as VideoinItem;

            PlayitemTranslateResult result = new PlayitemTranslateResult(item.Duration,true);

            result.AddMediaItem(Smil_API_VideoIn.CreateVideoIn(region_playloop_id, item.Duration, TranslateHelper.PlayitemFillToSmilFitType(item.FillOption)));

            return result;
        }

        #endregion
    }
}
