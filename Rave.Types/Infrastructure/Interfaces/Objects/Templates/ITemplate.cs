using System.Collections.Generic;
using System.Xml;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Structs;

namespace Rave.Types.Infrastructure.Interfaces.Objects.Templates
{
    /// <summary>
    /// A template of a template bank: a group of proxy objects whose exposed fields its instances
    /// set.
    /// </summary>
    public interface ITemplate : IReferencable
    {
        XmlNode Node { get; }
        ITemplateProxyObject Parent { get; }
        IList<ITemplateProxyObject> ProxyObjects { get; }
        IList<ObjectRef> References { get; }
        ITemplateBank TemplateBank { get; }
        string Type { get; }
        ITypeDefinitions TypeDefinitions { get; }

        bool Delete();
        IEnumerable<KeyValuePair<XmlNode, IFieldDefinition>> GetExposedFields();
        List<string> GetExposedFieldNames();
        void RemoveDelegates();
    }
}
