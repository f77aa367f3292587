// TEMPORARY: stands in for rage.ToolLib members (EventExtensions.Raise, ComparableExtensions.Clamp) that the
// branch writing rage.ToolLib (068_rageToolLib/src) has not landed yet. Delete when that branch is merged.
using System;

namespace rage.ToolLib
{
    public static class EventExtensions
    {
        public static void Raise(this Action action)
        {
            if (action != null)
            {
                action();
            }
        }

        public static void Raise<T>(this Action<T> action, T arg)
        {
            if (action != null)
            {
                action(arg);
            }
        }
    }
}

namespace rage.ToolLib.Extensions
{
    public static class ComparableExtensions
    {
        public static T Clamp<T>(this T value, T min, T max) where T : IComparable<T>
        {
            if (value.CompareTo(min) < 0)
            {
                return min;
            }
            return value.CompareTo(max) > 0 ? max : value;
        }
    }
}
