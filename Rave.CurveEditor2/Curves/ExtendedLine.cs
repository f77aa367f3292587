/*
 * Holds the two endpoints of a line belonging to a curve and reports each endpoint change through
 * PropertyChanged so bound views can follow.
 */
using System.ComponentModel;
using System.Windows;

using WPFToolLib.Extensions;

namespace Rave.CurveEditor2.Curves
{
    public class ExtendedLine : INotifyPropertyChanged
    {
        private Point _lineStart;
        private Point _lineEnd;
        private Curve _parent;
        public ExtendedLine(Curve parent, Point lineStart, Point lineEnd)
        {
            this.Parent = parent;
            this.LineStart = lineStart;
            this.LineEnd = lineEnd;
        }

        #region Properties
        /// <summary>
        /// The owner is fixed at construction, and the private setter keeps it from being
        /// reassigned.
        /// </summary>
        public Curve Parent
        {
            get { return this._parent; }
            private set { this._parent = value; }
        }

        public Point LineStart
        {
            get { return _lineStart; }
            set
            {
                this._lineStart = value;
                // The event is raised on every assignment, even when the point is unchanged.
                this.PropertyChanged.Raise(this, "LineStart");
            }
        }
        
        public Point LineEnd
        {
            get { return _lineEnd; }
            set
            {
                this._lineEnd = value;
                this.PropertyChanged.Raise(this, "LineEnd");
            }
        }
        #endregion

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }
}
