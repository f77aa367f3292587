using System;
using System.ComponentModel;

using Rave.CurveEditor2.Axes;
using Rave.CurveEditor2.Helpers;
using rage.ToolLib;
using WPFToolLib.Extensions;

namespace Rave.CurveEditor2.Curves
{
    /// <summary>
    /// A point of a curve. X and Y are normalised values (0 to 1 across the axes); XPos and YPos are its
    /// screen position in pixels (YPos measured up from the bottom); XDisplay and YDisplay are the values
    /// as the axes show them (Min..Max).
    /// </summary>
    public class ControlPoint : INotifyPropertyChanged
    {
        /// <summary>
        /// Asked before X or Y changes, with the proposed pair; a false answer leaves the point where it is.
        /// </summary>
        private readonly Func<ControlPoint, double, double, bool> m_canChangeValueFunc;

        private double m_x;
        private double m_y;
        private double m_exponent = 1;
        private bool m_isEditing;

        /// <summary>
        /// Raised when the point was changed and its curve must be saved.
        /// </summary>
        public event Action Dirty;

        public event PropertyChangedEventHandler PropertyChanged;

        public ControlPoint(Curve parent, Func<ControlPoint, double, double, bool> canChangeValueFunc)
        {
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }

            if (canChangeValueFunc == null)
            {
                throw new ArgumentNullException("canChangeValueFunc");
            }

            Parent = parent;
            m_canChangeValueFunc = canChangeValueFunc;
        }

        public Curve Parent { get; private set; }

        public double X
        {
            get { return m_x; }
            set
            {
                if (value != m_x && m_canChangeValueFunc(this, value, m_y))
                {
                    m_x = value;
                    RaisePosition("X");
                }
            }
        }

        public double Y
        {
            get { return m_y; }
            set
            {
                if (value != m_y && m_canChangeValueFunc(this, m_x, value))
                {
                    m_y = value;
                    RaisePosition("Y");
                }
            }
        }

        /// <summary>
        /// Exponent of the segment that starts at this point, on a piecewise exponential curve (1 is a
        /// straight line).
        /// </summary>
        public double Exponent
        {
            get { return m_exponent; }
            set
            {
                if (value != m_exponent)
                {
                    m_exponent = value;
                    PropertyChanged.Raise(this, "Exponent");
                    Dirty.Raise();
                }
            }
        }

        public double XPos
        {
            get { return XAxis.GetScreenFromValue(X); }
            set { X = XAxis.GetValueFromScreen(value); }
        }

        public double YPos
        {
            get { return YAxis.GetScreenFromValue(Y); }
            set { Y = YAxis.GetValueFromScreen(value); }
        }

        public double XDisplay
        {
            get { return X.Lerp(XAxis.Min, XAxis.Max); }
            set { X = value.GetLinearRatio(XAxis.Min, XAxis.Max); }
        }

        public double YDisplay
        {
            get { return Y.Lerp(YAxis.Min, YAxis.Max); }
            set { Y = value.GetLinearRatio(YAxis.Min, YAxis.Max); }
        }

        /// <summary>
        /// Whether the point's values are being typed in; the point's view shows the editor while set.
        /// </summary>
        public bool IsEditing
        {
            get { return m_isEditing; }
            set
            {
                m_isEditing = value;
                PropertyChanged.Raise(this, "IsEditing");
            }
        }

        private AxisModel XAxis
        {
            get { return Parent.Parent.Parent.XAxis; }
        }

        private AxisModel YAxis
        {
            get { return Parent.Parent.Parent.YAxis; }
        }

        /// <summary>
        /// The normalised value at a screen position on an axis.
        /// </summary>
        public static double GetValueFromScreen(double screen, AxisModel axis)
        {
            return axis.GetValueFromScreen(screen);
        }

        private void RaisePosition(string name)
        {
            PropertyChanged.Raise(this, name);
            PropertyChanged.Raise(this, name + "Pos");
            PropertyChanged.Raise(this, name + "Display");
            Dirty.Raise();
        }
    }
}
