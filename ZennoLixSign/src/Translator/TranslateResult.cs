/*
 * Holds what a playitem translator returns: a duration, a black-background flag and an ordered
 * list of media entries. Each entry pairs a SMIL media element with a source path and translated
 * name, which may be empty. Callers add entries only through the two AddMediaItem overloads, and
 * readers get them through MediaItems in the order they were added.
 */
using ZennoLix.Sign.Translator.Smil.Element.MediaElement;
using System.Collections.Generic;

namespace ZennoLix.Sign.Translator
{
    internal class PlayitemTranslateContent
    {
        internal string TranslateName { get; private set; }

        internal string SourcePath { get; private set; }

        internal Smil_Media_Base MediaSmil { get; private set; }

        /// <summary>
        /// Sets empty strings rather than null for the name and path; the other constructors chain
        /// here, so any field they don't set keeps these values.
        /// </summary>
        internal PlayitemTranslateContent()
        {
            TranslateName = string.Empty;
            SourcePath = string.Empty;
            MediaSmil = null;
        }

        internal PlayitemTranslateContent(string srcFilePath, string translateName, Smil_Media_Base mediaSmil)
            :this()
        {
            SourcePath = srcFilePath;
            TranslateName = translateName;
            MediaSmil = mediaSmil;
        }

        /// <summary>
        /// For media with no separate source file; SourcePath and TranslateName stay empty strings.
        /// </summary>
        internal PlayitemTranslateContent(Smil_Media_Base mediaSmil)
            : this()
        {
            MediaSmil = mediaSmil;
        }
    }

    internal class PlayitemTranslateResult
    {
        private List<PlayitemTranslateContent> _mediaItems;

        internal int Duration { get; set; }

        internal bool NeedBlackBg { get; set; }

        internal string TranslateName { get; private set; }

        /// <summary>
        /// Returns the backing list typed as IEnumerable, so readers see items in insertion order,
        /// including items added after they got the reference.
        /// </summary>
        internal IEnumerable<PlayitemTranslateContent> MediaItems { get { return _mediaItems; } }

        internal PlayitemTranslateResult()
        {
            Duration = 0;
            NeedBlackBg = false;

            _mediaItems = new List<PlayitemTranslateContent>();
        }

        /// <summary>
        /// Chains to the parameterless constructor so the media list exists before Duration and
        /// NeedBlackBg are set; for example, new PlayitemTranslateResult(10) gives a 10 duration,
        /// no black background and an empty list.
        /// </summary>
        internal PlayitemTranslateResult(int duration, bool needBlackBg = false)
            : this()
        {
            Duration = duration;
            NeedBlackBg = needBlackBg;
        }

        /// <summary>
        /// Wraps the element in an entry with an empty path and name and appends it; no member
        /// removes entries.
        /// </summary>
        internal void AddMediaItem(Smil_Media_Base mediaSmil)
        {
            PlayitemTranslateContent item = new PlayitemTranslateContent(mediaSmil);
            _mediaItems.Add(item);
        }

        internal void AddMediaItem(string mediaSrcPath, string mediaTranslateName, Smil_Media_Base mediaSmil)
        {
            PlayitemTranslateContent item = new PlayitemTranslateContent(mediaSrcPath, mediaTranslateName, mediaSmil);
            _mediaItems.Add(item);
        }
    }
}
