using System;
using System.Collections.Generic;
using Rave.Types.Infrastructure.Interfaces.Objects;

namespace Rave.RemoteControl.Infrastructure.Interfaces
{
    /// <summary>
    /// The connection to the running game: what the editor sends it and the object views it asks
    /// for.
    /// </summary>
    public interface IRemoteControl
    {
        event Action<IObjectInstance> OnViewObject;

        void AddRemoteMessageListener(IRemoteMessageListener listener);
        void PlaySound(string soundName);
        void SendBankPreviewUpdated(string path);
        void SetMuteList(List<KeyValuePair<string, string>> typeNameObjectNameMutedList);
        void SetSoloList(List<KeyValuePair<string, string>> typeNameObjectNameSoloedList);
        void StartAuditioningObject(uint metadataTypeHash, uint objectNameHash);
        void StopAuditioningObject(uint metadataTypeHash, uint objectNameHash);
        void StopSound();
        void ViewObject(uint metadataTypeHash, uint objectNameHash);
    }
}
