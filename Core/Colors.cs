/*
 * Defines the application palette as WPF Color values, each parsed from a hex string once when the
 * type is initialized; Brushs wraps most of them in brushes. Several entries are aliases that copy
 * another field, so several names share one value.
 */
using System.Windows.Media;

namespace LorvoTia.Core
{
    public class Colors
    {
        /// <summary>
        /// A six-digit string is read as #RRGGBB with full opacity. An eight-digit string is
        /// #AARRGGBB, where the first pair is alpha.
        /// </summary>
        public static readonly Color BlueLight = (Color)ColorConverter.ConvertFromString("#3a73b3");
        public static readonly Color BlueDark = (Color)ColorConverter.ConvertFromString("#133e72");
        public static readonly Color Green = (Color)ColorConverter.ConvertFromString("#00a243");
        public static readonly Color Yellow = (Color)ColorConverter.ConvertFromString("#ffd500");
        public static readonly Color YellowHover = (Color)ColorConverter.ConvertFromString("#ffb400");
        public static readonly Color GreyLight = (Color)ColorConverter.ConvertFromString("#f5f5f5");
        public static readonly Color GreyMedium = (Color)ColorConverter.ConvertFromString("#e8e8e8");
        public static readonly Color GreyDark = (Color)ColorConverter.ConvertFromString("#333333");
        public static readonly Color Black = (Color)ColorConverter.ConvertFromString("#000000");
        /// <summary>
        /// Static fields initialize in textual order, so an alias like this must stay below the
        /// field it copies. If it were placed above, it would copy the still-default Color, which
        /// is transparent black with every channel 0.
        /// </summary>
        public static readonly Color Dark = GreyDark;
        public static readonly Color Bright = (Color)ColorConverter.ConvertFromString("#ffffff");

        /// <summary>
        /// Alpha 0x7d is 125 of 255, about 49% opacity. The red channel is full and green and blue
        /// are zero.
        /// </summary>
        public static readonly Color RedAlpha05 = (Color)ColorConverter.ConvertFromString("#7dff0000");

        public static readonly Color RedHover = (Color)ColorConverter.ConvertFromString("#ffe42612");
        public static readonly Color Red = (Color)ColorConverter.ConvertFromString("#ffe68300");
        public static readonly Color GreenAlpha05 = (Color)ColorConverter.ConvertFromString("#7d00a243");
        /// <summary>
        /// Alpha 0x33 is 51 of 255, exactly 20% opacity. GreenAlpha00 below has alpha 0, so it is
        /// fully transparent but keeps the green channels; interpolating toward it therefore fades
        /// opacity without passing through black.
        /// </summary>
        public static readonly Color GreenAlpha02 = (Color)ColorConverter.ConvertFromString("#3300a243");
        public static readonly Color GreenAlpha00 = (Color)ColorConverter.ConvertFromString("#0000a243");

        // UI-Komponenten
        public static readonly Color SwitchTrack = (Color)ColorConverter.ConvertFromString("#e6e6e6");
        public static readonly Color SwitchBorder = (Color)ColorConverter.ConvertFromString("#d2d2d2");

        public static readonly Color SwitchKnobShade = (Color)ColorConverter.ConvertFromString("#e8e8e8");

        public static readonly Color SearchBorder = (Color)ColorConverter.ConvertFromString("#c8c8c8");

        public static readonly Color TextPlaceholder = (Color)ColorConverter.ConvertFromString("#999999");

        /// <summary>
        /// These background roles reuse palette entries, so changing GreyLight, BlueLight or
        /// GreyDark above changes them too. BackgroundBright is parsed on its own and does not
        /// follow Bright.
        /// </summary>
        public static readonly Color Background = GreyLight;
        public static readonly Color BackgroundMedium = BlueLight;
        public static readonly Color BackgroundDark = GreyDark;
        /// <summary>
        /// Same RGB as GreyDark, with alpha 0x7d, about 49% opacity.
        /// </summary>
        public static readonly Color BackgroundDark05 = (Color)ColorConverter.ConvertFromString("#7d333333");
        public static readonly Color BackgroundBright = (Color)ColorConverter.ConvertFromString("#ffffff");

        public static readonly Color Foreground = Yellow;

        /// <summary>
        /// The category colors have no matching field in Brushs, so callers that need a brush must
        /// create one from these values.
        /// </summary>
        public static readonly Color CategoryPhotos = (Color)ColorConverter.ConvertFromString("#4CAF50");
        public static readonly Color CategoryVideos = (Color)ColorConverter.ConvertFromString("#9575CD");
        public static readonly Color CategoryDocuments = (Color)ColorConverter.ConvertFromString("#2196F3");
        public static readonly Color CategoryMusic = (Color)ColorConverter.ConvertFromString("#8D6E63");
        public static readonly Color CategoryOther = (Color)ColorConverter.ConvertFromString("#9E9E9E");

        public static readonly Color CategorySystem = (Color)ColorConverter.ConvertFromString("#8B0000");
        
    }
}
