using System;

namespace Rave.EnvelopeSoundEditor.Annotations
{
    /// <summary>
    /// How a symbol marked UsedImplicitly is used.
    /// </summary>
    [Flags]
    public enum ImplicitUseKindFlags
    {
        Default = 0
    }

    /// <summary>
    /// Which parts of a symbol marked UsedImplicitly are used.
    /// </summary>
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        Default = 0
    }
}
