using System;
using System.Linq;
using System.Windows;
using Rave.CurveEditor2;
using Rave.CurveEditor2.Axes;
using Rave.CurveEditor2.CurveEvaluators;
using Rave.CurveEditor2.Curves;
using Xunit;

namespace Tests.Editors
{
    public class CurveEditorTests
    {
        /// <summary>
        /// Axes showing 0..1 on 100 pixels each.
        /// </summary>
        private static CurveEditorModel NewModel(Func<Point?, Point?, Point, bool> movementRule = null)
        {
            return new CurveEditorModel(null, null, new AxisModel(0, 1, 100), new AxisModel(0, 1, 100), movementRule);
        }

        [Fact]
        public void NewLinearCurveIsTheDiagonalAndADoubleClickAddsAPointBetween()
        {
            var model = NewModel();
            var curve = model.AddCurve(CurveTypes.PiecewiseLinear);
            Assert.Equal("M 0,100 L 100,0", curve.Parent.CurveGeometry);

            model.AddPointToCurve(new Point(50, 25), curve);

            Assert.Equal(new[] { 0, 0.5, 1 }, curve.ControlPoints.Select(p => p.X));
            Assert.Equal(0.25, curve.ControlPoints[1].Y);
            Assert.Equal("M 0,100 L 50,75 L 100,0", curve.Parent.CurveGeometry);
        }

        [Fact]
        public void AxesMapValuesToTheScreenThroughZoomPanAndDisplayRange()
        {
            var model = NewModel();
            model.YAxis.Min = -24;
            model.YAxis.Max = 24;
            var point = model.AddCurve(CurveTypes.PiecewiseLinear).ControlPoints[1];

            point.YDisplay = 12;
            Assert.Equal(0.75, point.Y);

            model.XAxis.ZoomToCanvasPoint(50, 2);
            Assert.Equal(0.5, model.XAxis.GetValueFromScreen(50));
            Assert.Equal(150, point.XPos);
            Assert.StartsWith("M -50,", point.Parent.Parent.CurveGeometry);
        }

        [Fact]
        public void MovementRuleCanRefuseAMove()
        {
            // Points may not pass their neighbours in x.
            var model = NewModel((prev, next, p) => (prev == null || p.X > prev.Value.X) && (next == null || p.X < next.Value.X));
            var curve = model.AddCurve(CurveTypes.PiecewiseLinear);
            model.AddPointToCurve(new Point(50, 50), curve);
            var middle = curve.ControlPoints[1];

            middle.X = 1.5;
            Assert.Equal(0.5, middle.X);
            middle.X = 0.75;
            Assert.Equal(0.75, middle.X);
        }

        [Fact]
        public void ExponentShapesTheSegmentThatStartsAtThePoint()
        {
            var curve = NewModel().AddCurve(CurveTypes.PiecewiseExponential);

            curve.ControlPoints[0].Exponent = 2;

            // Half way along, y = 0.5 ^ 2 = 0.25, drawn 25 pixels up.
            Assert.Contains(" L 50,75 ", curve.Parent.CurveGeometry);
        }

        [Fact]
        public void BezierCurveKeepsOneBezierPointPerSegment()
        {
            var model = NewModel();
            var curve = model.AddCurve(CurveTypes.Bezier);
            Assert.Equal(new Point(0.5, 0.5), curve.BezierPoints.Single());
            Assert.Equal("M 0,100 Q 50,50 100,0", curve.Parent.CurveGeometry.Substring(0, 21));

            model.AddPointToCurve(new Point(50, 0), curve);
            Assert.Equal(new[] { new Point(0.25, 0), new Point(0.75, 0.5) }, curve.BezierPoints);
            Assert.Equal(2, curve.BezierScaling.Count);

            curve.Remove(curve.ControlPoints[1]);
            Assert.Equal(new Point(0.5, 0.5), curve.BezierPoints.Single());

            // A handle dragged to a point becomes the control point that makes the segment pass
            // through it: a quadratic bezier is at 0.25 * start + 0.5 * control + 0.25 * end half way.
            Point control = BezierCurveEvaluator.GetBezier(new Point(1, 3), new Point(0, 0), new Point(2, 2));
            Assert.Equal(new Point(1, 3), new Point(0.5 * control.X + 0.25 * 2, 0.5 * control.Y + 0.25 * 2));
        }

        [Fact]
        public void RemovingACurveGivesItsColourBackAndTellsListeners()
        {
            var model = new CurveEditorModel(1, null, new AxisModel(0, 1, 100), new AxisModel(0, 1, 100), null);
            CurveEvaluator removed = null;
            model.CurveRemoved += e => removed = e;
            var curve = model.AddCurve(CurveTypes.PiecewiseLinear);
            Assert.False(model.CanAddCurve);

            model.RemoveCurve(curve);

            Assert.Same(curve.Parent, removed);
            Assert.Equal(curve.Color, model.AddCurve(CurveTypes.Bezier).Color);
        }
    }
}
