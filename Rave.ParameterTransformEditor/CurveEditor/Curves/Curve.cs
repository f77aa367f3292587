/*
 * Keeps a curve's control points in a BindingList and funnels every change into one Dirty event.
 * Adding, inserting, removing or clearing points raises it, and each held point's own Dirty is
 * forwarded while the point is in the list. Insert is the only way in (Add appends through it) and
 * enforces ownership, index range and the optional cap. IsSelected notifies only when the value
 * really changes.
 */
using System;
using System.ComponentModel;
using rage.ToolLib;
using WPFToolLib.Extensions;

namespace Rave.ParameterTransformEditor.CurveEditor.Curves
{
    /// <summary>
    /// The control points of a curve, at most maxControlPoints of them; a change of a point or of the
    /// list is passed on as Dirty.
    /// </summary>
    public class Curve : ICurve, INotifyPropertyChanged
    {
        private readonly int? m_maxControlPoints;
        private bool m_isSelected;

        public Curve(ICurveEvaluator parent, string color, int? maxControlPoints)
        {
            Parent = parent;
            Color = color;
            m_maxControlPoints = maxControlPoints;
            ControlPoints = new BindingList<ControlPoint>();
        }

        public event Action Dirty;

        public event PropertyChangedEventHandler PropertyChanged;

        public ICurveEvaluator Parent { get; private set; }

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

        public void Add(ControlPoint controlPoint)
        {
            Insert(ControlPoints.Count, controlPoint);
        }

        /// <summary>
        /// Inserts a point of this curve, unless the curve already holds the most points allowed.
        /// </summary>
        public void Insert(int index, ControlPoint controlPoint)
        {
            // These cases are rejected without raising anything: a point whose Parent is another
            // curve, an index outside 0..Count, or a full curve. With maxControlPoints 3 and three
            // points, Insert returns; a null maximum means no cap.
            if (controlPoint.Parent != this || index < 0 || index > ControlPoints.Count ||
                m_maxControlPoints.HasValue && ControlPoints.Count >= m_maxControlPoints.Value)
            {
                return;
            }

            // The point's Dirty is hooked here and unhooked by Remove and Clear, so a point that
            // has left the list no longer marks this curve dirty.
            controlPoint.Dirty += OnDirty;
            ControlPoints.Insert(index, controlPoint);
            Dirty.Raise();
        }

        public void Remove(ControlPoint controlPoint)
        {
            // Removing a point that is not in the list changes nothing and raises nothing.
            if (ControlPoints.Remove(controlPoint))
            {
                controlPoint.Dirty -= OnDirty;
                Dirty.Raise();
            }
        }

        public void Clear()
        {
            foreach (var controlPoint in ControlPoints)
            {
                controlPoint.Dirty -= OnDirty;
            }

            // Dirty is raised even when the list was already empty.
            ControlPoints.Clear();
            Dirty.Raise();
        }

        private void OnDirty()
        {
            Dirty.Raise();
        }
    }
}
