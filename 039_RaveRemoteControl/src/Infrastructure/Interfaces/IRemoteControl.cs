namespace Rave.RemoteControl.Infrastructure.Interfaces
{
    /// <summary>
    /// The connection to the running game.
    /// </summary>
    public interface IRemoteControl
    {
    }
}
