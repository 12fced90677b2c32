using System.Collections.Generic;
using System.Linq;

namespace ZennoLix.Sign.Translator
{
    /// <summary>
    /// Names and ids shared by the playlist translators and the screens that set up triggers.
    /// </summary>
    public static class PlaylistTranslatorConstant
    {
        /// <summary>Folder under the temp path that holds the translated playlists.</summary>
        public const string EXPORT_ROOT_DIR_NAME = "export";
        /// <summary>Folder of the SMIL script in an exported playlist.</summary>
        public const string EXPORT_PLAYLIST_ROOT_DIR_NAME = "SMIL";
        /// <summary>Folder of the media next to the script.</summary>
        public const string MEDIA_DIR_NAME = "media";
        public const string SCRIPT_FILENAME = "index.smil";
        /// <summary>How often the player checks the script for changes, in seconds.</summary>
        public const int TIME_REFRESH_SEC = 60;

        // Same ids as the transitions of Smil_Transition written in every header.
        public const string TransitionId_FadeIn = "fadein_transition";
        public const string TransitionId_BarWipeLR = "barwipe_left_to_right_transition";
        public const string TransitionId_BarWipeTB = "barwipe_top_to_bottom_transition";

        /// <summary>Id prefix of the GPIO pulse seqs; trigger number n (1-based) is GPIO_ID_HEAD + (n-1).</summary>
        public const string GPIO_ID_HEAD = "gpio";
        public const int GPIO_MAX_COUNT = 8;

        /// <summary>GPIO pulse seq id → the player access keys that start it (input n sends key "n").</summary>
        public static readonly Dictionary<string, List<string>> s_dicGPIOtoAccessKey =
            Enumerable.Range(0, GPIO_MAX_COUNT).ToDictionary(
                i => GPIO_ID_HEAD + i,
                i => new List<string>() { (i + 1).ToString() });

        /// <summary>Id of the audience (motion sensor) pulse seq.</summary>
        public const string ID_AUDIENCE = "audience";
        public static readonly Dictionary<string, string> s_dicAudiencetoAccessKey = new Dictionary<string, string>()
        {
            { ID_AUDIENCE, "a" }
        };
    }
}
