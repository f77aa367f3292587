using System.Collections.Generic;
using System.Linq;

namespace MathOperationEditor
{
    /// <summary>
    /// The operations a math operation can run (stored as MATH_OPERATION_ and the name in capitals).
    /// </summary>
    public enum MathOpTypes
    {
        Set,
        Add,
        Subtract,
        Multiply,
        Divide,
        Min,
        Max,
        Abs,
        Random,
        Clamp,
        Lerp
    }

    /// <summary>
    /// An operation, one shared instance per MathOpTypes value.
    /// </summary>
    public class MathOpType
    {
        private static readonly Dictionary<MathOpTypes, MathOpType> s_ops =
            System.Enum.GetValues(typeof(MathOpTypes)).Cast<MathOpTypes>().ToDictionary(type => type, type => new MathOpType(type));

        private MathOpType(MathOpTypes type)
        {
            Type = type;
        }

        public static IEnumerable<MathOpType> All
        {
            get { return s_ops.Values; }
        }

        public MathOpTypes Type { get; private set; }

        public static MathOpType GetOp(MathOpTypes type)
        {
            return s_ops[type];
        }

        public override string ToString()
        {
            return Type.ToString();
        }
    }
}
