using Rave.Types.Infrastructure.Interfaces.Objects.Templates;

namespace Rave.TemplateBrowser.Infrastructure.Interfaces
{
    /// <summary>
    /// A template browser pane, as the main window sees it.
    /// </summary>
    public interface ITemplateBrowser
    {
        /// <summary>
        /// Shows the pane and selects the template's node.
        /// </summary>
        void FindTemplate(ITemplate template);
    }
}
