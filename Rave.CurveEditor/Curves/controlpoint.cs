/*
 * Holds one curve control point whose X and Y values are rounded to three decimals and may only
 * change when the callback supplied at construction approves the new pair. Each accepted change
 * raises property-change notifications for the value and its screen position, rebuilds the
 * Coordinates text and raises Dirty, which Curve forwards to its own listeners. XPos and YPos
 * convert between curve values and pixel positions using the axes reached through the parent
 * curve's chain of parents.
 */
using rage.ToolLib;
using System;
using System.ComponentModel;
using WPFToolLib.Extensions;

namespace Rave.CurveEditor.Curves
{
    public class ControlPoint : INotifyPropertyChanged
    {
        #region Fields
        private const int SIZE = 8;
        private const int HALF_SIZE = 4;

        /// <summary>
        /// Called with this point and the proposed x and y; returning false leaves the point
        /// unchanged with no events raised.
        /// </summary>
        private readonly Func<ControlPoint, double, double, bool> m_canChangeValueFunc;

        private string m_coordinates;
        private bool m_isEditing;

        private double m_x;
        private double m_y;
        #endregion // Fields        

        #region Events
        /// <summary>
        /// Fired when the object was modified and now requires to be saved to file.
        /// </summary>
        public event Action Dirty;

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion // Events
        private ICurve parent;

        #region Constructor
        public ControlPoint(ICurve parent, Func<ControlPoint,double,double,bool> canChangeValueFunc)
        {
            if(parent == null)
            {
                throw new ArgumentNullException("parent");
            }
            if(canChangeValueFunc == null)
            {
                throw new ArgumentNullException("canChangeValueFunc");
            }
            m_canChangeValueFunc = canChangeValueFunc;
            
            this.Parent = parent;
            // Both values start at Double.MinValue, so the first assignment of any ordinary value
            // differs from the stored one and passes through the change check.
            m_x = Double.MinValue;
            m_y = Double.MinValue;
        }
        #endregion // Constructor

        #region Properties
        public ICurve Parent
        {
            get { return parent; }
            private set { parent = value; }
        }

        /// <summary>
        /// Gets/sets the value on the X-axis, rounded to three decimal places.
        /// </summary>
        public double X
        {
            get { return m_x; }
            set
            {
                double rounded = System.Math.Round(value, 3);
                if (rounded != m_x)
                {                   
                    // Only the new X is proposed; the current Y is passed unchanged so the
                    // callback judges the full resulting position.
                    if(m_canChangeValueFunc(this, rounded, m_y))
                    {
                        m_x = rounded;
                        PropertyChanged.Raise(this, "X");
                        PropertyChanged.Raise(this, "XPos");
                        this.Coordinates = String.Format("{0},{1}", X, Y);
                        Dirty.Raise();
                    }
                }
            }
        }

        /// <summary>
        /// Get/sets X axis position using Curve data value.
        /// </summary>
        public double XPos
        {
            get
            {
                Axes.IAxisModel x_axis = Parent.Parent.Parent.XAxis;

                // Pixel position is the scaled value shifted by half the axis length and half a
                // mark spacing: with Scale 2, Length 200 and MarkFrequency 10, an X of 25 gives 50
                // + 200 + 10 = 260.
                double pos = (X * x_axis.Scale);
                double origin = ((x_axis.Length / 2.0) * x_axis.Scale);
                double margin = ((x_axis.MarkFrequency / 2.0) * x_axis.Scale);

                return (pos + origin + margin);
            }
            set
            {
                Axes.IAxisModel x_axis = Parent.Parent.Parent.XAxis;

                double origin = ((x_axis.Length / 2.0) * x_axis.Scale);
                double margin = ((x_axis.MarkFrequency / 2.0) * x_axis.Scale);

                // Inverse of the getter: 260 with the same axis gives (260 - 200 - 10) / 2 = 25,
                // which the X setter then rounds and checks.
                X = (value - origin - margin) / x_axis.Scale;
            }
        }

        /// <summary>
        /// Gets/sets the value on the Y-axis, rounded to three decimal places.
        /// </summary>
        public double Y
        {
            get { return m_y; }
            set
            {
                double rounded = System.Math.Round(value, 3);
                if (rounded != m_y)
                {
                    if (m_canChangeValueFunc(this, m_x, rounded))
                    {
                        m_y = rounded;
                        PropertyChanged.Raise(this, "Y");
                        PropertyChanged.Raise(this, "YPos");
                        // Until Y has been assigned once, this text still shows Double.MinValue
                        // for it.
                        this.Coordinates = String.Format("{0},{1}", X, Y);
                        Dirty.Raise();
                    }
                }
            }
        }

        public double YPos
        {
            get
            {
                // Uses the same formula as XPos with the Y axis; the value is not inverted, so a
                // larger Y gives a larger position.
                Axes.IAxisModel y_axis = Parent.Parent.Parent.YAxis;

                double pos = (Y * y_axis.Scale);
                double origin = ((y_axis.Length / 2.0) * y_axis.Scale);
                double margin = ((y_axis.MarkFrequency / 2.0) * y_axis.Scale);

                return (pos + origin + margin);
            }
            set
            {
                Axes.IAxisModel y_axis = Parent.Parent.Parent.YAxis;

                double origin = ((y_axis.Length / 2.0) * y_axis.Scale);
                double margin = ((y_axis.MarkFrequency / 2.0) * y_axis.Scale);

                Y = (value - origin - margin) / y_axis.Scale;
            }
        }

        public string Coordinates
        {
            get { return m_coordinates; }
            private set
            {
                m_coordinates = value;
                PropertyChanged.Raise(this, "Coordinates");
            }
        }

        /// <summary>
        /// Gets/sets bool to say whether this control point is being edit.
        /// The data/container that creates this control point is responsible
        /// for checking this value and providing edit interface.
        /// </summary>
        public bool IsEditing
        {
            get { return m_isEditing; }
            set
            {
                // The flag is stored and announced on every assignment, even when unchanged.
                m_isEditing = value;
                PropertyChanged.Raise(this, "IsEditing");
            }
        }
        public static double Size
        {
            get { return SIZE; }
        }

        public static double HalfSize
        {
            get { return HALF_SIZE; }
        }

        public static double NegHalfSize
        {
            get { return -HALF_SIZE; }
        }
        #endregion // Properties

    } // ControlPoint
} // Rave.CurveEditor.Curves namespace
