namespace Rave.CurveEditor2
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media.Media3D;
    using Rave.CurveEditor2.Axes;
    using Rave.CurveEditor2.CurveEvaluators;
    using Rave.CurveEditor2.Curves;
    using Rave.CurveEditor2.Helpers;
    using rage.ToolLib;
    using CurveColors = Rave.CurveEditor.Curves.CurveColors;

    /// <summary>
    /// The model for a curve editor.
    /// </summary>
    public class CurveEditorModel : IDisposable
    {
        /// <summary>
        /// The function used to determine if a control point can be moved.
        /// </summary>
        private readonly Func<Point?, Point?, Point, bool> m_controlPointMovementFunc;

        /// <summary>
        /// The maximum number of control points allowed.
        /// </summary>
        private readonly int? m_maxControlPoints;

        /// <summary>
        /// The maximum number of curves allowed.
        /// </summary>
        private readonly int m_maxCurves;

        /// <summary>
        /// Raised when the CanAddCurve property changes.
        /// </summary>
        public event Action CanAddCurveChanged;

        /// <summary>
        /// Raised when a curve is added to the model.
        /// </summary>
        public event Action<CurveEvaluator> CurveAdded;

        /// <summary>
        /// Raised when a curve is removed from the model.
        /// </summary>
        public event Action<CurveEvaluator> CurveRemoved;

        /// <summary>
        /// Raised when a curve has changed.
        /// </summary>
        public event Action CurveEdited;

        #region Construction/Destruction

        /// <summary>
        /// Initializes a new instance of the <see cref="CurveEditorModel"/> class.
        /// </summary>
        /// <param name="maxCurves">The maximum number of curves.</param>
        /// <param name="maxControlPoints">The maximum number of control points.</param>
        /// <param name="xAxisModel">The x-axis model.</param>
        /// <param name="yAxisModel">The y-axis model.</param>
        /// <param name="controlPointMovementFunc">The control point movement function.</param>
        public CurveEditorModel(int? maxCurves, int? maxControlPoints, AxisModel xAxisModel, AxisModel yAxisModel, Func<Point?, Point?, Point, bool> controlPointMovementFunc)
        {
            // A null or non-positive maxCurves means there is no caller limit, so the cap becomes
            // CurveColors.MaxCurves, one curve for each available colour.
            if (!maxCurves.HasValue)
            {
                maxCurves = 0;
            }

            if (xAxisModel == null)
            {
                throw new ArgumentNullException("xAxisModel");
            }

            if (yAxisModel == null)
            {
                throw new ArgumentNullException("yAxisModel");
            }

            this.XAxis = xAxisModel;
            // Any change to an axis range refreshes every curve. Dispose removes these handlers
            // again.
            this.XAxis.MinMaxChanged += this.OnMinMaxChanged;

            this.YAxis = yAxisModel;
            this.YAxis.MinMaxChanged += this.OnMinMaxChanged;

            m_controlPointMovementFunc = controlPointMovementFunc;

            this.CurveColors = new CurveColors();
            m_maxCurves = maxCurves.Value;
            if (m_maxCurves <= 0)
            {
                m_maxCurves = CurveColors.MaxCurves;
            }

            m_maxControlPoints = maxControlPoints;
            // Fewer than two points cannot make a segment, so any limit below 2 is treated as no
            // limit at all.
            if (m_maxControlPoints.HasValue && m_maxControlPoints.Value < 2)
            {
                m_maxControlPoints = null;
            }

            this.CurveEvaluators = new BindingList<CurveEvaluator>();
            this.Curves = new List<Curve>();
        }
        #endregion Construction/Destruction

        #region Properties

        /// <summary>
        /// The CurveColors class is a helper to acquire unique colors.
        /// </summary>
        private CurveColors CurveColors { get; set; }

        /// <summary>
        /// Gets a value indicating whether we can add a curve.
        /// </summary>
        public bool CanAddCurve
        {
            // The count is checked against the cap before each add. Every add or removal raises
            // CanAddCurveChanged, so bindings can read it again.
            get { return this.Curves.Count < m_maxCurves; }
        }

        /// <summary>
        /// Gets the list of curve evaluators.
        /// </summary>
        public BindingList<CurveEvaluator> CurveEvaluators { get; private set; }

        /// <summary>
        /// Gets the curves.
        /// </summary>
        private List<Curve> Curves { get; set; }

        /// <summary>
        /// Gets the model for the x-axis.
        /// </summary>
        public AxisModel XAxis { get; private set; }

        /// <summary>
        /// Gets the model for the y-axis.
        /// </summary>
        public AxisModel YAxis { get; private set; }

        #endregion Properties

        #region Public methods
        /// <summary>
        /// Adds a new curve.
        /// </summary>
        /// <param name="type">The type of curve to add.</param>
        /// <returns>The new curve if successful; otherwise null.</returns>
        public Curve AddCurve(CurveTypes type)
        {
            if (!this.CanAddCurve)
            {
                return null;
            }

            switch (type)
            {
                case CurveTypes.PiecewiseLinear:
                    {
                        Curve curve = this.AddCurve(new PiecewiseLinearCurveEvaluator(this, this.CurveColors.AcquireColor(), m_maxControlPoints));
                        PiecewiseLinearCurveEvaluator.PopulateCurve(curve, this.CanChangeValue, this.XAxis, this.YAxis);
                        return curve;
                    }

                case CurveTypes.PiecewiseExponential:
                    {
                        Curve curve = this.AddCurve(new PiecewiseExponentialCurveEvaluator(this, this.CurveColors.AcquireColor(), m_maxControlPoints, null));
                        // The exponential curve is filled by the linear evaluator's PopulateCurve,
                        // so both start with the same points.
                        PiecewiseLinearCurveEvaluator.PopulateCurve(curve, this.CanChangeValue, this.XAxis, this.YAxis);
                        return curve;
                    }

                case CurveTypes.Bezier:
                    {
                        Curve curve = this.AddCurve(new BezierCurveEvaluator(this, this.CurveColors.AcquireColor(), m_maxControlPoints, null));
                        BezierCurveEvaluator.PopulateCurve(curve, this.CanChangeValue, this.XAxis, this.YAxis);
                        return curve;
                    }
            }

            // A type without a case here, such as HorizontalLine, adds nothing and returns null.
            return null;
        }

        /// <summary>
        /// Adds a new curve with existing control points.
        /// </summary>
        /// <param name="type">The type of curve to add.</param>
        /// <param name="points">The control points.</param>
        /// <returns>The new curve if successful; otherwise null.</returns>
        public Curve AddCurve(CurveTypes type, IEnumerable<Point> points)
        {
            if (!this.CanAddCurve)
            {
                return null;
            }

            Curve curve = null;
            switch (type)
            {
                case CurveTypes.PiecewiseLinear:
                    curve = this.AddCurve(new PiecewiseLinearCurveEvaluator(this, this.CurveColors.AcquireColor(), m_maxControlPoints));
                    break;
            }

            if (curve != null)
            {
                foreach (var p in points)
                {
                    curve.Add(new ControlPoint(curve, this.CanChangeValue) { X = p.X, Y = p.Y });
                }

                return curve;
            }

            return null;
        }

        /// <summary>
        /// Adds a new curve with existing control points.
        /// </summary>
        /// <param name="type">The type of curve to add.</param>
        /// <param name="points">The control points.</param>
        /// <param name="extendedLines">Whether the curve has extended lines to infinity or if they are contracted.</param>
        /// <param name="color">The color of the curve.</param>
        /// <returns>The new curve if successful; otherwise null.</returns>
        public Curve AddCurve(CurveTypes type, IEnumerable<Point3D> points, Tuple<ExtendedLineMode, ExtendedLineMode> extendedLines = null, string color = null)
        {
            // A colour is acquired before the CanAddCurve check, so a refused add still takes a
            // colour, and a type other than PiecewiseExponential does too.
            if (color == null)
            {
                color = this.CurveColors.AcquireColor();
            }

            if (!this.CanAddCurve)
            {
                return null;
            }

            Curve curve = null;
            switch (type)
            {
                case CurveTypes.PiecewiseExponential:
                    curve = this.AddCurve(new PiecewiseExponentialCurveEvaluator(this, color, m_maxControlPoints, extendedLines));
                    break;
            }

            if (curve != null)
            {
                foreach (var p in points)
                {
                    // The Z part of each Point3D holds the exponent of the control point.
                    curve.Add(new ControlPoint(curve, this.CanChangeValue) { X = p.X, Y = p.Y, Exponent = p.Z });
                }

                return curve;
            }

            return null;
        }

        /// <summary>
        /// Adds a horizontal line curve.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="y">The y-value of the line.</param>
        /// <param name="x1">The x1-value.</param>
        /// <param name="x2">The x2-value.</param>
        /// <param name="color">The color of the curve.</param>
        /// <returns>The curve if successful; otherwise null.</returns>
        public Curve AddHorizontalLine(CurveTypes type, double y, double x1, double x2, string color = null)
        {
            // As in the other overloads, the colour is acquired before the capacity check and
            // before the type is known.
            if (color == null)
            {
                color = this.CurveColors.AcquireColor();
            }

            if (!this.CanAddCurve)
            {
                return null;
            }

            Curve curve = null;
            switch (type)
            {
                case CurveTypes.HorizontalLine:
                    curve = this.AddCurve(new HorizontalLineEvaluator(this, color));
                    break;
            }

            if (curve != null)
            {
                // A horizontal line always has exactly two points at the same y. The order is x1
                // then x2 as given, and they are not sorted.
                curve.Add(new ControlPoint(curve, this.CanChangeValue) { X = x1, Y = y });
                curve.Add(new ControlPoint(curve, this.CanChangeValue) { X = x2, Y = y });
                return curve;
            }

            return null;
        }

        /// <summary>
        /// Adds a new curve with existing control points.
        /// </summary>
        /// <param name="type">The type of curve to add.</param>
        /// <param name="points">The control points.</param>
        /// <param name="bezierPoints">The bezier points.</param>
        /// <param name="extendedLines">Whether the curve has extended lines to infinity or if they are contracted.</param>
        /// <param name="color">The color of the curve.</param>
        /// <returns>The new curve if successful; otherwise null.</returns>
        public Curve AddCurve(CurveTypes type, IEnumerable<Point> points, IEnumerable<Point> bezierPoints, Tuple<ExtendedLineMode, ExtendedLineMode> extendedLines = null, string color = null)
        {
            // As in the other overloads, the colour is acquired before the capacity check and
            // before the type is known.
            if (color == null)
            {
                color = this.CurveColors.AcquireColor();
            }

            if (!this.CanAddCurve)
            {
                return null;
            }

            Curve curve = null;
            switch (type)
            {
                case CurveTypes.Bezier:
                    curve = this.AddCurve(new BezierCurveEvaluator(this, color, m_maxControlPoints, extendedLines));
                    break;
            }

            if (curve != null)
            {
                foreach (var p in points)
                {
                    curve.Add(new ControlPoint(curve, this.CanChangeValue) { X = p.X, Y = p.Y });
                }

                // The Bézier points are added only after every control point is in place, and the
                // scaling is then worked out from both sets.
                curve.AddBezierPoints(bezierPoints);
                BezierHelper.CalculateScaling(curve);

                return curve;
            }

            return null;
        }

        /// <summary>
        /// Adds a point to a curve
        /// </summary>
        /// <param name="point">The point to add.</param>
        /// <param name="curve">The curve.</param>
        public void AddPointToCurve(Point point, Curve curve)
        {
            var controlPoint = new ControlPoint(curve, this.CanChangeValue) { XPos = point.X, YPos = point.Y };

            int index = 0;
            // The scan stops at the last index, so a point right of every existing point goes
            // before the last one, not after it. On an empty curve the index stays 0.
            while (index < (curve.ControlPoints.Count - 1) && curve.ControlPoints[index].X < controlPoint.X)
            {
                ++index;
            }

            curve.Insert(index, controlPoint);
        }

        /// <summary>
        /// Straightens out part of a bezier curve.
        /// </summary>
        /// <param name="point">The point.</param>
        /// <param name="curve">The curve.</param>
        public void StraightenBezier(Point point, Curve curve)
        {
            var controlPoint = new ControlPoint(curve, this.CanChangeValue) { XPos = point.X, YPos = point.Y };

            int index = 0;
            while (index < (curve.ControlPoints.Count - 1) && curve.ControlPoints[index].X < controlPoint.X)
            {
                ++index;
            }

            index -= 1;
            if (index >= 0 && index < curve.BezierPoints.Count)
            {
                // The segment's Bézier point is set to the midpoint of its two control points. For
                // example, points (0, 0) and (4, 2) give (2, 1), which makes the segment a
                // straight line.
                curve.BezierPoints[index] = new Point((curve.ControlPoints[index + 1].X - curve.ControlPoints[index].X) / 2.0 + curve.ControlPoints[index].X, (curve.ControlPoints[index + 1].Y - curve.ControlPoints[index].Y) / 2.0 + curve.ControlPoints[index].Y);
                // The scaling is worked out again after the Bézier point moves, just as it is
                // after Bézier points are loaded in AddCurve.
                BezierHelper.CalculateScaling(curve);
            }
        }
        #region Removing curves

        /// <summary>
        /// Removes a curve from the model.
        /// </summary>
        /// <param name="curve">The curve to be removed.</param>
        public void RemoveCurve(Curve curve)
        {
            // Curves and CurveEvaluators are filled in the same order in the private AddCurve, so
            // one index removes the matching entry from both lists.
            int index = this.Curves.IndexOf(curve);
            CurveEvaluator curveEvaluator = curve.Parent;
            // Listeners are told before the curve is taken out, so they can still find it in both
            // lists and read its evaluator.
            this.CurveRemoved.Raise(curveEvaluator);

            // The Dirty handler is detached before disposal, so later changes to this curve no
            // longer raise CurveEdited.
            curve.Dirty -= this.OnDirty;

            this.Curves.RemoveAt(index);
            this.CurveColors.ReleaseColor(curve.Color);

            this.CurveEvaluators.RemoveAt(index);
            curveEvaluator.Dispose();
            CanAddCurveChanged.Raise();
        }

        /// <summary>
        /// Removes all curves.
        /// </summary>
        public void RemoveCurves()
        {
            // The evaluators are copied first because RemoveCurve removes from CurveEvaluators,
            // and a BindingList must not change while it is being enumerated.
            List<CurveEvaluator> curves = this.CurveEvaluators.ToList();
            foreach (var curveEvaluator in curves)
            {
                RemoveCurve(curveEvaluator.Curve);
            }
        }
        #endregion Removing curves

        /// <summary>
        /// Dispose method.
        /// </summary>
        public void Dispose()
        {
            // The curves are removed before the axis handlers are detached. Each removal raises
            // CurveRemoved and disposes its evaluator.
            this.RemoveCurves();
            this.XAxis.MinMaxChanged -= this.OnMinMaxChanged;
            this.YAxis.MinMaxChanged -= this.OnMinMaxChanged;
        }
        #endregion Public methods
        #region Private methods

        /// <summary>
        /// Handler for when the min/max values change on the axes.
        /// </summary>
        private void OnMinMaxChanged()
        {
            foreach (var curve in this.Curves)
            {
                curve.Refresh();
            }
        }

        /// <summary>
        /// Adds a new curve.
        /// </summary>
        /// <param name="curveEvaluator">The curve evaluator.</param>
        /// <returns>The curve if successful; otherwise null.</returns>
        private Curve AddCurve(CurveEvaluator curveEvaluator)
        {
            // The evaluator and its curve are added at the same position in both lists.
            // RemoveCurve depends on this matching order.
            this.CurveEvaluators.Add(curveEvaluator);
            this.Curves.Add(curveEvaluator.Curve);
            curveEvaluator.Curve.Dirty += this.OnDirty;

            // CurveAdded is raised only once the curve is in both lists and its Dirty handler is
            // attached.
            this.CurveAdded.Raise(curveEvaluator);
            this.CanAddCurveChanged.Raise();

            return curveEvaluator.Curve;
        }

        /// <summary>
        /// Handler for when a curve becomes dirty.
        /// </summary>
        private void OnDirty()
        {
            this.CurveEdited.Raise();
        }
        #endregion Private methods

        #region Global Functions

        /// <summary>
        /// Determines if a control point can change its value.
        /// </summary>
        /// <param name="controlPoint">The control point with a new value.</param>
        /// <param name="x">The new x value.</param>
        /// <param name="y">The new y value.</param>
        /// <returns>True if the control point can change its value; false otherwise.</returns>
        public bool CanChangeValue(ControlPoint controlPoint, double x, double y)
        {
            bool valid = true;
            // With no movement rule, every move is allowed.
            if (m_controlPointMovementFunc != null)
            {
                var controlPoints = controlPoint.Parent.ControlPoints;
                int index = controlPoints.IndexOf(controlPoint);
                // A point not yet on its parent curve, such as one still being built, skips the
                // rule and is allowed.
                if (index >= 0)
                {
                    // Its neighbours are passed as they stand before the move. For the first or
                    // last point the missing neighbour is null.
                    int iPrev = index - 1;
                    Point? prev = null;
                    if (iPrev >= 0 && index < controlPoints.Count)
                    {
                        prev = new Point(controlPoints[iPrev].X, controlPoints[iPrev].Y);
                    }

                    int iNext = index + 1;
                    Point? next = null;
                    if (iNext >= 0 && iNext < controlPoints.Count)
                    {
                        next = new Point(controlPoints[iNext].X, controlPoints[iNext].Y);
                    }

                    // The caller's rule decides using the previous point, the next point and the
                    // proposed new position.
                    valid = m_controlPointMovementFunc(prev, next, new Point(x, y));
                }
            }

            return valid;
        }
        #endregion Global Functions
    }
}
