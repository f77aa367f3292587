using System;
using System.Text;
using System.Windows;

using Rave.CurveEditor2.Axes;
using Rave.CurveEditor2.Curves;
using Rave.CurveEditor2.Helpers;

namespace Rave.CurveEditor2.CurveEvaluators
{
    /// <summary>
    /// Draws each segment as a quadratic bezier curve whose control point is the segment's bezier point
    /// (a segment without one is straight).
    /// </summary>
    public class BezierCurveEvaluator : CurveEvaluator
    {
        private readonly Tuple<ExtendedLineMode, ExtendedLineMode> m_extendedLines;

        public BezierCurveEvaluator(CurveEditorModel parent, string curveColor, int? maxControlPoints, Tuple<ExtendedLineMode, ExtendedLineMode> extendedLines)
            : base(parent, curveColor, maxControlPoints)
        {
            m_extendedLines = extendedLines;
        }

        /// <summary>
        /// Replaces the curve's points with the diagonal of PiecewiseLinearCurveEvaluator.PopulateCurve,
        /// straight (its bezier point in the middle).
        /// </summary>
        public static void PopulateCurve(Curve curve, Func<ControlPoint, double, double, bool> canChangeValueFunc, AxisModel xAxis, AxisModel yAxis)
        {
            PiecewiseLinearCurveEvaluator.PopulateCurve(curve, canChangeValueFunc, xAxis, yAxis);
            var first = curve.ControlPoints[0];
            var last = curve.ControlPoints[1];
            curve.AddBezierPoints(new[] { new Point((first.X + last.X) / 2, (first.Y + last.Y) / 2) });
            BezierHelper.CalculateScaling(curve);
        }

        /// <summary>
        /// The control point that makes the quadratic bezier segment from prev to next pass through p half
        /// way along it.
        /// </summary>
        public static Point GetBezier(Point p, Point prev, Point next)
        {
            return new Point(2 * p.X - (prev.X + next.X) / 2, 2 * p.Y - (prev.Y + next.Y) / 2);
        }

        protected override void Evaluate()
        {
            var points = Curve.ControlPoints;
            var geometry = new StringBuilder();
            for (var i = 0; i < points.Count; i++)
            {
                if (i == 0)
                {
                    geometry.Append("M ");
                }
                else if (i - 1 < Curve.BezierPoints.Count)
                {
                    geometry.Append(" Q ").Append(ToScreen(Curve.BezierPoints[i - 1].X, Curve.BezierPoints[i - 1].Y)).Append(" ");
                }
                else
                {
                    geometry.Append(" L ");
                }

                geometry.Append(ToScreen(points[i].X, points[i].Y));
            }

            AppendExtendedLines(geometry, m_extendedLines);
            CurveGeometry = geometry.ToString();
        }
    }
}
