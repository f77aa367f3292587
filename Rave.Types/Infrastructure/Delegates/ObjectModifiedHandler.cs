using Rave.Types.Infrastructure.Interfaces.Objects;

namespace Rave.Types.Infrastructure.Delegates.Object
{
    /// <summary>
    /// Handler of ObjectInstance.ObjectModified.
    /// </summary>
    public delegate void ObjectModifiedHandler(IObjectInstance objectInstance);
}
