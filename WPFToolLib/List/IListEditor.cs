using System.Collections.Generic;

namespace WPFToolLib.List
{
    /// <summary>
    /// A list shown for editing: entries are added to it and read back from Items.
    /// </summary>
    public interface IListEditor<T>
    {
        IEnumerable<T> Items { get; }

        void Add(T item);
    }
}
