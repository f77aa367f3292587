using System;
using System.ComponentModel;

using rage.ToolLib;
using WPFToolLib.Extensions;

namespace Rave.CurveEditor2.Axes
{
    /// <summary>
    /// An axis of the curve editor. Curve values are normalised (0 at the start of the axis, 1 at its end)
    /// and shown as Min..Max. On screen the axis is Size pixels long (its drawing length), Length of them
    /// for the values 0 to 1 and MarkFrequency pixels of margin; Zoom magnifies it and Displacement
    /// (normalised) is the value at its start.
    /// </summary>
    public class AxisModel : INotifyPropertyChanged
    {
        private double m_min;
        private double m_max;
        private double m_size;
        private double m_markFrequency;
        private double m_zoom = 1;
        private double m_displacement;

        /// <summary>
        /// Raised when the shown range or the screen size changes: every curve must be drawn again.
        /// </summary>
        public event Action MinMaxChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        public AxisModel(double min, double max, double size)
        {
            m_min = min;
            m_max = max;
            m_size = size;
        }

        public double Min
        {
            get { return m_min; }
            set { Set(ref m_min, value); }
        }

        public double Max
        {
            get { return m_max; }
            set { Set(ref m_max, value); }
        }

        public double Size
        {
            get { return m_size; }
            set { Set(ref m_size, value); }
        }

        public double MarkFrequency
        {
            get { return m_markFrequency; }
            set { Set(ref m_markFrequency, value); }
        }

        public double Displacement
        {
            get { return m_displacement; }
            set { Set(ref m_displacement, value); }
        }

        public double Zoom
        {
            get { return m_zoom; }
        }

        public double Length
        {
            get { return m_size - m_markFrequency; }
        }

        public double DrawingLength
        {
            get { return m_size; }
        }

        /// <summary>
        /// The normalised value at a screen position (pixels from the start of the axis).
        /// </summary>
        public double GetValueFromScreen(double screen)
        {
            return m_displacement + screen / (Length * m_zoom);
        }

        /// <summary>
        /// The screen position (pixels from the start of the axis) of a normalised value.
        /// </summary>
        public double GetScreenFromValue(double value)
        {
            return (value - m_displacement) * Length * m_zoom;
        }

        /// <summary>
        /// Multiplies the zoom by factor, keeping the value at screen position canvasPoint where it is.
        /// </summary>
        public void ZoomToCanvasPoint(double canvasPoint, double factor)
        {
            var value = GetValueFromScreen(canvasPoint);
            m_zoom *= factor;
            m_displacement = value - canvasPoint / (Length * m_zoom);
            OnChanged();
        }

        private void Set(ref double field, double value)
        {
            if (field != value)
            {
                field = value;
                OnChanged();
            }
        }

        private void OnChanged()
        {
            MinMaxChanged.Raise();
            PropertyChanged.Raise(this, string.Empty);
        }
    }
}
