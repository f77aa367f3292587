using System;
using System.Text;

using Rave.CurveEditor2.Curves;

namespace Rave.CurveEditor2.CurveEvaluators
{
    /// <summary>
    /// Draws each segment as y = y0 + (y1 - y0) * t ^ exponent, t running 0 to 1 across the segment, with
    /// the exponent of the segment's first point.
    /// </summary>
    public class PiecewiseExponentialCurveEvaluator : CurveEvaluator
    {
        /// <summary>
        /// Straight pieces each segment is drawn with.
        /// </summary>
        private const int STEPS = 16;

        private readonly Tuple<ExtendedLineMode, ExtendedLineMode> m_extendedLines;

        public PiecewiseExponentialCurveEvaluator(CurveEditorModel parent, string curveColor, int? maxControlPoints, Tuple<ExtendedLineMode, ExtendedLineMode> extendedLines)
            : base(parent, curveColor, maxControlPoints)
        {
            m_extendedLines = extendedLines;
        }

        /// <summary>
        /// The value at t (0 to 1) of a segment from y0 to y1.
        /// </summary>
        public static double GetValue(double y0, double y1, double exponent, double t)
        {
            return y0 + (y1 - y0) * Math.Pow(t, exponent);
        }

        protected override void Evaluate()
        {
            var points = Curve.ControlPoints;
            var geometry = new StringBuilder();
            for (var i = 0; i < points.Count; i++)
            {
                if (i == 0)
                {
                    geometry.Append("M ").Append(ToScreen(points[0].X, points[0].Y));
                    continue;
                }

                for (var step = 1; step <= STEPS; step++)
                {
                    var t = (double)step / STEPS;
                    var x = points[i - 1].X + (points[i].X - points[i - 1].X) * t;
                    geometry.Append(" L ").Append(ToScreen(x, GetValue(points[i - 1].Y, points[i].Y, points[i - 1].Exponent, t)));
                }
            }

            AppendExtendedLines(geometry, m_extendedLines);
            CurveGeometry = geometry.ToString();
        }
    }
}
