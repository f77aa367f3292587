/*
 * Abstract base model holding the input settings shared by curve models: free-form notes, a
 * minimum and maximum input with declared defaults of 0.0 and 1.0, and a tri-state flag for
 * clamping input to that range. Each setter hands its backing field by reference to SetField,
 * together with a lambda naming the property.
 */
using ModelLib;
using ModelLib.CustomAttributes;
using ModelLib.Types;

namespace Models
{
    public abstract class BaseCurve : ModelBase
    {
        private string _Notes;
        private float _MinInput;
        private float _MaxInput;
        private TriState _ClampInput;

        /// <summary>
        /// Only Notes carries Ignore, so any processing that honours that attribute skips it but
        /// still sees the other three properties.
        /// </summary>
        [Ignore]
        public string Notes
        {
            get { return _Notes; }
            set { SetField(ref _Notes, value, () => Notes); }
        }

        
        [Default("0.0")]
        public float MinInput
        {
            get { return _MinInput; }
            set { SetField(ref _MinInput, value, () => MinInput); }
        }

        
        [Default("1.0")]
        public float MaxInput
        {
            get { return _MaxInput; }
            set { SetField(ref _MaxInput, value, () => MaxInput); }
        }

        /// <summary>
        /// If true input will be clamped to specified range
        /// </summary>
        [Description("If true input will be clamped to specified range")]
        public TriState ClampInput
        {
            get { return _ClampInput; }
            set { SetField(ref _ClampInput, value, () => ClampInput); }
        }

    }
}
