using System;
using System.ComponentModel;
using rage.ToolLib;
using WPFToolLib.Extensions;

namespace Rave.ParameterTransformEditor
{
    /// <summary>
    /// How fast an output follows its input: Rate (stored as a ushort of thousandths, so at most
    /// 65.535), or no smoothing at all (stored as -1).
    /// </summary>
    public class SmoothRate : INotifyPropertyChanged
    {
        public const float Max = ushort.MaxValue / 1000f;

        private bool m_noSmoothing = true;
        private float m_rate;

        public event PropertyChangedEventHandler PropertyChanged;

        public event Action Changed;

        public bool NoSmoothing
        {
            get { return m_noSmoothing; }
            set
            {
                m_noSmoothing = value;
                Raise("NoSmoothing");
            }
        }

        public float Rate
        {
            get { return m_rate; }
            set
            {
                m_rate = Math.Max(0, Math.Min(value, Max));
                Raise("Rate");
            }
        }

        /// <summary>
        /// The value stored: the rate, or -1 without smoothing.
        /// </summary>
        public float GetAdjustedRate()
        {
            return NoSmoothing ? -1 : Rate;
        }

        private void Raise(string name)
        {
            PropertyChanged.Raise(this, name);
            Changed.Raise();
        }
    }
}
