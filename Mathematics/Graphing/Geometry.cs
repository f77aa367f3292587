/*
 * Plane geometry helpers for building Bezier segments: distance, slope, the acute angle between
 * two lines given by their slopes, and a point offset along a direction.
 */
using System;
using System.Linq;
using System.Windows;

namespace Mathematics.Graphing
{
    internal static class Geometry
    {
        /// <summary>
        /// Uses tan θ = |(m1 − m2)/(1 + m1·m2)|. An infinite slope counts as a vertical line, and
        /// two vertical lines give 0. Perpendicular slopes such as 1 and −1 divide by zero, and
        /// Atan of that infinity gives π/2.
        /// </summary>
        public static double AngleBetweenLines(double slope1, double slope2)
        {
            double retval = 0;
            if (Double.IsInfinity(slope1) || Double.IsInfinity(slope2))
            {
                if (Double.IsInfinity(slope1))
                {
                    retval = (Math.PI / 2) - Math.Abs(Math.Atan(slope2));
                }

                if (Double.IsInfinity(slope2))
                {
                    retval = (Math.PI / 2) - Math.Abs(Math.Atan(slope1));
                }
            }
            else
            {
                double maxSlopeValue = Math.Max(slope2, slope1);
                double minSlopeValue = Math.Min(slope2, slope1);

                retval = Math.Abs(Math.Atan((maxSlopeValue - minSlopeValue) / (1 + (maxSlopeValue * minSlopeValue))));
            }

            return retval;
        }

        public static double Distance(Point p1, Point p2)
        {
            return Math.Sqrt(Math.Pow((p1.X - p2.X), 2) + Math.Pow((p1.Y - p2.Y), 2));
        }

        /// <summary>
        /// Equal X values with different Y give an infinite slope, which AngleBetweenLines treats
        /// as vertical.
        /// </summary>
        public static double Slope(Point start, Point end)
        {
            return (end.Y - start.Y) / (end.X - start.X);
        }


        /// <summary>
        /// Returns a point at a certain distance from a point without computing arctangents
        /// </summary>
        public static Point AtDistanceFromPointOnLine(Point p, double dx, double dy, double distance)
        {
            // Dividing by the length means only the direction of (dx, dy) matters: (3, 4) with
            // distance 10 moves p by (6, 8).
            var denom = Math.Sqrt((dx * dx) + (dy * dy));

            var dey = ((dy * distance) / denom);
            var dex = (dx * distance / denom);

            var np = new Point(p.X + dex, p.Y + dey);

            return np;
        }

    }
}
