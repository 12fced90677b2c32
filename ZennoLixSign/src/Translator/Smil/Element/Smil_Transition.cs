/*
 * Describes a SMIL transition: id, duration, type, subtype, direction and fade color, with
 * duration and color turned into attribute strings by wrapper properties. Static factories build
 * common presets with fixed ids; only CreateCustomTransition takes the id from the caller. The
 * right-to-left and bottom-to-top wipes reuse the left-to-right and top-to-bottom subtypes with
 * Reverse direction, which runs the same wipe backwards.
 */
using System.Xml.Serialization;

using ZennoLix.Sign.Translator.Smil.Attribute;
using System.Drawing;
using System.Xml.Schema;
using System.Xml;

namespace ZennoLix.Sign.Translator.Smil.Element
{
    public class Smil_Transition
    {
        /// <summary>
        /// Written through DurationText rather than directly.
        /// </summary>
        [XmlIgnore]
        public Smil_Attr_Duration Duration { get; set; }
        [XmlAttribute("xml:id")]
        public string Id { get; set; }
        [XmlAttribute("dur")]
        public string DurationText
        {
            get { return Duration.ToString(); }
            // Reading XML passes the attribute text through the explicit string conversion, so
            // this direction depends on that conversion accepting the value.
            set { Duration = (Smil_Attr_Duration)value; }
        }
        [XmlAttribute("type")]
        public Smil_TransitionType Type { get; set; }
        [XmlAttribute("subtype")]
        public Smil_TransitionSubType SubType { get; set; }
        [XmlAttribute("direction")]
        public Smil_TransitionDirection Direction { get; set; }
        /// <summary>
        /// Held as a Color and written through FadeColorText.
        /// </summary>
        [XmlIgnore]
        public Color FadeColor { get; set; }
        [XmlAttribute("fadeColor")]
        public string FadeColorText
        {
            // ColorTranslator.ToHtml writes named colors by name, e.g. Color.Black as "Black", and
            // other colors as #RRGGBB with alpha dropped; FromHtml reads both forms back.
            get { return System.Drawing.ColorTranslator.ToHtml(FadeColor); }
            set { FadeColor = System.Drawing.ColorTranslator.FromHtml(value); }
        }

        /// <summary>
        /// Copies each argument as given; because the caller picks the id, ids can be kept distinct
        /// when several transitions share one head.
        /// </summary>
        public static Smil_Transition CreateCustomTransition(string transID, Smil_Attr_Duration transDuration, Smil_TransitionType transMainType, Smil_TransitionSubType transSubType, Smil_TransitionDirection transDirection ,Color transColor)
        {
            return new Smil_Transition()
            {
                Id = transID,
                Duration = transDuration,
                Type = transMainType,
                SubType = transSubType,
                Direction = transDirection,
                FadeColor = transColor
            };
        }

        /// <summary>
        /// Fade with the crossfade subtype and a caller-given color; its id "fadein_transition" is
        /// the same one CreateFadeFromBlackColorTransition uses.
        /// </summary>
        public static Smil_Transition CreateFadeCrossTransition(Smil_Attr_Duration transDuration, Color transColor)
        {
            return new Smil_Transition()
                    {
                        Id = "fadein_transition",
                        Duration = transDuration,
                        Type = Smil_TransitionType.Fade,
                        SubType = Smil_TransitionSubType.Crossfade,
                        Direction = Smil_TransitionDirection.Forward,
                        FadeColor = transColor
                    };
        }

        /// <summary>
        /// Same settings as CreateFadeCrossTransition with Color.Black fixed as the fade color,
        /// written as fadeColor="Black".
        /// </summary>
        public static Smil_Transition CreateFadeFromBlackColorTransition(Smil_Attr_Duration transDuration)
        {
            return new Smil_Transition()
            {
                Id = "fadein_transition",
                Duration = transDuration,
                Type = Smil_TransitionType.Fade,
                SubType = Smil_TransitionSubType.Crossfade,
                Direction = Smil_TransitionDirection.Forward,
                FadeColor = Color.Black
            };
        }

        /// <summary>
        /// Bar wipe with LeftToRight subtype and Forward direction; the color is carried in
        /// fadeColor.
        /// </summary>
        public static Smil_Transition CreateBarwipeLRTransition(Smil_Attr_Duration transDuration, Color transColor)
        {
            return new Smil_Transition()
                    {
                        Id = "barwipe_left_to_right_transition",
                        Duration = transDuration,
                        Type = Smil_TransitionType.BarWipe,
                        SubType = Smil_TransitionSubType.LeftToRight,
                        Direction = Smil_TransitionDirection.Forward,
                        FadeColor = transColor
                    };
        }

        /// <summary>
        /// Keeps the LeftToRight subtype and sets Reverse, so the wipe runs from right to left.
        /// </summary>
        public static Smil_Transition CreateBarwipeRLTransition(Smil_Attr_Duration transDuration, Color transColor)
        {
            return new Smil_Transition()
                    {
                        Id = "barwipe_right_to_left_transition",
                        Duration = transDuration,
                        Type = Smil_TransitionType.BarWipe,
                        SubType = Smil_TransitionSubType.LeftToRight,
                        Direction = Smil_TransitionDirection.Reverse,
                        FadeColor = transColor
                    };
        }

        /// <summary>
        /// Bar wipe with TopToBottom subtype and Forward direction.
        /// </summary>
        public static Smil_Transition CreateBarwipeTBTransition(Smil_Attr_Duration transDuration, Color transColor)
        {
            return new Smil_Transition()
                    {
                        Id = "barwipe_top_to_bottom_transition",
                        Duration = transDuration,
                        Type = Smil_TransitionType.BarWipe,
                        SubType = Smil_TransitionSubType.TopToBottom,
                        Direction = Smil_TransitionDirection.Forward,
                        FadeColor = transColor
                    };
        }

        /// <summary>
        /// Keeps the TopToBottom subtype and sets Reverse, so the wipe runs from bottom to top.
        /// </summary>
        public static Smil_Transition CreateBarwipeBTTransition(Smil_Attr_Duration transDuration, Color transColor)
        {
            return new Smil_Transition()
                    {
                        Id = "barwipe_bottom_to_top_transition",
                        Duration = transDuration,
                        Type = Smil_TransitionType.BarWipe,
                        SubType = Smil_TransitionSubType.TopToBottom,
                        Direction = Smil_TransitionDirection.Reverse,
                        FadeColor = transColor
                    };
        }
    }
}
