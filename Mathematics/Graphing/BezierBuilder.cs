/*
 * Builds one path segment for a parametric curve between parameters a and b: a straight line when
 * the end points are closer than tolerance, otherwise a cubic Bezier whose handles lie along the
 * curve's tangents at both ends. The constructor does all the work, and the properties report its
 * results.
 */
using System;
using System.Windows;
using System.Windows.Media;


namespace Mathematics.Graphing
{
    internal class BezierBuilder
    {
        PathSegment mBs;
        private static double tolerance = 1;

        public BezierBuilder(Mathematics.BaseClasses.CurveBase c, double a, double b)
        {

            A = a;
            B = b;

            var StartPoint = new Point(c.X(a), c.Y(a));
            FinalPoint = new Point(c.X(b), c.Y(b));

            var StartEndDistance = Geometry.Distance(StartPoint, FinalPoint);

            if (StartEndDistance < tolerance)
            {
                mBs = new LineSegment(FinalPoint, true);
                IsStable = true;
            }
            else
            {


                var aslope = c.Slope(a);

                var bslope = c.Slope(b);


                var seslope = Geometry.Slope(StartPoint, FinalPoint);

                var alpha = Geometry.AngleBetweenLines(seslope, aslope);
                var beta = Geometry.AngleBetweenLines(seslope, bslope);

                // Each handle is sized so its projection onto the chord is a third of the chord: a
                // chord of 30 and alpha of 60 degrees give acc 10 and afc 10 / cos 60° = 20.
                var acc = StartEndDistance / 3;

                var afc = acc / Math.Sin(Math.PI / 2 - alpha);
                var bfc = acc / Math.Sin(Math.PI / 2 - beta);

                var ap = Geometry.AtDistanceFromPointOnLine(StartPoint, c.Dx(a), c.Dy(a), afc);
                // Negating the derivative points this handle back from the final point toward the
                // start.
                var bp = Geometry.AtDistanceFromPointOnLine(FinalPoint, -c.Dx(b), -c.Dy(b), bfc);

                //Mark as a tentative bezier
                mBs = new BezierSegment(ap, bp, FinalPoint, true);

                // True when both handles are shorter than the chord, as in the example's 20 < 30.
                IsStable = (StartEndDistance > afc && StartEndDistance > bfc);

                PointDistance = Geometry.Distance(StartPoint, FinalPoint);
            }
        }

        public bool IsStable { get; private set; }
        public double PointDistance { get; private set; }
        public Point FinalPoint { get; private set; }

        public double A { get; private set; }
        public double B { get; private set; }



        public PathSegment Segment
        {
            get
            {
                return mBs;
            }
        }

        
    }
}
