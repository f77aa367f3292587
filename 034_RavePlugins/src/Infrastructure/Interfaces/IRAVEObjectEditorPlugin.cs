namespace Rave.Plugins.Infrastructure.Interfaces
{
    /// <summary>
    /// An editor for game objects of ObjectType ('/' separates several types).
    /// </summary>
    public interface IRAVEObjectEditorPlugin : IRAVEPlugin
    {
        string ObjectType { get; }
    }
}
