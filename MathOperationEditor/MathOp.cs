/*
 * Holds one math operation for the editor: the operation type, the names the operation and its
 * output are exposed as, and four elements (three parameters and a result). Watch wraps each
 * element so any change inside it is re-raised as a change of the owning property, so a binding or
 * listener on the MathOp sees edits to its parts.
 */
using System.ComponentModel;
using Rave.Types.Infrastructure.Interfaces.VariableList;
using WPFToolLib.Extensions;

namespace MathOperationEditor
{
    /// <summary>
    /// One math operation: Result = Operation(Param1, Param2, Param3). A change of any part is raised as
    /// a change of the operation.
    /// </summary>
    public class MathOp : INotifyPropertyChanged
    {
        /// <summary>
        /// Operations are shared instances, one per type, so the reference comparison in the setter
        /// is enough to detect a change.
        /// </summary>
        private MathOpType m_operation = MathOpType.GetOp(MathOpTypes.Set);
        private string m_operationExposeAs;
        private string m_exposeAs;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <param name="resultVariables">The variables a result may be written to.</param>
        /// <param name="paramVariables">The variables a parameter may read.</param>
        public MathOp(IVariableList resultVariables, IVariableList paramVariables)
        {
            ResultVariables = resultVariables;
            ParamVariables = paramVariables;
            // Parameters start as "0", which parses as a number and so counts as a constant; the
            // result starts empty, the element's unset value.
            Param1 = Watch(new MathOpElement { Value = "0" }, "Param1");
            Param2 = Watch(new MathOpElement { Value = "0" }, "Param2");
            Param3 = Watch(new MathOpElement { Value = "0" }, "Param3");
            Result = Watch(new MathOpElement(), "Result");
        }

        public IVariableList ResultVariables { get; private set; }

        public IVariableList ParamVariables { get; private set; }

        public MathOpType Operation
        {
            get { return m_operation; }
            set
            {
                if (m_operation != value)
                {
                    m_operation = value;
                    PropertyChanged.Raise(this, "Operation");
                }
            }
        }

        public string OperationExposeAs
        {
            get { return m_operationExposeAs; }
            set
            {
                if (m_operationExposeAs != value)
                {
                    m_operationExposeAs = value;
                    PropertyChanged.Raise(this, "OperationExposeAs");
                }
            }
        }

        public string ExposeAs
        {
            get { return m_exposeAs; }
            set
            {
                if (m_exposeAs != value)
                {
                    m_exposeAs = value;
                    PropertyChanged.Raise(this, "ExposeAs");
                }
            }
        }

        public MathOpElement Param1 { get; private set; }

        public MathOpElement Param2 { get; private set; }

        public MathOpElement Param3 { get; private set; }

        public MathOpElement Result { get; private set; }

        private MathOpElement Watch(MathOpElement element, string name)
        {
            // Raises the owning property's name rather than the element's, so a Value change on
            // Param2 is raised here as "Param2".
            element.PropertyChanged += (sender, e) => PropertyChanged.Raise(this, name);
            return element;
        }
    }
}
