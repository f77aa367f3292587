/*
 * A WPF control that plots functions, parametric curves, points, ticks, grids and labels on
 * DisplayCanvas, adding new shapes on each call. World coordinates pass through mXTransform and
 * mYTransform. These are linear maps from the XLeft–XRight and YTop–YBottom bounds to the canvas's
 * current ActualWidth and ActualHeight, read again on every use. The bounds must therefore be set
 * and the canvas laid out before drawing, and shapes already added keep the positions computed at
 * that time. Curves and functions are split into equal parameter steps, and each step becomes a
 * Bezier segment of one open PathFigure.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Mathematics.Graphing {
    /// <summary>
    /// Interaction logic for GraphDisplay.xaml
    /// </summary>
    public partial class GraphDisplay : UserControl {
        public double YTop { get; set; }

        public double YBottom { get; set; }

        public double XLeft { get; set; }

        public double XRight { get; set; }

        public double GraphHeight { get; set; }

        public double GraphWidth { get; set; }

        /// <summary>
        /// Maps x so that XLeft lands at 0 and XRight at the canvas width: with XLeft −10, XRight
        /// 10 and width 400, x = 0 goes to 200.
        /// </summary>
        Function mXTransform;

        /// <summary>
        /// Maps y so that YTop lands at 0 and YBottom at the canvas height, which flips the axis
        /// when YTop &gt; YBottom. With YTop 5, YBottom −5 and height 200 the scale is −20, so y =
        /// 5 goes to 0 and y = −5 to 200.
        /// </summary>
        Function mYTransform;

        public Point Origin {
            get
            {
                return mOrigin;
            }
            set
            {
                mOrigin = value;
            }
        }

        Point mOrigin = new Point(0, 0);

        public GraphDisplay() {
            InitializeComponent();

            // The second lambda in each pair is the constant slope of the first map, in pixels per
            // world unit.
            mXTransform = new Function(x => (DisplayCanvas.ActualWidth / (XRight - XLeft)) * (x - XLeft), 
                                       x => DisplayCanvas.ActualWidth / (XRight - XLeft));
            mYTransform = new Function(y => (DisplayCanvas.ActualHeight / (YBottom - YTop)) * (y - YTop), 
                                       y => DisplayCanvas.ActualHeight / (YBottom - YTop));
        }

        /// <summary>
        /// Removes every shape added through any Add method; the bounds and transforms stay as they
        /// are.
        /// </summary>
        public void Clear() {
            DisplayCanvas.Children.Clear();
        }

        /// <summary>
        /// Pixels per world unit along x, the same value as the slope of the x map.
        /// </summary>
        double XScale {
            get {
                return DisplayCanvas.ActualWidth / (XRight - XLeft);
            }
        }

        /// <summary>
        /// Divides by YTop − YBottom, so this is the negation of the y map's slope and is positive
        /// when YTop is above YBottom.
        /// </summary>
        double YScale {
            get {
                return DisplayCanvas.ActualHeight / (YTop - YBottom);
            }
        }

        /// <summary>
        /// Approximates a function with quadratic Bezier segments. Each segment's single control
        /// point is where the tangent lines at the two ends of its step cross. The slopes come from
        /// tf.Derivative, and the canvas x values come from tf.Input.
        /// </summary>
        PathGeometry QuadraticBezierGeometry(TransformedFunction tf, double start, double end, int segments) {
            var PathFigure = new PathFigure();
            PathFigure.StartPoint = new Point(tf.Input(start), tf.Value(start));
            PathFigure.IsClosed = false;

            var f = new Func<double, double>(tf.Value);
            var Fd = new Func<double, double>(tf.Derivative);

            for (int i = 0; i < segments; i++) {
                // Step boundaries are start + i·(end − start)/segments: start 0, end 10 and 4
                // segments give 0, 2.5, 5, 7.5 and 10. Zero segments leave the figure holding only
                // its start point.
                var seg = i * (end - start) / segments + start;
                var xseg = tf.Input(seg);

                var segp = (i + 1) * (end - start) / segments + start;
                var xsegp = tf.Input(segp);

                // The difference of the end slopes is the denominator of the crossing point. Equal
                // slopes mean parallel tangents that never meet, which the assert reports in debug
                // builds.
                var d = Fd(segp) - Fd(seg);
                Debug.Assert(d != 0);

                // Solves f(seg) + m1·(X − xseg) = f(segp) + m2·(X − xsegp) for X, with m1 and m2
                // the slopes at the two ends.
                var x = f(seg) - f(segp) - xseg * Fd(seg) + xsegp * Fd(segp);
                x /= d;

                // Height of the crossing, (m2·b1 − m1·b2)/(m2 − m1) with b1 and b2 the tangents'
                // intercepts, rearranged over −d.
                var y = f(segp) * Fd(seg) - (f(seg) + (xsegp - xseg) * Fd(seg)) * Fd(segp);
                y /= -(d);

                var cp = new Point(x, y);
                var segPoint = new Point(xsegp, f(segp));

                var qbs = new QuadraticBezierSegment(cp, segPoint, true);

                PathFigure.Segments.Add(qbs);
            }

            return new PathGeometry { Figures = { PathFigure } };
        }

        /// <summary>
        /// Turns each step into a cubic Bezier from the values and slopes at both ends. The control
        /// points lie on the end tangents, a third of the step's x span in from each end.
        /// </summary>
        PathGeometry BezierGeometry(TransformedFunction tf, double start, double end, int segments) {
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

                // With xseg 0, xsegp 3, a start value of 0 and slope 0, Cp1 is (1, 0). With an end
                // value of 9 and slope 6, Cp2 is (2, 9 − 6) = (2, 3).
                var Cp1 = new Point((2 * xseg + xsegp) / 3, ((3 * f(seg)) - (xseg * Fd(seg)) + (xsegp * Fd(seg))) / 3);
                var Cp2 = new Point((2 * xsegp + xseg) / 3, ((3 * f(segp)) + (xseg * Fd(segp)) - (xsegp * Fd(segp))) / 3);
                var segPoint = new Point(xsegp, f(segp));

                var bs = new BezierSegment(Cp1, Cp2, segPoint, true);

                PathFigure.Segments.Add(bs);
            }

            return new PathGeometry { Figures = { PathFigure } };
        }

        /// <summary>
        /// Splits a parametric curve into equal parameter steps and has an AjustingBezierBuilder
        /// add each step's segments to the shared figure.
        /// </summary>
        PathGeometry BezierGeometry(TransformedCurve tc, double start, double end, int segments) {
            var PathFigure = new PathFigure();
            PathFigure.StartPoint = new Point(tc.X(start), tc.Y(start));
            PathFigure.IsClosed = false;


            var mFrontierQueue = new System.Collections.Generic.Stack<double>();

            // Pushing from the last boundary down leaves the first boundary on top, so pops come
            // out in increasing order; segments + 1 values go in.
            for (int i = segments; i >= 0; i--)
            {
                var mFrontier = i * (end - start) / segments + start;
                mFrontierQueue.Push(mFrontier);
            }


            for (int i = 0; i < segments; i++)
            {
                // Pop takes this step's beginning, while Peek leaves its end on the stack as the
                // next step's beginning. Neighbouring steps therefore share a boundary, and one
                // value is left once the loop ends.
                var beg = mFrontierQueue.Pop();
                var end2 = mFrontierQueue.Peek();


                var bb = new AjustingBezierBuilder(tc, beg, end2);
                bb.AddTo(PathFigure);


            }

            return new PathGeometry { Figures = { PathFigure } };
        }

        /// <summary>
        /// Draws c between parameters start and end through the canvas transforms, as one new Path
        /// styled from style.
        /// </summary>
        public void AddCurve(Mathematics.BaseClasses.CurveBase c, double start, double end, int segments, GraphStyle style) {
            var p = new Path();
            var tc = new TransformedCurve(c, mXTransform, mYTransform);

            p.Data = BezierGeometry(tc, start, end, segments);
            p.Fill = style.Fill;
            p.Stroke = style.Stroke;
            p.StrokeThickness = style.Thickness;

            DisplayCanvas.Children.Add(p);
        }

        /// <summary>
        /// Draws a circle of diameter 2·Radius. Subtracting Radius from the mapped coordinates puts
        /// its centre, not its top-left corner, on the point.
        /// </summary>
        public void AddPoint(Point p, GraphStyle style) {
            var ell = new Ellipse();
            ell.Height = style.Radius * 2;
            ell.Width = style.Radius * 2;

            ell.Stroke = style.Stroke;
            ell.Fill = style.Fill;
            ell.StrokeThickness = style.Thickness;

            DisplayCanvas.Children.Add(ell);

            double top = 0;
            double left = 0;

            top = mYTransform.Value(p.Y) - style.Radius;
            left = mXTransform.Value(p.X) - style.Radius;

            ell.SetValue(Canvas.LeftProperty, left);
            ell.SetValue(Canvas.TopProperty, top);
        }

        public void AddPoints(System.Collections.Generic.List<Point> points, GraphStyle style) {
            foreach (var p in points) {
                AddPoint(p, style);
            }
        }

        /// <summary>
        /// Writes y as text beside a horizontal tick at (x, y). The left label ends Radius +
        /// RightMargin before the tick's centre, and the right label starts Radius + LeftMargin
        /// after it; both are centred vertically on y.
        /// </summary>
        public void AddHorizontalTickLabel(double x, double y, LabelStyle style) {
            // This text is only measured, for its width and height, to place the TextBlocks; it is
            // never added to the canvas.
            var formatText = new FormattedText(y.ToString(style.Format), System.Globalization.CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, new Typeface(this.FontFamily.Source), FontSize, style.Fill);


            if (style.IsVisibleOnLeft) {
                //Left Label

                var tb = new TextBlock { Text = y.ToString(style.Format), Background = this.Background };

                tb.SetValue(Canvas.LeftProperty, mXTransform.Value(x) - formatText.Width - style.Radius - style.RightMargin);
                tb.SetValue(Canvas.TopProperty, mYTransform.Value(y) - formatText.Height / 2.0);

                DisplayCanvas.Children.Add(tb);
            }

            //Right Label
            if (style.IsVisibleOnRight) {
                var tb = new TextBlock { Text = y.ToString(style.Format), Background = this.Background };

                tb.SetValue(Canvas.LeftProperty, mXTransform.Value(x) + style.Radius + style.LeftMargin);
                tb.SetValue(Canvas.TopProperty, mYTransform.Value(y) - formatText.Height / 2.0);

                DisplayCanvas.Children.Add(tb);
            }
        }

        /// <summary>
        /// Draws one full cycle, from the curve's CycleStart to its CycleEnd.
        /// </summary>
        public void AddCyclicCurve(Mathematics.BaseClasses.CyclicCurveBase c, int segments, GraphStyle style) {
            var p = new Path();
            var tc = new TransformedCurve(c, mXTransform, mYTransform);

            p.Data = BezierGeometry(tc, c.CycleStart, c.CycleEnd, segments);
            p.Fill = style.Fill;
            p.Stroke = style.Stroke;
            p.StrokeThickness = style.Thickness;

            DisplayCanvas.Children.Add(p);
        }

        /// <summary>
        /// Like AddCurve but for an explicit function, which goes through the cubic BezierGeometry
        /// overload for functions.
        /// </summary>
        public void AddFunction(Mathematics.BaseClasses.FunctionBase f, double start, double end, int segments, GraphStyle style) {
            var p = new Path();
            var tf = new TransformedFunction(f, mXTransform, mYTransform);

            p.Data = BezierGeometry(tf, start, end, segments);
            p.Fill = style.Fill;
            p.Stroke = style.Stroke;
            p.StrokeThickness = style.Thickness;

            DisplayCanvas.Children.Add(p);
        }

        /// <summary>
        /// Places a tick at each multiple of spacing, from index ceil(YTop/spacing) to
        /// ceil(YBottom/spacing). Min and max let either bound be the larger one. YTop 5, YBottom
        /// −5 and spacing 2.5 give ticks at −5, −2.5, 0, 2.5 and 5.
        /// </summary>
        public void AddSpacedHorizontalTicks(double x, double spacing, GraphStyle style) {
            int s1 = (int)Math.Ceiling(YTop / spacing);
            int s2 = (int)Math.Ceiling(YBottom / spacing);

            for (int i = Math.Min(s1, s2); i <= Math.Max(s1, s2); i++) {
                AddHorizontalTick(x, i * spacing, style);
            }
        }

        /// <summary>
        /// Uses the same index range over XLeft and XRight, placing vertical ticks along the line
        /// at y.
        /// </summary>
        public void AddSpacedVerticalTicks(double y, double spacing, GraphStyle style) {
            int s1 = (int)Math.Ceiling(XLeft / spacing);
            int s2 = (int)Math.Ceiling(XRight / spacing);

            for (int i = Math.Min(s1, s2); i <= Math.Max(s1, s2); i++) {
                AddVerticalTick(i * spacing, y, style);
            }
        }

        /// <summary>
        /// Labels x at the canvas's top and bottom edges instead of beside a tick. Both labels are
        /// centred horizontally on x, and the bottom one ends at the bottom edge.
        /// </summary>
        public void AddVerticalLabel(double x, LabelStyle style) {
            var formatText = new FormattedText(x.ToString(style.Format), System.Globalization.CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, new Typeface(this.FontFamily.Source), FontSize, style.Fill);


            if (style.IsVisibleOnTop) {
                //Top label

                var tb = new TextBlock { Text = x.ToString(style.Format), Background = this.Background };

                // No Top is set for this label, so the canvas places it at its top edge.
                tb.SetValue(Canvas.LeftProperty, mXTransform.Value(x) - formatText.Width / 2.0);

                DisplayCanvas.Children.Add(tb);
            }

            //Bottom Label
            if (style.IsVisibleOnBottom) {
                var tb = new TextBlock { Text = x.ToString(style.Format), Background = this.Background };

                tb.SetValue(Canvas.LeftProperty, mXTransform.Value(x) - formatText.Width / 2.0);
                tb.SetValue(Canvas.TopProperty, DisplayCanvas.ActualHeight - formatText.Height);

                DisplayCanvas.Children.Add(tb);
            }
        }

        /// <summary>
        /// Writes x above and/or below a vertical tick at (x, y). Each label is centred on x and
        /// kept Radius plus the matching margin away from the tick's centre.
        /// </summary>
        public void AddVerticalTickLabel(double x, double y, LabelStyle style) {
            var formatText = new FormattedText(x.ToString(style.Format), System.Globalization.CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, new Typeface(this.FontFamily.Source), FontSize, style.Fill);


            if (style.IsVisibleOnTop) {
                //Top label

                var tb = new TextBlock { Text = x.ToString(style.Format), Background = this.Background };

                tb.SetValue(Canvas.LeftProperty, mXTransform.Value(x) - formatText.Width / 2.0);
                tb.SetValue(Canvas.TopProperty, mYTransform.Value(y) - formatText.Height - style.Radius - style.BottomMargin);

                DisplayCanvas.Children.Add(tb);
            }

            //Bottom Label
            if (style.IsVisibleOnBottom) {
                var tb = new TextBlock { Text = x.ToString(style.Format), Background = this.Background };

                tb.SetValue(Canvas.LeftProperty, mXTransform.Value(x) - formatText.Width / 2.0);
                tb.SetValue(Canvas.TopProperty, mYTransform.Value(y) + style.Radius + style.TopMargin);

                DisplayCanvas.Children.Add(tb);
            }
        }

        /// <summary>
        /// A full-height line at x, from the canvas's top to its bottom.
        /// </summary>
        public void AddVerticalRule(double x, GraphStyle style) {
            var p = new Path();
            var lg = new LineGeometry();

            lg.StartPoint = new Point(mXTransform.Value(x), 0);
            lg.EndPoint = new Point(mXTransform.Value(x), DisplayCanvas.ActualHeight);

            p.Data = lg;
            p.Fill = style.Fill;
            p.Stroke = style.Stroke;
            p.StrokeThickness = style.Thickness;

            DisplayCanvas.Children.Add(p);
        }

        /// <summary>
        /// A full-width line at y, from the canvas's left edge to its right edge.
        /// </summary>
        public void AddHorizontalRule(double y, GraphStyle style) {
            var p = new Path();
            var lg = new LineGeometry();

            lg.StartPoint = new Point(0, mYTransform.Value(y));
            lg.EndPoint = new Point(DisplayCanvas.ActualWidth, mYTransform.Value(y));

            p.Data = lg;
            p.Fill = style.Fill;
            p.Stroke = style.Stroke;
            p.StrokeThickness = style.Thickness;

            DisplayCanvas.Children.Add(p);
        }

        /// <summary>
        /// Labels y at the left and right canvas edges, centred vertically on y. The right label's
        /// right edge meets the canvas's right edge.
        /// </summary>
        public void AddHorizontalLabel(double y, LabelStyle style) {
            var formatText = new FormattedText(y.ToString(style.Format), System.Globalization.CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, new Typeface(this.FontFamily.Source), FontSize, style.Fill);


            if (style.IsVisibleOnLeft) {
                //Left Label

                var tb = new TextBlock { Text = y.ToString(style.Format), Background = this.Background };

                // The next Top assignment replaces this one, and with no Left set the label sits
                // at the canvas's left edge.
                tb.SetValue(Canvas.TopProperty, mYTransform.Value(y));
                tb.SetValue(Canvas.TopProperty, mYTransform.Value(y) - formatText.Height / 2.0);

                DisplayCanvas.Children.Add(tb);
            }

            //Right Label
            if (style.IsVisibleOnRight) {
                var tb = new TextBlock { Text = y.ToString(style.Format), Background = this.Background };

                tb.SetValue(Canvas.LeftProperty, (DisplayCanvas.ActualWidth - formatText.Width));
                tb.SetValue(Canvas.TopProperty, mYTransform.Value(y) - formatText.Height / 2.0);

                DisplayCanvas.Children.Add(tb);
            }
        }

        /// <summary>
        /// Draws horizontal rules every y units, then vertical rules every x units, over the same
        /// ceiling-based index ranges as the spaced ticks.
        /// </summary>
        public void AddGrid(double x, double y, GraphStyle style) {
            int s1 = (int)Math.Ceiling(YTop / y);
            int s2 = (int)Math.Ceiling(YBottom / y);

            for (int i = Math.Min(s1, s2); i <= Math.Max(s1, s2); i++) {
                AddHorizontalRule(i * y, style);
            }

            s1 = (int)Math.Ceiling(XLeft / x);
            s2 = (int)Math.Ceiling(XRight / x);

            for (int i = Math.Min(s1, s2); i <= Math.Max(s1, s2); i++) {
                AddVerticalRule(i * x, style);
            }
        }

        /// <summary>
        /// A square grid with spacing d in both directions.
        /// </summary>
        public void AddGrid(double d, GraphStyle style) {
            AddGrid(d, d, style);
        }

        /// <summary>
        /// A vertical line of length 2·Radius centred on the mapped point (x, y).
        /// </summary>
        public void AddVerticalTick(double x, double y, GraphStyle style) {
            var p = new Path();
            var lg = new LineGeometry();

            lg.StartPoint = new Point(mXTransform.Value(x), mYTransform.Value(y) - style.Radius);
            lg.EndPoint = new Point(mXTransform.Value(x), mYTransform.Value(y) + style.Radius);

            p.Data = lg;
            p.Fill = style.Fill;
            p.Stroke = style.Stroke;
            p.StrokeThickness = style.Thickness;

            DisplayCanvas.Children.Add(p);
        }

        /// <summary>
        /// A horizontal line of length 2·Radius centred on the mapped point (x, y).
        /// </summary>
        public void AddHorizontalTick(double x, double y, GraphStyle style) {
            var p = new Path();
            var lg = new LineGeometry();

            lg.StartPoint = new Point(mXTransform.Value(x) - style.Radius, mYTransform.Value(y));
            lg.EndPoint = new Point(mXTransform.Value(x) + style.Radius, mYTransform.Value(y));

            p.Data = lg;
            p.Fill = style.Fill;
            p.Stroke = style.Stroke;
            p.StrokeThickness = style.Thickness;

            DisplayCanvas.Children.Add(p);
        }
    }
}
