namespace Rave.Types.Infrastructure.Interfaces.Objects.Templates
{
    /// <summary>
    /// An object made from a template: it sets the template's exposed fields.
    /// </summary>
    public interface ITemplateInstance : IObjectInstance
    {
        bool IsDummy { get; }
        ITemplate Template { get; }
    }
}
