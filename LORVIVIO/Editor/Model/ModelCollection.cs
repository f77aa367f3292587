/*
 * Makes an ObservableCollection record undo: once a provider with an engine is set, each add or
 * remove pushes its inverse onto that engine. Only the first new or old item of an event is
 * recorded, and other actions such as replace, move or reset record nothing.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace LORVIVIO.Editor.Model
{
    /// <summary>
    /// A collection of models whose adds and removes are recorded for undo once a provider is
    /// set.
    /// </summary>
    public class ModelCollection<T> : ObservableCollection<T>
    {
        private IUndoEngineProvider m_Provider;

        public void SetUndoEngineProvider(IUndoEngineProvider provider)
        {
            m_Provider = provider;
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);
            UndoEngine engine = m_Provider == null ? null : m_Provider.UndoEngine;
            if (engine == null)
            {
                return;
            }
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                var item = (T)e.NewItems[0];
                engine.Record(() => Remove(item));
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                var item = (T)e.OldItems[0];
                // The removed item's index is captured so undo puts it back in the same place;
                // removing the item at index 2 records Insert(2, item).
                int index = e.OldStartingIndex;
                engine.Record(() => Insert(index, item));
            }
        }
    }

    public class ReadOnlyModelCollection<T> : ReadOnlyObservableCollection<T>
    {
        public ReadOnlyModelCollection(ModelCollection<T> list)
            : base(list)
        {
        }
    }
}
