using System;

namespace rage.ToolLib
{
    /// <summary>
    /// Typed wrappers over System.Enum parsing.
    /// </summary>
    public static class Enum<T> where T : struct
    {
        /// <summary>
        /// Parses a member name ignoring case (settings and file tokens are written in any case);
        /// throws ArgumentException when no member matches.
        /// </summary>
        public static T Parse(string value)
        {
            return Parse(value, true);
        }

        public static T Parse(string value, bool ignoreCase)
        {
            return (T)Enum.Parse(typeof(T), value, ignoreCase);
        }

        /// <summary>
        /// Returns the parsed member, or defaultValue when the text names no member.
        /// </summary>
        public static T TryParse(string value, bool ignoreCase, T defaultValue)
        {
            T result;
            return Enum.TryParse(value, ignoreCase, out result) && Enum.IsDefined(typeof(T), result) ? result : defaultValue;
        }

        /// <summary>
        /// Returns the parsed member, or null when the text names no member.
        /// </summary>
        public static T? TryParse(string value, bool ignoreCase)
        {
            T result;
            if (Enum.TryParse(value, ignoreCase, out result) && Enum.IsDefined(typeof(T), result))
            {
                return result;
            }
            return null;
        }
    }
}
