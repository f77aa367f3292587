using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Rave.ParameterTransformEditor
{
  
    public static class Helper
    {
        /// <summary>
        /// Pads the bezier list until it holds one control point per segment between consecutive
        /// transform points; existing points are kept, and a longer list is returned unchanged.
        /// </summary>
        public static IEnumerable<Point> FixBezier(this IEnumerable<Point> bezierPoints, IEnumerable<Point> transformPoints)
        {
            var pointsList = transformPoints.ToList();
            var bezierPointsList = bezierPoints.ToList();
            // With fewer than two transform points the loop never runs; otherwise each pass fills
            // segment Count→Count+1, e.g. three transform points and none given yields two
            // midpoints.
            while (bezierPointsList.Count() < pointsList.Count() - 1)
            {
                // Insert a bezier point - Mid point base on the linear points.
                bezierPointsList.Add(GetMidPoint(pointsList[bezierPointsList.Count()], pointsList[bezierPointsList.Count() + 1]));
            }

            return bezierPointsList;
        }

        public static Point GetMidPoint(Point fistPoint, Point secondPoint)
        {
            // For (0,0) and (4,2) this gives (2,1).
            var x = ((secondPoint.X - fistPoint.X) / 2) + fistPoint.X;
            var y = ((secondPoint.Y - fistPoint.Y) / 2) + fistPoint.Y;
            return new Point(x, y);
        }

    }
}
