/*
 * Contract for an XML bank of templates: the list of templates, adding, finding and removing them,
 * and reference computation and validation over the bank.
 */
using System.Collections.Generic;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Interfaces.Objects.Templates;

namespace Rave.Types.Infrastructure.Interfaces.ObjectBanks
{
    /// <summary>
    /// A bank of templates of one metadata type.
    /// </summary>
    public interface ITemplateBank : IXmlBank
    {
        IList<ITemplate> Templates { get; }
        ITypeDefinitions TypeDefinitions { get; }

        void AddTemplate(ITemplate template);
        void ComputeReferences();
        ITemplate FindTemplate(string name);
        bool RemoveReferences();
        bool RemoveTemplate(ITemplate template);
        bool Validate();
    }
}
