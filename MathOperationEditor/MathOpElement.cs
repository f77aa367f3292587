using System.ComponentModel;
using WPFToolLib.Extensions;

namespace MathOperationEditor
{
    /// <summary>
    /// A parameter or the result of a math operation: Value is a number (a constant) or the name of a
    /// variable; each part may be exposed under another name.
    /// </summary>
    public class MathOpElement : INotifyPropertyChanged
    {
        private string m_value = string.Empty;
        private string m_exposeAs;
        private string m_valueExposeAs;
        private string m_variableExposeAs;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Value
        {
            get { return m_value; }
            set { Set(ref m_value, value ?? string.Empty, "Value"); }
        }

        /// <summary>
        /// Whether Value is a number rather than a variable name.
        /// </summary>
        public bool IsConstant
        {
            get
            {
                float number;
                return float.TryParse(m_value, out number);
            }
        }

        public string ExposeAs
        {
            get { return m_exposeAs; }
            set { Set(ref m_exposeAs, value, "ExposeAs"); }
        }

        public string ValueExposeAs
        {
            get { return m_valueExposeAs; }
            set { Set(ref m_valueExposeAs, value, "ValueExposeAs"); }
        }

        public string VariableExposeAs
        {
            get { return m_variableExposeAs; }
            set { Set(ref m_variableExposeAs, value, "VariableExposeAs"); }
        }

        /// <summary>
        /// Whether value is the one an element has before anything is chosen (empty).
        /// </summary>
        public static bool IsDefaultValue(string value)
        {
            return string.IsNullOrEmpty(value);
        }

        private void Set(ref string field, string value, string name)
        {
            if (field != value)
            {
                field = value;
                PropertyChanged.Raise(this, name);
                if (name == "Value")
                {
                    PropertyChanged.Raise(this, "IsConstant");
                }
            }
        }
    }
}
