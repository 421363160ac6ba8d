/*
 * Holds the shared color palette as read-only static fields, so every control that uses it draws
 * from the same values.
 */
using System.Drawing;

namespace MCall.UI
{
    /// <summary>
    /// Die Farben von M-Call an einer Stelle.
    /// </summary>
    public static class AppTheme
    {
        /// <summary>
        /// ModernButton uses TextDark for labels on fills brighter than 0.6 and TextGray for labels
        /// on disabled buttons.
        /// </summary>
        public static readonly Color TextDark = Color.FromArgb(33, 33, 33);
        public static readonly Color TextGray = Color.FromArgb(117, 117, 117);
        public static readonly Color BackgroundWhite = Color.White;
        public static readonly Color BackgroundVeryLightBlue = Color.FromArgb(227, 242, 253);
        public static readonly Color ButtonPrimary = Color.FromArgb(33, 150, 243);
        public static readonly Color PrimaryBlueDark = Color.FromArgb(13, 71, 161);
        public static readonly Color WarningOrange = Color.FromArgb(230, 126, 34);
        public static readonly Color ErrorRed = Color.FromArgb(211, 47, 47);
        public static readonly Color ButtonSuccess = Color.FromArgb(67, 160, 71);
        /// <summary>
        /// The light gray that ModernButton falls back to for any kind other than Haupt, Erfolg or
        /// Gefahr.
        /// </summary>
        public static readonly Color ButtonSecondary = Color.FromArgb(224, 224, 224);
    }
}
