using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;

using Rave.CurveEditor2.Helpers;
using rage.ToolLib;
using WPFToolLib.Extensions;

namespace Rave.CurveEditor2.Curves
{
    /// <summary>
    /// The control points of a curve, in x order, with one bezier point per segment on a bezier curve.
    /// A change of a point or of the point list is passed on as Dirty; a change of the bezier points is
    /// not (it is sent with SendMissedDirty once the drag is over).
    /// </summary>
    public class Curve : INotifyPropertyChanged
    {
        private readonly int? m_maxControlPoints;
        private bool m_isSelected;

        /// <summary>
        /// Raised when the curve was changed and must be saved.
        /// </summary>
        public event Action Dirty;

        public event PropertyChangedEventHandler PropertyChanged;

        public Curve(CurveEvaluator parent, string color, int? maxControlPoints)
        {
            Parent = parent;
            Color = color;
            m_maxControlPoints = maxControlPoints;
            ControlPoints = new BindingList<ControlPoint>();
            BezierPoints = new ObservableCollection<Point>();
            BezierScaling = new List<RelativePositionBezier>();
        }

        public CurveEvaluator Parent { get; private set; }

        public string Color { get; private set; }

        public bool IsSelected
        {
            get { return m_isSelected; }
            set
            {
                if (m_isSelected != value)
                {
                    m_isSelected = value;
                    PropertyChanged.Raise(this, "IsSelected");
                }
            }
        }

        public BindingList<ControlPoint> ControlPoints { get; private set; }

        /// <summary>
        /// Normalised bezier points: BezierPoints[i] shapes the segment from ControlPoints[i] to
        /// ControlPoints[i + 1].
        /// </summary>
        public ObservableCollection<Point> BezierPoints { get; private set; }

        /// <summary>
        /// Where each bezier point lies relative to its segment (BezierHelper.CalculateScaling), so that it
        /// follows the control points when they move.
        /// </summary>
        public List<RelativePositionBezier> BezierScaling { get; set; }

        /// <summary>
        /// Appends a point of this curve, unless the curve already holds the most points allowed.
        /// </summary>
        public void Add(ControlPoint controlPoint)
        {
            Insert(ControlPoints.Count, controlPoint);
        }

        /// <summary>
        /// Inserts a point of this curve at index, unless the curve already holds the most points allowed.
        /// On a bezier curve the segment the point splits gets straight bezier points on both sides.
        /// </summary>
        public void Insert(int index, ControlPoint controlPoint)
        {
            if (controlPoint.Parent != this || index < 0 || index > ControlPoints.Count ||
                m_maxControlPoints.HasValue && ControlPoints.Count >= m_maxControlPoints.Value)
            {
                return;
            }

            controlPoint.Dirty += OnDirty;
            ControlPoints.Insert(index, controlPoint);
            if (BezierPoints.Count > 0 && ControlPoints.Count > 1)
            {
                if (index > 0 && index < ControlPoints.Count - 1)
                {
                    BezierPoints[index - 1] = MidPoint(index - 1, index);
                }

                BezierPoints.Insert(Math.Min(index, BezierPoints.Count), index < ControlPoints.Count - 1 ? MidPoint(index, index + 1) : MidPoint(index - 1, index));
                BezierHelper.CalculateScaling(this);
            }

            Dirty.Raise();
        }

        /// <summary>
        /// Removes a point of this curve; on a bezier curve the two segments it joined become one straight one.
        /// </summary>
        public void Remove(ControlPoint controlPoint)
        {
            var index = ControlPoints.IndexOf(controlPoint);
            if (index < 0)
            {
                return;
            }

            controlPoint.Dirty -= OnDirty;
            ControlPoints.RemoveAt(index);
            if (BezierPoints.Count > 0)
            {
                BezierPoints.RemoveAt(Math.Min(index, BezierPoints.Count - 1));
                if (index > 0 && index < ControlPoints.Count)
                {
                    BezierPoints[index - 1] = MidPoint(index - 1, index);
                }

                BezierHelper.CalculateScaling(this);
            }

            Dirty.Raise();
        }

        public void Clear()
        {
            foreach (var controlPoint in ControlPoints)
            {
                controlPoint.Dirty -= OnDirty;
            }

            ControlPoints.Clear();
            BezierPoints.Clear();
            BezierScaling.Clear();
            Dirty.Raise();
        }

        public void AddBezierPoints(IEnumerable<Point> bezierPoints)
        {
            foreach (var bezierPoint in bezierPoints)
            {
                BezierPoints.Add(bezierPoint);
            }
        }

        /// <summary>
        /// Makes the views read every point's position again and the curve be drawn again (after the axes
        /// changed).
        /// </summary>
        public void Refresh()
        {
            ControlPoints.ResetBindings();
        }

        /// <summary>
        /// Raises the Dirty that changes made outside the control points (bezier points, a drag) did not raise.
        /// </summary>
        public void SendMissedDirty()
        {
            Dirty.Raise();
        }

        private Point MidPoint(int from, int to)
        {
            return new Point((ControlPoints[from].X + ControlPoints[to].X) / 2, (ControlPoints[from].Y + ControlPoints[to].Y) / 2);
        }

        private void OnDirty()
        {
            Dirty.Raise();
        }
    }
}
