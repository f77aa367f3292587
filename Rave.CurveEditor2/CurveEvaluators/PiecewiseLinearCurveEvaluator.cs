using System;
using System.Text;

using Rave.CurveEditor2.Axes;
using Rave.CurveEditor2.Curves;

namespace Rave.CurveEditor2.CurveEvaluators
{
    /// <summary>
    /// Draws a curve as straight segments joining its points.
    /// </summary>
    public class PiecewiseLinearCurveEvaluator : CurveEvaluator
    {
        public PiecewiseLinearCurveEvaluator(CurveEditorModel parent, string curveColor, int? maxControlPoints)
            : base(parent, curveColor, maxControlPoints)
        {
        }

        /// <summary>
        /// Replaces the curve's points with a diagonal across the part of the axes on screen: from the
        /// bottom left to the top right.
        /// </summary>
        public static void PopulateCurve(Curve curve, Func<ControlPoint, double, double, bool> canChangeValueFunc, AxisModel xAxis, AxisModel yAxis)
        {
            curve.Clear();
            curve.Add(new ControlPoint(curve, canChangeValueFunc) { X = xAxis.GetValueFromScreen(0), Y = yAxis.GetValueFromScreen(0) });
            curve.Add(new ControlPoint(curve, canChangeValueFunc) { X = xAxis.GetValueFromScreen(xAxis.Length), Y = yAxis.GetValueFromScreen(yAxis.Length) });
        }

        protected override void Evaluate()
        {
            var geometry = new StringBuilder();
            foreach (var controlPoint in Curve.ControlPoints)
            {
                geometry.Append(geometry.Length == 0 ? "M " : " L ").Append(ToScreen(controlPoint.X, controlPoint.Y));
            }

            CurveGeometry = geometry.ToString();
        }
    }
}
