using Rave.Types.Infrastructure.Interfaces.Objects.Templates;

namespace Rave.TemplateBrowser.Infrastructure.Nodes
{
    /// <summary>
    /// A node standing for one template of a template bank.
    /// </summary>
    public class TemplateNode : TemplateBaseNode
    {
        public TemplateNode(ITemplate template)
            : base(template.Name)
        {
            Template = template;
            SelectedImageIndex = ImageIndex = 3;
        }

        public ITemplate Template { get; private set; }
    }
}
