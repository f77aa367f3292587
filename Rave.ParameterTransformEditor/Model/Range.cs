using System;
using System.ComponentModel;
using rage.ToolLib;
using WPFToolLib.Extensions;

namespace Rave.ParameterTransformEditor
{
    /// <summary>
    /// A min/max pair; Reset goes back to the pair it was created with.
    /// </summary>
    public class Range : INotifyPropertyChanged
    {
        private readonly float m_defaultMin;
        private readonly float m_defaultMax;

        public Range(float min, float max)
        {
            m_defaultMin = Min = min;
            m_defaultMax = Max = max;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised after Min or Max changed.
        /// </summary>
        public event Action Changed;

        public float Min { get; private set; }

        public float Max { get; private set; }

        public void SetMinAndMax(float min, float max)
        {
            Min = min;
            Max = max;
            PropertyChanged.Raise(this, "Min");
            PropertyChanged.Raise(this, "Max");
            Changed.Raise();
        }

        public void Reset()
        {
            SetMinAndMax(m_defaultMin, m_defaultMax);
        }
    }
}
