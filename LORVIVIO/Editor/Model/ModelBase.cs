using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace LORVIVIO.Editor.Model
{
    /// <summary>
    /// Base of the model objects: a parent, change notification, and undo recording in the
    /// undo engine the parent chain provides.
    /// </summary>
    public abstract class ModelBase : IModel, IUndoEngineProvider
    {
        protected ModelBase()
        {
        }

        protected ModelBase(IModel parent)
        {
            Parent = parent;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IModel Parent { get; private set; }

        /// <summary>
        /// The parent's undo engine; null at the top of a tree that has none.
        /// </summary>
        public virtual UndoEngine UndoEngine
        {
            get
            {
                var provider = Parent as IUndoEngineProvider;
                return provider == null ? null : provider.UndoEngine;
            }
        }

        public virtual object DeepClone()
        {
            throw new NotSupportedException();
        }

        public void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            return SetProperty(ref field, value, EqualityComparer<T>.Default, new[] { name });
        }

        /// <summary>
        /// Sets the field and notifies each name; false, and nothing done, when the value is
        /// equal. The change is recorded for undo under the first name when that is a public
        /// settable property.
        /// </summary>
        protected virtual bool SetProperty<T>(ref T field, T value, IEqualityComparer<T> comparer, IEnumerable<String> names)
        {
            if (comparer.Equals(field, value))
            {
                return false;
            }
            T oldValue = field;
            field = value;
            PropertyInfo property = GetType().GetProperty(names.First());
            if (UndoEngine != null && property != null && property.CanWrite && property.GetSetMethod() != null)
            {
                UndoEngine.Record(() => property.SetValue(this, oldValue));
            }
            foreach (string name in names)
            {
                NotifyPropertyChanged(name);
            }
            return true;
        }
    }
}
