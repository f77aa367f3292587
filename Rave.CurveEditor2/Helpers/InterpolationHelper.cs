using rage.ToolLib.Extensions;

namespace Rave.CurveEditor2.Helpers
{
    public static class InterpolationHelper
    {
        /// <summary>
        /// Maps a 0 to 1 ratio into min..max without clamping, e.g. 0.25 over 10..20 gives 12.5.
        /// </summary>
        public static float Lerp(this float val, float min, float max)
        {
            return val * (max - min) + min;
        }

        // Finds input value between 0 and 1 given linear input max and min
        public static float GetLinearRatio(this float val, float min, float max)
        {
            // Equal min and max divide by zero here.
            var ratio = (val - min) / (max - min);

            return ratio.Clamp(0, 1);
        }

        public static double Lerp(this double val, double min, double max)
        {
            return val * (max - min) + min;
        }

        // Finds input value relative to linear input max and min
        public static double GetLinearRatio(this double convertedValue, double min, double max)
        {
            // Unlike the float overload this is not clamped, so values outside min..max give
            // ratios below 0 or above 1.
            var ratio = (convertedValue - min) / (max - min);

            return ratio;
        }
    }
}
