/*
 * Provides shared font families loaded from fonts embedded in the application's resources folder,
 * with the installed Segoe UI face named as fallback.
 */
using System;
using System.Windows.Media;

namespace LorvoTia.Core
{
    public class Fonts
    {
        public static readonly FontFamily Default = new FontFamily(new Uri("pack://application:,,,/"), "./resources/#segoeui, Segoe UI");
        public static readonly FontFamily Bold = new FontFamily(new Uri("pack://application:,,,/"), "./resources/#segoeuib, Segoe UI Bold");
        /// <summary>
        /// These are the same objects as Bold and Default, so no separate semibold, extra-bold,
        /// light or italic face is loaded.
        /// </summary>
        public static readonly FontFamily SemiBold = Bold;
        public static readonly FontFamily ExtraBold = Bold;
        public static readonly FontFamily Light = Default;
        public static readonly FontFamily Italic = Default;
    }
}
