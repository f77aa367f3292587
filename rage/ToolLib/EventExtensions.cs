/*
 * Extension methods that invoke an Action of zero, one or two arguments only when it is non-null.
 */
using System;

namespace rage.ToolLib
{
    /// <summary>
    /// Raises a delegate only when something is subscribed to it.
    /// </summary>
    public static class EventExtensions
    {
        public static void Raise(this Action action)
        {
            // The delegate arrives as a parameter copy, so the null check and the call always use
            // the same instance even if the source is reassigned.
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

        public static void Raise<T1, T2>(this Action<T1, T2> action, T1 arg1, T2 arg2)
        {
            if (action != null)
            {
                action(arg1, arg2);
            }
        }
    }
}
