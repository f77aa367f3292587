/*
 * Converts curve output values between editor display units and serialized values, according to
 * the destination. The two methods undo each other per destination, apart from clamps, and
 * unlisted destinations pass through unchanged.
 */
using rage.ToolLib.Extensions;

using System;

namespace Rave.CurveEditor2
{
    #region Enums
    public enum ParameterDestinations
    {
        Volume,
        Pitch,
        Pan,
        StartOffset,
        PreDelay,
        Lpf,
        Hpf,
        Variable
    }
    #endregion

    public class ParameterDestinationHelper
    {
        //Input is displayed value, output is SERIALIZED value
        //Input is UI value, output is serialized
        public static float SerializeOutputRangeValue(float val, ParameterDestinations destination)
        {
            switch (destination)
            {
                case ParameterDestinations.Volume:
                    // Converts decibels to linear gain: 0 gives 1 and -20 gives 0.1.
                    return (float)(Math.Pow(10.0d, (val / 20f)));
                case ParameterDestinations.Pitch:

                    // Converts semitones to a stored value: 0 gives 0.5, +24 gives 1 and -24 gives
                    // 0.25.
                    return (float)(Math.Pow(Math.Pow(2.0d, (val / 12.0f)) / 4, 0.5));
                case ParameterDestinations.Pan:
                    return val / 360f;
                case ParameterDestinations.Lpf:
                case ParameterDestinations.Hpf:
                    // The clamp keeps the logarithm defined, and 23900 maps to about 1.
                    return (float) (0.125306*Math.Log((val).Clamp(8.17580000f, 23900f))-0.26329);
                default:
                    return val;
            }
        }

        //Input is SERIALIZED value, output is UI
        // Input is SERIALIZED value, output is DISPLAY
        public static float DeserializeOutputRangeValue(float val, ParameterDestinations destination)
        {
            switch (destination)
            {
                case ParameterDestinations.Volume:
                    // Gains above 1 come back as 0 dB because of the clamp.
                    return ((float)(Math.Log10(val) * 20.0)).Clamp(-100f, 0);

                case ParameterDestinations.Pitch:
                    return ((float)(Math.Log(Math.Pow(val, 2) * 4, 2) * 12)).Clamp(-24f, 24f);

                case ParameterDestinations.Pan:
                    return val * 360;

                case ParameterDestinations.Lpf:
                case ParameterDestinations.Hpf:
                    // Inverse ratio operations
                    var f = (1f - val) * -11.513367474f;

                    // A stored 1 gives 23900, and lower values shrink it exponentially.
                    return (float)(Math.Pow(2, f)*23900.0);

                default:
                    return val;
            }
        }
    }
}
