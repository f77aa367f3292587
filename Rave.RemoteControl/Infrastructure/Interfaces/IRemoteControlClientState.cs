using System.Collections.Generic;
using Rave.Metadata.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Interfaces.Objects;

namespace Rave.RemoteControl.Infrastructure.Interfaces
{
    /// <summary>
    /// One connected game.
    /// </summary>
    public interface IRemoteControlClientState
    {
        /// <summary>
        /// Compiles the modified objects sent to this game; kept for the game when it reconnects.
        /// </summary>
        IXmlBankMetaDataCompiler Compiler { get; }

        void Abort();
        void OnObjectModified(IObjectInstance modifiedObject);
        void PlaySound(string soundName);
        void SendBankPreviewUpdated(string path);
        void SetMuteList(List<KeyValuePair<uint, uint>> muteList);
        void SetSoloList(List<KeyValuePair<uint, uint>> soloList);
        void StartAuditioningObject(uint metadataTypeHash, uint objectNameHash);
        void StopAuditioningObject(uint metadataTypeHash, uint objectNameHash);
        void StopSound();
        void ViewObject(uint metadataTypeHash, uint objectNameHash);
    }
}
