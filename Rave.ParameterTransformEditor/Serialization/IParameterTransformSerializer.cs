using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Interfaces.VariableList;

namespace Rave.ParameterTransformEditor.Serialization
{
    /// <summary>
    /// Reads an object's parameter transforms into the editor model and writes them back; Load also
    /// reads the limits and variables of the object's type.
    /// </summary>
    public interface IParameterTransformSerializer
    {
        IVariableList WriteableVariables { get; }

        IVariableList AllVariables { get; }

        int? MaxInputs { get; }

        int? MaxCurves { get; }

        int? MaxControlPoints { get; }

        void Load(IParameterTransformEditorModel model, IObjectInstance objectInstance);

        void Save(IObjectInstance objectInstance, IParameterTransformEditorModel model);
    }
}
