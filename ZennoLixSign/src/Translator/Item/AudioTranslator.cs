/*
 * Turns an audio playlist item into a one-entry translation result. It checks that the item's
 * local file exists, asks the wellname callback for the file's name, and pairs that name with a
 * SMIL audio element placed in the given region. A null item or a missing file yields null, and
 * the result's duration comes straight from the item.
 */
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Translator.Smil.Element.MediaElement;
using System;

using PlayItem = ZennoLix.Sign.Model.Playloops.Playitem;
using AudioItem = ZennoLix.Sign.Model.Playloops.AudioPlayitem;
using System.IO;
using System.Drawing;
using ZennoLix.Sign.Model;

namespace ZennoLix.Sign.Translator.Item
{
    class AudioTranslator : IPlayitemTranslator
    {
        #region IPlayitemTranslator Members

        public Type PlayItemType
        {
            get
            {
                return typeof(AudioItem);
            }
        }

        public PlayitemTranslateResult Translate(PlayItem playitem, 
            Rectangle elementPos, string region_playloop_id, GetWellNameCallback wellname, int playloopItemCount,
            TemplateSpecialType templateSpecialType = TemplateSpecialType.None)
        {
            if (playitem == null)
                return null;

            AudioItem item = playitem as AudioItem;

            // new Uri needs an absolute path or URI, and LocalPath turns either form into a plain
            // file path for the check below.
            Uri fileUri = new Uri(item.FilePath);

            if (!File.Exists(fileUri.LocalPath))
                return null;

            string wfile = wellname(fileUri.LocalPath);

            PlayitemTranslateResult result = new PlayitemTranslateResult(item.Duration,false);

            result.AddMediaItem(fileUri.LocalPath, wfile, new Smil_Media_Audio()
            {
                Region = region_playloop_id,
            });

            return result;
        }

        #endregion
    }
}
