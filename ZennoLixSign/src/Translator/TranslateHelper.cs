/*
 * Turns playlist inputs into values the SMIL translator uses. It reads a text file into lines, and
 * maps play item transition and fill options to SMIL transition IDs and fit types.
 */
using System.Collections.Generic;
using System.IO;

using ZennoLix.Utility;
using ZennoLix.Sign.Translator.Smil.Attribute;
using ZennoLix.Sign.Model.Playloops;

namespace ZennoLix.Sign.Translator
{
    public static class TranslateHelper
    {
        /// <summary>
        /// Reads the file with encoding detection and trims trailing whitespace from each line.
        /// With single_line, all lines are joined into one entry, each followed by a space: lines
        /// "a" and "b" give ["a b "]. Otherwise each line is its own entry. An empty file gives an
        /// empty array in both modes.
        /// </summary>
        public static string[] TextPreProcess(string path, bool single_line)
        {
            List<string> result = new List<string>();

            FileInfo file = new FileInfo(path);
            using (FileStream fs = file.OpenRead())
            {
                using (var sr = TextFile.StreamReaderWithEncodingDetection(fs))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        line = line.TrimEnd();
                        if (single_line)
                        {
                            if (result.Count > 0) result[result.Count - 1] += line + " ";
                            else result.Add(line + " ");
                        }
                        else
                        {
                            result.Add(line);
                        }
                    }
                }
            }

            return result.ToArray();
        }

        public static string PlayitemTransitionToTransitionID(TransitionType transitionType)
        {
            switch(transitionType)
            {
                case TransitionType.None:
                    // An empty string means no transition ID applies.
                    return string.Empty;
                case TransitionType.FadeIn:
                    return PlaylistTranslatorConstant.TransitionId_FadeIn;
                case TransitionType.BarWipeLeftToRight:
                    return PlaylistTranslatorConstant.TransitionId_BarWipeLR;
                case TransitionType.BarWipeTopToButtom:
                    return PlaylistTranslatorConstant.TransitionId_BarWipeTB;
            }

            // Any value not listed above also gives no transition ID.
            return string.Empty;
        }

        public static Smil_FitType PlayitemFillToSmilFitType(FillOption filloption)
        {
            switch(filloption)
            {
                case FillOption.Fit:
                    return Smil_FitType.Meet;
                case FillOption.Strech:
                    return Smil_FitType.Fill;
            }

            // Any other option falls back to Meet, the same result as Fit.
            return Smil_FitType.Meet;
        }
    }
}
