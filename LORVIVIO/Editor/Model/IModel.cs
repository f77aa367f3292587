using System.ComponentModel;

namespace LORVIVIO.Editor.Model
{
    /// <summary>
    /// A model object in a tree of models.
    /// </summary>
    public interface IModel : INotifyPropertyChanged
    {
        void NotifyPropertyChanged(string propertyName);
    }

    /// <summary>
    /// Something that can name the undo engine its changes are recorded in.
    /// </summary>
    public interface IUndoEngineProvider
    {
        UndoEngine UndoEngine { get; }
    }
}
