using System.Collections.Generic;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Interfaces.Objects;

namespace Rave.Types.Infrastructure.Interfaces.ObjectBanks
{
    /// <summary>
    /// A bank of objects of one metadata type and episode.
    /// </summary>
    public interface IObjectBank : IXmlBank
    {
        string Episode { get; }
        IList<IObjectInstance> ObjectInstances { get; }
        IDictionary<string, IObjectInstance> ObjectLookup { get; }
        ITypeDefinitions TypeDefinitions { get; }

        void ComputeReferences();
        bool DeleteObjectInstance(IObjectInstance objectInstance);
        IObjectInstance FindObjectInstance(string name);
        bool RemoveReferences();
        bool Validate();
    }

    /// <summary>
    /// An object bank standing in front of a template bank, holding objects made only for checks.
    /// </summary>
    public interface ITemplateDummyBank : IObjectBank
    {
    }
}
