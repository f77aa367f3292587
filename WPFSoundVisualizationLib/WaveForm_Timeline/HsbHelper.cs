using System;
using System.Windows.Media;

namespace WPFSoundVisualizationLib.WaveForm_Timeline
{
    /// <summary>
    /// Colours for levels in decibels, picked on the hue circle of the HSB model.
    /// </summary>
    public static class HsbHelper
    {
        /// <summary>
        /// The colour of a level: minDb (or lower) is blue, 0 dB (or higher) red, the hues of the levels
        /// between run from blue through green and yellow to red, at full saturation and brightness.
        /// </summary>
        public static Color GetColorFromDb(float db, float minDb)
        {
            var ratio = Math.Max(0f, Math.Min(1f, (db - minDb) / -minDb));
            return FromHsb(240f * (1f - ratio), 1f, 1f);
        }

        /// <summary>
        /// RGB colour of hue (degrees), saturation and brightness (0 to 1).
        /// </summary>
        private static Color FromHsb(float hue, float saturation, float brightness)
        {
            var chroma = brightness * saturation;
            var sector = hue / 60f;
            var x = chroma * (1 - Math.Abs(sector % 2 - 1));
            float r = 0, g = 0, b = 0;
            switch ((int)sector % 6)
            {
                case 0: r = chroma; g = x; break;
                case 1: r = x; g = chroma; break;
                case 2: g = chroma; b = x; break;
                case 3: g = x; b = chroma; break;
                case 4: r = x; b = chroma; break;
                default: r = chroma; b = x; break;
            }

            var m = brightness - chroma;
            return Color.FromRgb((byte)Math.Round((r + m) * 255), (byte)Math.Round((g + m) * 255), (byte)Math.Round((b + m) * 255));
        }
    }
}
