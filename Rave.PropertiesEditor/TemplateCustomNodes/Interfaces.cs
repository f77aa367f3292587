/*
 * Declares two parallel cell contracts that report a cell's kind and whether it holds its default
 * value; the template one also reports whether it overrides the template.
 */
namespace Rave.PropertiesEditor.TemplateCustomNodes
{
    public interface ITemplateFieldCell
    {
        bool IsDefaultValue { get; }
        bool OverridesTemplate { get; }
        TemplateCellType Type { get; }
    }
    public enum TemplateCellType
    {
        CATEGORYREF,
        CHECKBOX,
        CURVEREF,
        ENUM,
        NUMERIC,
        OBJECTREF,
        OVERRIDE,
        ROLLOFF,
        SLIDER,
        TEXT,
        VARREF,
        WAVEREF,
    }
}
namespace Rave.PropertiesEditor.CustomNodes
{
    public interface IFieldCell
    {
        bool IsDefaultValue { get; }
        CellType Type { get; }
    }
    /// <summary>
    /// The values are numbered implicitly, so their ordinals differ from TemplateCellType: NUMERIC
    /// is 6 here but 4 there.
    /// </summary>
    public enum CellType
    {
        CATEGORYREF,
        CHECKBOX,
        CURVEREF,
        ENUM,
        EXPOSE,
        MULTIEDIT,
        NUMERIC,
        OBJECTREF,
        OVERRIDE,
        PARENTVALUE,
        ROLLOFF,
        SLIDER,
        TEXT,
        VARREF,
        WAVEREF,
        BANKREF,
    }
}
