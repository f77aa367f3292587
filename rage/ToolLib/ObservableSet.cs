/*
 * Wraps an ISet chosen by a subclass as a bindable collection. Every Add, Remove or Clear that
 * changes the set raises CollectionChanged with Reset and PropertyChanged for Count. Reads and
 * enumeration go straight to the inner set. The hash and sorted subclasses differ only in which
 * set they supply, and notifications come only through these methods because the inner set is
 * private.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace rage.ToolLib
{
    /// <summary>
    /// A set that tells bound views when it changes (a Reset after each change, which every
    /// view accepts whatever order the set keeps).
    /// </summary>
    public abstract class ObservableSet<T> : ICollection<T>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        private readonly ISet<T> m_Items;

        protected ObservableSet(ISet<T> items)
        {
            m_Items = items;
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public int Count
        {
            get { return m_Items.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Returns false, and raises nothing, when the item is already there.
        /// </summary>
        public bool Add(T item)
        {
            return Changed(m_Items.Add(item));
        }

        /// <summary>
        /// ICollection&lt;T&gt;.Add returns void, so calls through the interface lose the bool that
        /// reports duplicates.
        /// </summary>
        void ICollection<T>.Add(T item)
        {
            Add(item);
        }

        public bool Remove(T item)
        {
            // Returns false and raises nothing when the item was not present.
            return Changed(m_Items.Remove(item));
        }

        public void Clear()
        {
            m_Items.Clear();
            // Always notifies, even when the set was already empty.
            Changed(true);
        }

        public bool Contains(T item)
        {
            return m_Items.Contains(item);
        }

        /// <summary>
        /// Copies in the inner set's enumeration order: unordered for the hash set, sorted for the
        /// sorted set.
        /// </summary>
        public void CopyTo(T[] array, int arrayIndex)
        {
            m_Items.CopyTo(array, arrayIndex);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return m_Items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Every mutation funnels through here. A false result raises no events and is passed back
        /// so that Add and Remove can return it.
        /// </summary>
        private bool Changed(bool changed)
        {
            if (changed)
            {
                if (CollectionChanged != null)
                {
                    CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                }
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Count"));
                }
            }
            return changed;
        }
    }

    public class ObservableHashSet<T> : ObservableSet<T>
    {
        public ObservableHashSet()
            : base(new HashSet<T>())
        {
        }
    }

    /// <summary>
    /// Enumerates in the comparer's order.
    /// </summary>
    public class ObservableSortedSet<T> : ObservableSet<T>
    {
        public ObservableSortedSet()
            : base(new SortedSet<T>())
        {
        }

        /// <summary>
        /// The comparer decides both order and equality, so two items it ranks as equal count as
        /// one.
        /// </summary>
        public ObservableSortedSet(IComparer<T> comparer)
            : base(new SortedSet<T>(comparer))
        {
        }
    }
}
