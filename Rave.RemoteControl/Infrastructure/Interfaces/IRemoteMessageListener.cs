using Rave.RemoteControl.Infrastructure.Enums;

namespace Rave.RemoteControl.Infrastructure.Interfaces
{
    /// <summary>
    /// Is handed every message the game sends that the connection does not handle itself.
    /// </summary>
    public interface IRemoteMessageListener
    {
        void ReceiveMessage(RemoteControlCommandEnums command, byte[] payload, bool isBigEndian);
    }
}
