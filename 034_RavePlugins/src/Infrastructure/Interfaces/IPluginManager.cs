namespace Rave.Plugins.Infrastructure.Interfaces
{
    /// <summary>
    /// The loaded plug-ins, sorted by kind.
    /// </summary>
    public interface IPluginManager
    {
    }
}
