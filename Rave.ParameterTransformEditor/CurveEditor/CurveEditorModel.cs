using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using rage.ToolLib;
using Rave.ParameterTransformEditor.CurveEditor.Axes;
using Rave.ParameterTransformEditor.CurveEditor.Curves;
using Rave.ParameterTransformEditor.CurveEditor.PiecewiseLinear;
using CurveColors = Rave.CurveEditor.Curves.CurveColors;
using CurveTypes = Rave.CurveEditor2.Curves.CurveTypes;

namespace Rave.ParameterTransformEditor.CurveEditor
{
    /// <summary>
    /// The curves of a parameter transform (piecewise linear, each in its own colour) on two axes.
    /// Points keep their x order.
    /// </summary>
    public class CurveEditorModel : ICurveEditorModel
    {
        private readonly CurveColors m_curveColors = new CurveColors();
        private readonly int m_maxCurves;
        private readonly int? m_maxControlPoints;

        public CurveEditorModel(IAxisModel xAxis, IAxisModel yAxis, int? maxCurves, int? maxControlPoints)
        {
            XAxis = xAxis;
            YAxis = yAxis;
            m_maxCurves = maxCurves.HasValue && maxCurves.Value > 0 ? maxCurves.Value : m_curveColors.MaxCurves;
            m_maxControlPoints = maxControlPoints;
            CurveEvaluators = new BindingList<ICurveEvaluator>();
        }

        public event Action<ICurveEvaluator> CurveAdded;

        public event Action<ICurveEvaluator> CurveRemoved;

        /// <summary>
        /// Raised when a point of a curve or a curve's point list changed.
        /// </summary>
        public event Action CurveEdited;

        public IAxisModel XAxis { get; private set; }

        public IAxisModel YAxis { get; private set; }

        public BindingList<ICurveEvaluator> CurveEvaluators { get; private set; }

        /// <summary>
        /// A new curve: a diagonal across the axes.
        /// </summary>
        public ICurve AddCurve(CurveTypes type)
        {
            ICurve curve = AddCurve(type, new Point[0]);
            if (curve != null)
            {
                PiecewiseLinearCurveEvaluator.PopulateCurve(curve, CanChangeValue, XAxis, YAxis);
            }

            return curve;
        }

        /// <summary>
        /// A new curve through the points (axis values), or null when no more curves are allowed or the
        /// type is not piecewise linear.
        /// </summary>
        public ICurve AddCurve(CurveTypes type, IEnumerable<Point> points)
        {
            if (type != CurveTypes.PiecewiseLinear || CurveEvaluators.Count >= m_maxCurves)
            {
                return null;
            }

            var evaluator = new PiecewiseLinearCurveEvaluator(this, m_curveColors.AcquireColor(), m_maxControlPoints);
            foreach (Point point in points)
            {
                evaluator.Curve.Add(new ControlPoint(evaluator.Curve, CanChangeValue) { X = point.X, Y = point.Y });
            }

            evaluator.Curve.Dirty += OnDirty;
            CurveEvaluators.Add(evaluator);
            CurveAdded.Raise(evaluator);
            return evaluator.Curve;
        }

        public void RemoveCurve(ICurve curve)
        {
            ICurveEvaluator evaluator = curve.Parent;
            if (CurveEvaluators.Remove(evaluator))
            {
                curve.Dirty -= OnDirty;
                m_curveColors.ReleaseColor(curve.Color);
                CurveRemoved.Raise(evaluator);
                evaluator.Dispose();
            }
        }

        /// <summary>
        /// Adds a point at a screen position (y up from the bottom), keeping the points in x order.
        /// </summary>
        public void AddPointToCurve(Point point, ICurve curve)
        {
            var controlPoint = new ControlPoint(curve, CanChangeValue) { XPos = point.X, YPos = point.Y };
            int index = 0;
            while (index < curve.ControlPoints.Count && curve.ControlPoints[index].X < controlPoint.X)
            {
                ++index;
            }

            curve.Insert(index, controlPoint);
        }

        /// <summary>
        /// A point stays between its neighbours on x.
        /// </summary>
        public bool CanChangeValue(ControlPoint controlPoint, double x, double y)
        {
            var points = controlPoint.Parent.ControlPoints;
            int index = points.IndexOf(controlPoint);
            return index < 0 ||
                   (index == 0 || points[index - 1].X <= x) && (index == points.Count - 1 || points[index + 1].X >= x);
        }

        private void OnDirty()
        {
            CurveEdited.Raise();
        }
    }
}
