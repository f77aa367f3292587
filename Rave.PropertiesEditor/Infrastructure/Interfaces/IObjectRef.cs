using System;
using Rave.ObjectBrowser.Infrastructure.Nodes;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.WaveBrowser.Infrastructure.Nodes;

namespace Rave.PropertiesEditor.Infrastructure.Interfaces
{
    /// <summary>
    /// A cell holding a reference to an object: objects and waves (wrapped in a new sound) can be
    /// dropped on it, and clicking it asks to show the object.
    /// </summary>
    public interface IObjectRef
    {
        event Action<IObjectInstance> OnObjectRefClick;

        void Drop(SoundNode soundNode);
        void Drop(WaveNode waveNode);
    }
}
