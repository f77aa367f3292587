using System;

namespace LORVIVIO.Editor
{
    /// <summary>
    /// The arguments of a value's change event.
    /// </summary>
    public class ValueChangedEventArgs<T> : EventArgs
    {
    }
}
