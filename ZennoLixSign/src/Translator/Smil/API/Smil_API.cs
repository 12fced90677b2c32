using System.Globalization;

using ZennoLix.Sign.Translator.Smil.Attribute;
using ZennoLix.Sign.Translator.Smil.Element;
using ZennoLix.Sign.Translator.Smil.Element.MediaElement;

namespace ZennoLix.Sign.Translator.Smil.API
{
    /// <summary>
    /// Player functions written as media objects the player runs: ref elements whose src is an
    /// "adapi:" call, with the arguments as params.
    /// </summary>
    internal static class Smil_API
    {
        internal static Smil_Media_Ref Call(string function, Smil_Attr_Duration duration, params string[] nameValues)
        {
            var media = new Smil_Media_Ref() { Source = "adapi:" + function, Duration = duration };
            for (int i = 0; i + 1 < nameValues.Length; i += 2)
                media.Add(new Smil_Parameter(nameValues[i], nameValues[i + 1]));
            return media;
        }
    }

    /// <summary>
    /// Touch-button LEDs and the light bar.
    /// </summary>
    public static class Smil_API_LightControl
    {
        /// <summary>Number of touch buttons that carry a light.</summary>
        private const int BUTTON_LIGHT_COUNT = 8;

        /// <summary>Button 1..8 on or off; null for a button without a light.</summary>
        public static Smil_Media_Base CreateTouchButtonControlByButton(int buttonIndex, bool on)
        {
            if (buttonIndex < 1 || buttonIndex > BUTTON_LIGHT_COUNT)
                return null;
            return Smil_API.Call("setButtonLight", 0.1, "button", buttonIndex.ToString(CultureInfo.InvariantCulture), "on", on ? "true" : "false");
        }

        public static Smil_Media_Base CreateAllTouchButtonOff()
        {
            return Smil_API.Call("setButtonLight", 0.1, "button", "all", "on", "false");
        }

        public static Smil_Media_Base CreateOffLightbar()
        {
            return Smil_API.Call("setLightbar", Smil_DurationType.Indefinite, "on", "false");
        }

        /// <summary>The light bar in one colour (#AARRGGBB), blinking with the interval in seconds.</summary>
        public static Smil_Media_Base CreateBlinkLightbar(string argb, double intervalSec)
        {
            return Smil_API.Call("setLightbar", Smil_DurationType.Indefinite, "color", argb, "on", "true",
                "blinkInterval", intervalSec.ToString(CultureInfo.InvariantCulture));
        }

        public static Smil_Media_Base CreateStaticLightbar(string argb, bool on = true)
        {
            return Smil_API.Call("setLightbar", Smil_DurationType.Indefinite, "color", argb, "on", on ? "true" : "false");
        }
    }

    /// <summary>
    /// Screen power: an RS232 control of the head's x-rs232 metadata, or the player's own screen off.
    /// </summary>
    public static class Smil_API_ScreenPowerControl
    {
        /// <summary>Sends the x-rs232 control with this id (e.g. "ScreenPower.Off").</summary>
        public static Smil_Media_Base CreateRS232ScreenCommand(string rs232ControlId)
        {
            return Smil_API.Call("rs232", 0.1, "control", rs232ControlId);
        }

        public static Smil_Media_Base CreateDefaultScreenOff()
        {
            return CreateDefaultScreenOff(Smil_DurationType.Indefinite);
        }

        public static Smil_Media_Base CreateDefaultScreenOff(Smil_Attr_Duration duration)
        {
            return Smil_API.Call("blankScreen", duration);
        }
    }

    /// <summary>
    /// The capture input (HDMI / AV in) shown in a region.
    /// </summary>
    public static class Smil_API_VideoIn
    {
        public static Smil_Media_Base CreateVideoIn(string regionId, int durationSec, Smil_FitType fit)
        {
            return new Smil_Media_Video()
            {
                Region = regionId,
                Source = "adapi:videoIn",
                Duration = durationSec,
                Fit = fit
            };
        }
    }
}
