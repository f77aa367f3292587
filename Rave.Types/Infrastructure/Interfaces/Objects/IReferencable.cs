using System.Collections.Generic;

namespace Rave.Types.Infrastructure.Interfaces.Objects
{
    /// <summary>
    /// Something that refers to objects and is told when they change: objects and templates.
    /// </summary>
    public interface IReferencable
    {
        string Name { get; }
        IList<IReferencable> Referencers { get; }

        void AddReferencer(IReferencable referencer);
        bool ComputeReferences(bool suppressTypeErrors = false);
        void RemoveReferencer(IReferencable referencer);
    }
}
