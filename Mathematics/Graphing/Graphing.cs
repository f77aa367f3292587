/*
 * Builds cubic Bezier geometry for a function using x and y transforms supplied by the caller, so
 * a path can be made without a GraphDisplay; the construction matches GraphDisplay's function
 * overload.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Mathematics.Graphing {
    public class Graphing {
        /// <summary>
        /// Wraps f in the two transforms and returns one open figure holding segments cubic Bezier
        /// segments, from start to end.
        /// </summary>
        public static PathGeometry BezierFromFunction(Mathematics.BaseClasses.FunctionBase f, double start, double end, int segments, Function mXTransform, Function mYTransform) {
            var tf = new TransformedFunction(f, mXTransform, mYTransform);

            return BezierGeometry(tf, start, end, segments);
        }

        static PathGeometry BezierGeometry(TransformedFunction tf, double start, double end, int segments) {
            var PathFigure = new PathFigure();
            PathFigure.StartPoint = new Point(tf.Input(start), tf.Value(start));
            PathFigure.IsClosed = false;

            var f = new Func<double, double>(tf.Value);
            var Fd = new Func<double, double>(tf.Derivative);

            for (int i = 0; i < segments; i++) {
                var seg = i * (end - start) / segments + start;
                var xseg = tf.Input(seg);

                var segp = (i + 1) * (end - start) / segments + start;
                var xsegp = tf.Input(segp);

                // Each control point sits on the tangent at its own end of the step, a third of
                // the step's x span inward. Cp1 is (xseg + Δ/3, f(seg) + slope·Δ/3), where Δ =
                // xsegp − xseg, and Cp2 mirrors it from the end.
                var Cp1 = new Point((2 * xseg + xsegp) / 3, ((3 * f(seg)) - (xseg * Fd(seg)) + (xsegp * Fd(seg))) / 3);
                var Cp2 = new Point((2 * xsegp + xseg) / 3, ((3 * f(segp)) + (xseg * Fd(segp)) - (xsegp * Fd(segp))) / 3);
                var segPoint = new Point(xsegp, f(segp));

                var bs = new BezierSegment(Cp1, Cp2, segPoint, true);

                PathFigure.Segments.Add(bs);
            }

            return new PathGeometry { Figures = { PathFigure } };
        }
    }
}
