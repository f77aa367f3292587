using System;
using System.ComponentModel;
using rage.ToolLib;
using Rave.ParameterTransformEditor.CurveEditor.Axes;
using WPFToolLib.Extensions;

namespace Rave.ParameterTransformEditor.CurveEditor.Curves
{
    /// <summary>
    /// A point of a curve. X and Y run from 0 to their axis' Length; XPos and YPos are its screen
    /// position in pixels (YPos measured up from the bottom), half a mark in from the axes' start.
    /// </summary>
    public class ControlPoint : INotifyPropertyChanged
    {
        /// <summary>
        /// Asked before X or Y changes, with the proposed pair; a false answer leaves the point where it is.
        /// </summary>
        private readonly Func<ControlPoint, double, double, bool> m_canChangeValueFunc;

        private double m_x;
        private double m_y;
        private bool m_isEditing;

        public ControlPoint(ICurve parent, Func<ControlPoint, double, double, bool> canChangeValueFunc)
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

        /// <summary>
        /// Raised when the point moved and its curve must be saved.
        /// </summary>
        public event Action Dirty;

        public event PropertyChangedEventHandler PropertyChanged;

        public ICurve Parent { get; private set; }

        public double X
        {
            get { return m_x; }
            set
            {
                if (value != m_x && m_canChangeValueFunc(this, value, m_y))
                {
                    m_x = value;
                    Raise("X");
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
                    Raise("Y");
                }
            }
        }

        public double XPos
        {
            get { return ToScreen(X, XAxis); }
            set { X = FromScreen(value, XAxis); }
        }

        public double YPos
        {
            get { return ToScreen(Y, YAxis); }
            set { Y = FromScreen(value, YAxis); }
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

        private IAxisModel XAxis
        {
            get { return Parent.Parent.Parent.XAxis; }
        }

        private IAxisModel YAxis
        {
            get { return Parent.Parent.Parent.YAxis; }
        }

        private static double ToScreen(double value, IAxisModel axis)
        {
            return (value + axis.MarkFrequency / 2.0) * axis.Scale;
        }

        private static double FromScreen(double screen, IAxisModel axis)
        {
            return screen / axis.Scale - axis.MarkFrequency / 2.0;
        }

        private void Raise(string name)
        {
            PropertyChanged.Raise(this, name);
            PropertyChanged.Raise(this, name + "Pos");
            Dirty.Raise();
        }
    }
}
