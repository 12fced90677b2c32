/*
 * Turns an image playlist item into a SMIL image entry. The source file is first sent through the
 * shared ResourcePool, which crops, fits or stretches it against the element's size. The processed
 * copy, not the original, is named through wellname and added to the result. The SMIL fit is fixed
 * to Fill because the pool has already shaped the picture for elementPos. Null input, a missing
 * file, an unmatched fill option or a pool call that returns null each give null.
 */
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Translator.Smil.Attribute;
using ZennoLix.Sign.Translator.Smil.Element.MediaElement;
using System;
using System.Drawing;
using System.IO;
using System.Windows.Threading;

using PlayItem = ZennoLix.Sign.Model.Playloops.Playitem;
using ImageItem = ZennoLix.Sign.Model.Playloops.ImagePlayitem;
using FillOption = ZennoLix.Sign.Model.Playloops.FillOption;
using ZennoLix.Sign.Model;

namespace ZennoLix.Sign.Translator.Item
{
    class ImageTranslator : IPlayitemTranslator
    {
        #region IPlayitemTranslator Members

        public new Type PlayItemType
        {
            get
            {
                return typeof(ImageItem);
            }
        }

        public PlayitemTranslateResult Translate(PlayItem playitem, Rectangle elementPos, string region_playloop_id, GetWellNameCallback wellname, int playloopItemCount,
            TemplateSpecialType templateSpecialType = TemplateSpecialType.None)
        {
            if (playitem == null)
                return null;

            ImageItem item = playitem as ImageItem;

            // A default image is used only when it is the loop's sole item; with two or more items
            // it is dropped and null is returned.
            if (playloopItemCount > 1 && item.IsDefault)
                return null;

            Uri originalUri = new Uri(item.FilePath);

            if (!File.Exists(originalUri.LocalPath))
                return null;

            Uri processedUri = null;

            // Every branch passes elementPos.Size and templateSpecialType to the pool, and Crop
            // also passes the item's Width and LeftTop. Any fill option not listed here leaves
            // processedUri null.
            switch (item.FillOption)
            {
                case FillOption.Crop:
                    processedUri = ResourcePool.GetInstance().GetCroppedImage(originalUri, elementPos.Size, item.Width, item.LeftTop, templateSpecialType);
                    break;
                case FillOption.Fit:
                    processedUri = ResourcePool.GetInstance().GetFitImage(originalUri, elementPos.Size, templateSpecialType);
                    break;
                case FillOption.Strech:
                    processedUri = ResourcePool.GetInstance().GetStrechImage(originalUri, elementPos.Size, templateSpecialType);
                    break;
            }

            if (processedUri == null)
                return null;

            string wfile = wellname(processedUri.LocalPath);

            PlayitemTranslateResult result = new PlayitemTranslateResult(item.Duration,false);

            // Duration is set both on the result and on the SMIL element, and the item's
            // transition type is mapped to a transition ID for the element.
            result.AddMediaItem(processedUri.LocalPath, wfile, new Smil_Media_Image()
            {
                Region = region_playloop_id,
                Fit = Smil_FitType.Fill,
                Duration = item.Duration,
                TransitionInId = TranslateHelper.PlayitemTransitionToTransitionID(item.TransitionType),
            });

            return result;
        }


        #endregion
    }
}
