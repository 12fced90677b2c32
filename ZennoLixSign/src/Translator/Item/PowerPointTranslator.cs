/*
 * Turns a presentation item into a series of SMIL image entries, one per visible slide. The slides
 * are exported through PowerPointTranslateHelper into a folder of their own under the temp path.
 * Each slide image is named through wellname, uses the item's fill option and plays for its own
 * duration, and the result's duration is the sum of these. Null input, a missing file or no
 * PowerPoint install return null, and export errors from the helper are not caught here.
 */
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Translator.Smil.Element.MediaElement;
using System;

using PlayItem = ZennoLix.Sign.Model.Playloops.Playitem;
using PPPlayItem = ZennoLix.Sign.Model.Playloops.PowerPointPlayitem;
using System.Drawing;
using System.IO;
using ZennoLix.Sign.Model;

namespace ZennoLix.Sign.Translator.Item
{
    class PowerPointTranslator : IPlayitemTranslator
    {
        #region IPlayitemTranslator Members

        private static readonly string DIR_PPT = "ppt";

        public new Type PlayItemType
        {
            get
            {
                return typeof(PPPlayItem);
            }
        }

        public PlayitemTranslateResult Translate(PlayItem playitem, Rectangle elementPos, string region_playloop_id, GetWellNameCallback wellname, int playloopItemCount,
            TemplateSpecialType templateSpecialType = TemplateSpecialType.None)
        {
            if (playitem == null)
                return null;

            PPPlayItem pptItem = playitem as PPPlayItem;

            Uri originalUri = new Uri(pptItem.FilePath);

            if (!File.Exists(originalUri.LocalPath) || !PowerPointTranslateHelper.IsPowerpointInstalled)
                return null;

            string processDir = _get_ppt_trans_path(originalUri.LocalPath);

            //Translate PowerPoint to Image(s)
            PowerPointTranslateHelper.DefaultSlideDuration = pptItem.Duration;

            var dicts = PowerPointTranslateHelper.Translate(originalUri.LocalPath, processDir, PowerPointTranslateHelper.TranslateType.Images);
            PlayitemTranslateResult result = new PlayitemTranslateResult(0, true);
            string wfile;
            foreach (var dict in dicts)
            {
                wfile = wellname(dict.FilePath.LocalPath);

                result.AddMediaItem(dict.FilePath.LocalPath, wfile, new Smil_Media_Image()
                {
                    Region = region_playloop_id,
                    Fit = TranslateHelper.PlayitemFillToSmilFitType(pptItem.FillOption),
                    Duration = dict.duration,
                });
                // The result starts at 0, so slides of 5 and 7 seconds give a total of 12.
                result.Duration += dict.duration;
            }
            return result;
        }

        #endregion

        #region Private Function
        
        private string _get_ppt_trans_path(string filepath)
        {
            // The folder is TmpPath, then ppt, then the unique name without its extension. It is
            // created here, so the helper never treats it as new and relies on its image and
            // timestamp checks to decide whether to export.
            string processDir = Path.Combine(Settings.GetInstance().TmpPath, DIR_PPT, Path.GetFileNameWithoutExtension(Recent.GetInstance().GetUniqueName(filepath)));
            if (!Directory.Exists(processDir))
                Directory.CreateDirectory(processDir);

            return processDir;
        }
        #endregion
    }
}
