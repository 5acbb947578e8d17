/*
 * Wraps colors from Colors in SolidColorBrush instances so WPF code can assign them directly to
 * Background, Foreground and other Brush properties. Each field is created once, when the class is
 * first used, and every element that references it shares that same instance.
 */
using System.Windows.Media;

namespace LorvoTia.Core
{
    /// <summary>
    /// Not every color has a brush. The GreenAlpha, SwitchKnobShade and Category colors exist only
    /// as Color values, so a new brush needs its own field here.
    /// </summary>
    public class Brushs
    {
        /// <summary>
        /// Reading Colors here runs that class's static initialization first, so the colors are set
        /// before these brushes are built. Background is an alias of GreyLight, so this brush
        /// paints the same color as GreyLight but is a separate object.
        /// </summary>
        public static readonly Brush Background = new SolidColorBrush(Colors.Background);
        public static readonly Brush BackgroundMedium = new SolidColorBrush(Colors.BackgroundMedium);
        public static readonly Brush BackgroundDark = new SolidColorBrush(Colors.BackgroundDark);
        public static readonly Brush BackgroundDark05 = new SolidColorBrush(Colors.BackgroundDark05);
        public static readonly Brush BackgroundBright = new SolidColorBrush(Colors.BackgroundBright);

        public static readonly Brush Foreground = new SolidColorBrush(Colors.Foreground);


        /// <summary>
        /// Color is a struct, so each brush copies the value when it is constructed, and a later
        /// change in Colors would not reach it.
        /// </summary>
        public static readonly Brush Black = new SolidColorBrush(Colors.Black);
        public static readonly Brush BlueLight = new SolidColorBrush(Colors.BlueLight);
        public static readonly Brush BlueDark = new SolidColorBrush(Colors.BlueDark);
        public static readonly Brush Green = new SolidColorBrush(Colors.Green);
        public static readonly Brush Yellow = new SolidColorBrush(Colors.Yellow);
        public static readonly Brush Red = new SolidColorBrush(Colors.Red);
        public static readonly Brush RedHover = new SolidColorBrush(Colors.RedHover);
        public static readonly Brush YellowHover = new SolidColorBrush(Colors.YellowHover);
        public static readonly Brush GreyLight = new SolidColorBrush(Colors.GreyLight);
        public static readonly Brush GreyMedium = new SolidColorBrush(Colors.GreyMedium);
        public static readonly Brush GreyDark = new SolidColorBrush(Colors.GreyDark);
        public static readonly Brush Dark = new SolidColorBrush(Colors.Dark);
        public static readonly Brush Bright = new SolidColorBrush(Colors.Bright);
        public static readonly Brush RedAlpha05 = new SolidColorBrush(Colors.RedAlpha05);

        public static readonly Brush SwitchTrack = new SolidColorBrush(Colors.SwitchTrack);

        public static readonly Brush SwitchBorder = new SolidColorBrush(Colors.SwitchBorder);

        public static readonly Brush SearchBorder = new SolidColorBrush(Colors.SearchBorder);

        public static readonly Brush TextPlaceholder = new SolidColorBrush(Colors.TextPlaceholder);
    }
}
