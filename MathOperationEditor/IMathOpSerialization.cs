using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Interfaces.VariableList;
using WPFToolLib.List;

namespace MathOperationEditor
{
    /// <summary>
    /// Reads an object's math operations into a list editor and writes them back.
    /// </summary>
    public interface IMathOpSerialization
    {
        IVariableList ParamVariables { get; }

        IVariableList ResultVariables { get; }

        int GetMaxNumOperations(IObjectInstance instance);

        void Load(IListEditor<MathOp> operations, IObjectInstance instance);

        void Save(IObjectInstance instance, IListEditor<MathOp> operations);
    }
}
