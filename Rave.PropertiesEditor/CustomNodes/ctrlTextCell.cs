using System.ComponentModel;
using System.Xml;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Interfaces.Objects;

namespace Rave.PropertiesEditor.CustomNodes
{
    /// <summary>
    /// Plain text cell of a field; the text is written to the field's element (created when
    /// missing) when the edit ends and differs from what is stored.
    /// </summary>
    [DesignerCategory("code")]
    public class ctrlTextCell : ctrlFieldTextCell
    {
        public override CellType Type
        {
            get { return CellType.TEXT; }
        }

        public void Init(IObjectInstance objectInstance, XmlNode parent, IFieldDefinitionInstance fieldInstance, string fieldAlias)
        {
            ISimpleFieldDefinitionInstance simpleField = fieldInstance.AsSimpleField();
            MaxInputLength = simpleField != null && simpleField.Length > 0 ? simpleField.Length - 1 : 32767;
            Bind(objectInstance, parent, fieldInstance, fieldAlias);
        }

        public override void DetachEditingControl()
        {
            WriteEditorText();
            base.DetachEditingControl();
        }
    }
}
