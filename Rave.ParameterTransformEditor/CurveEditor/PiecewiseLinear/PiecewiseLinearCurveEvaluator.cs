using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using Rave.ParameterTransformEditor.CurveEditor.Curves;
using Rave.ParameterTransformEditor.CurveEditor.Axes;

namespace Rave.ParameterTransformEditor.CurveEditor.PiecewiseLinear
{
    /// <summary>
    /// Draws a curve as straight segments joining the control points, in the order they are stored.
    /// </summary>
    public class PiecewiseLinearCurveEvaluator : CurveEvaluator
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parent">Instance of the view model to which geometry is to be bound via the ControlGeometry property</param>
        public PiecewiseLinearCurveEvaluator(ICurveEditorModel parent, string curveColor, int? maxControlPoints)
            : base(parent, curveColor, maxControlPoints)
        {

        }

        /// <summary>
        /// Create the new geometry
        /// </summary>
        protected override void Evaluate()
        {
            // Create a curve Path Geometry string from the control points - 
            // M defines the starting point, L defines the line segments
            StringBuilder curveGeoStr = new StringBuilder();

            // Add the start 
            curveGeoStr.Append("M ");

            // Whether to append the start of the linear piece-wise curve
            bool isStartOfCurve = true;

            // With no control points, the geometry is just "M ". With one point, it ends in " L"
            // with no segment after it.
            foreach (ControlPoint controlPoint in this.Curve.ControlPoints)
            {
                if (isStartOfCurve)
                {
                    // The coordinates are appended using the invariant culture. A culture that uses
                    // a comma as the decimal separator would break the path syntax.
                    curveGeoStr.Append(Convert.ToString(controlPoint.XPos, CultureInfo.InvariantCulture));
                    curveGeoStr.Append(",");
                    curveGeoStr.Append(Convert.ToString(controlPoint.YPos, CultureInfo.InvariantCulture));
                    curveGeoStr.Append(" L");
                    isStartOfCurve = false;
                }
                else
                {
                    curveGeoStr.Append(" ");
                    curveGeoStr.Append(Convert.ToString(controlPoint.XPos, CultureInfo.InvariantCulture));
                    curveGeoStr.Append(",");
                    curveGeoStr.Append(Convert.ToString(controlPoint.YPos, CultureInfo.InvariantCulture));
                }
            }

            this.CurveGeometry = curveGeoStr.ToString(); ;
        }

        /// <summary>
        /// Replaces all existing points with two end points, one at the origin and one at the far
        /// corner of the axes, giving a single diagonal line.
        /// </summary>
        public static void PopulateCurve(ICurve curve, Func<ControlPoint, double, double, bool> canChangeValueFunc, IAxisModel xAxis, IAxisModel yAxis)
        {
            curve.Clear();

            curve.Add(new ControlPoint(curve, canChangeValueFunc)
            {
                X = 0,
                Y = 0
            });

            curve.Add(new ControlPoint(curve, canChangeValueFunc)
            {
                X = xAxis.Length,
                Y = yAxis.Length
            });
        }
    }
}
