using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Xml;

namespace ModelLib
{
    /// <summary>
    /// Base of the object models: a property setter goes through SetField, which stores the new value and
    /// raises PropertyChanged with the name of the property the lambda selects.
    /// </summary>
    public abstract class ModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The bank node the model was read from (set by DeserializeToModel), so that writing it back keeps
        /// the node's document and attributes (name, folder, ...).
        /// </summary>
        internal XmlNode SourceNode { get; set; }

        /// <summary>
        /// Stores value in field and raises PropertyChanged; nothing happens when the value is unchanged.
        /// </summary>
        /// <returns>True if the field changed.</returns>
        protected bool SetField<T>(ref T field, T value, Expression<Func<T>> selectorExpression)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            var body = selectorExpression.Body as MemberExpression;
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(body != null ? body.Member.Name : null));
            }

            return true;
        }
    }
}
