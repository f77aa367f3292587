/*
 * Formats ints with the invariant culture, independent of the machine's locale.
 */
using System.Globalization;

namespace LORVIVIO.Base.Extensions
{
    public static class NumberExtensions
    {
        public static string ToStringInvariant(this int value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
