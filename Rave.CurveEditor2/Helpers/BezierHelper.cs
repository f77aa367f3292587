using System;
using System.Windows;
using System.Windows.Input;
using System.Collections.Generic;

using Rave.CurveEditor2.Curves;
using Rave.CurveEditor2.CurveEvaluators;

using rage.ToolLib.Extensions;

using BCE=Rave.CurveEditor2.CurveEvaluators.BezierCurveEvaluator;

namespace Rave.CurveEditor2.Helpers
{
    public static class BezierHelper
    {

        // Derives a "softer" control point based on two points, a distance and an angle.
        public static System.Numerics.Vector2 GetBezierVector(System.Numerics.Vector2 lowXPoint, Tuple<float, float, float> magAndAngle, System.Numerics.Vector2 highXPoint)
        {
            //Retrieve angle and distance
            var handleDistance = magAndAngle.Item3;
            // Tuple layout from GetMagAndAngle: Item1 is the angle in radians, Item2 the segment
            // length when measured, Item3 the handle's distance from the high-X point.
            var angle = magAndAngle.Item1;
            var measuredLength = magAndAngle.Item2;

            //Get distance between points
            var direction = lowXPoint - highXPoint;
            var segmentLength = direction.Length();

            // Coincident control points give a zero vector, which Normalize turns into NaN
            // components.
            direction = System.Numerics.Vector2.Normalize(direction);

            // Apply Rotation
            var sinAngle = (float)Math.Sin(angle);
            var cosAngle = (float)Math.Cos(angle);

            // Rotates the unit direction from the high-X point toward the low-X point by the
            // stored angle. The handle distance then scales with the segment: measured at length 2
            // with distance 1, a segment stretched to length 4 puts the handle 2 away at the same
            // angle.
            var rotated = new System.Numerics.Vector2(
                direction.X * cosAngle - direction.Y * sinAngle,
                direction.X * sinAngle + direction.Y * cosAngle);

            // Apply Scale
            // Find angle
            // Add to p1
            var result = highXPoint + (segmentLength/measuredLength) * handleDistance * rotated;

            // Clamp the result vector
            result.X = result.X.Clamp(lowXPoint.X + 0.01f, highXPoint.X - 0.01f);

            // X has been kept 0.01 inside both endpoints; Y is not limited here.
            return result;
        }

        /// <summary>
        /// Measures a handle against the segment, from pointB. It returns the angle, segment length
        /// and handle distance that GetBezierVector needs to rebuild the handle after the points
        /// move.
        /// </summary>
        public static Tuple<float, float, float> GetMagAndAngle(System.Numerics.Vector2 pointA, System.Numerics.Vector2 pointB, System.Numerics.Vector2 bezierPoint)
        {
            // Calculate the vector between the two control points
            var lineAB = pointA - pointB;

            // Calculate the vector length (magnitudes)
            var apModulus = lineAB.Length();

            // Normalise both vectors
            lineAB = System.Numerics.Vector2.Normalize(lineAB);

            // Calculate line AB to Bezier Point
            var lineABPoint = bezierPoint - pointB;
            var p2Distance = lineABPoint.Length();
            // A handle lying exactly on pointB normalizes to NaN.
            lineABPoint = System.Numerics.Vector2.Normalize(lineABPoint);

            // Get the angle between the normalised vectors, clamp it just to round off instanced which have become, for example, 1.00001
            var angle = (float) Math.Acos(System.Numerics.Vector2.Dot(lineAB, lineABPoint).Clamp(-1.0f, 1.0f));

            // If the Bezier point is above the point AB, then flip the angle vector
            if (lineABPoint.Y > lineAB.Y)
            {
                // Acos yields only 0 to π, so the sign records which side of the segment the
                // handle lies on.
                angle *= -1;
            }

            return new Tuple<float, float, float>(angle, apModulus, p2Distance);
        }

        /// <summary>
        /// With angle 0, segment length 4 and handle distance 1 this gives (4 - 1) / 4 = 0.75. A
        /// zero Item2 divides by zero.
        /// </summary>
        public static double GetXLerp(this Tuple<float, float, float> magAndAngle)
        {
            var a = Math.Cos(Math.Abs(magAndAngle.Item1 % Math.PI / 2))*magAndAngle.Item3;
            return (magAndAngle.Item2 - a)/magAndAngle.Item2;
        }

        /// <summary>
        /// Moves the handle of the segment starting at closestControlPoint to the mouse position p,
        /// given in screen coordinates. nextPoint must be the following control point. Does nothing
        /// when the curve has no handles.
        /// </summary>
        public static void ChangeBezier(ControlPoint closestControlPoint, Point p, ControlPoint nextPoint)
        {
            if (closestControlPoint.Parent.BezierPoints == null || closestControlPoint.Parent.BezierPoints.Count <= 0)
            {
                return;
            }

            //Set mouse position coordinates
            var rawY = closestControlPoint.Parent.Parent.Parent.YAxis.Size - p.Y;
            // Screen Y grows downward, so it is flipped against the axis size before conversion.
            var normalY = ControlPoint.GetValueFromScreen(rawY, closestControlPoint.Parent.Parent.Parent.YAxis) + closestControlPoint.Parent.Parent.Parent.YAxis.MarkFrequency;
            var normalX = ControlPoint.GetValueFromScreen(p.X, closestControlPoint.Parent.Parent.Parent.XAxis);
            p = new Point(normalX, normalY);

            var prevPoint = new Point(closestControlPoint.X, closestControlPoint.Y);
            var next = new Point(nextPoint.X, nextPoint.Y);

            // Get Actual Bezier point
            var controlPoint = BCE.GetBezier(p, prevPoint, next);

            // Handles are indexed by segment: the handle between control points i and i+1 is
            // BezierPoints[i].
            var bp = closestControlPoint.Parent.BezierPoints[closestControlPoint.Parent.ControlPoints.IndexOf(closestControlPoint)];

            // If the previous Bezier point is outside of the Y-Bounds..
            var boundsBool = bp.Y < Math.Min(nextPoint.Y, closestControlPoint.Y) || bp.Y > Math.Max(nextPoint.Y, closestControlPoint.Y);

            // Check for the null case, or for user locks on the Y, run clamp.
            if (!boundsBool && !Keyboard.Modifiers.HasFlag(ModifierKeys.Alt) && Math.Abs(prevPoint.Y - next.Y) > 0.1)
            {
                // Y is held within the endpoints' span only if the old handle was already inside
                // it, Alt is not held, and the endpoints differ in Y by more than 0.1. Otherwise
                // the handle may leave the span.
                controlPoint.Y = controlPoint.Y.Clamp(Math.Min(prevPoint.Y, next.Y), Math.Max(prevPoint.Y, next.Y));
            }

            // Clamp X
            controlPoint.X = controlPoint.X.Clamp(prevPoint.X+0.01, next.X-0.01);

            // X has been kept 0.01 inside the segment before storing.
            closestControlPoint.Parent.BezierPoints[closestControlPoint.Parent.ControlPoints.IndexOf(closestControlPoint)] = new Point(controlPoint.X, controlPoint.Y);

            // Relative positions are recomputed after every change, so later point moves keep this
            // handle's new shape.
            CalculateScaling(closestControlPoint.Parent);
        }

        /// <summary>
        /// Rebuilds the relative position of every handle from scratch, discarding the old list.
        /// </summary>
        public static void CalculateScaling(Curve curve)
        {
            // Work out Angles on a ratio nd distance between the two straight line points.
            curve.BezierScaling = new List<RelativePositionBezier>();
            foreach (var point in curve.BezierPoints)
            {
                // A handle with no following control point gets no entry.
                if (curve.BezierPoints.IndexOf(point) + 1 < curve.ControlPoints.Count)
                {
                    // Store information about relative bezier point positions
                    var lowXPoint = new System.Numerics.Vector2(
                        (float)curve.ControlPoints[curve.BezierPoints.IndexOf(point)].X,
                        (float)curve.ControlPoints[curve.BezierPoints.IndexOf(point)].Y);
                    var highXPoint = new System.Numerics.Vector2(
                        (float)curve.ControlPoints[curve.BezierPoints.IndexOf(point) + 1].X,
                        (float)curve.ControlPoints[curve.BezierPoints.IndexOf(point) + 1].Y);
                    var bezierPoint = new System.Numerics.Vector2((float)point.X, (float)point.Y);

                    // LerpValue is the handle's X fraction across the segment: points at X 0 and 4
                    // with a handle at X 1 give 0.25. Equal X at both ends divides by zero.
                    var p = BezierHelper.GetMagAndAngle(
                        lowXPoint,
                        highXPoint,
                        bezierPoint);

                    // Bezier and angle information
                    curve.BezierScaling.Add(new RelativePositionBezier
                    {
                        MagAndAngle = p,
                        LerpValue = (bezierPoint.X - lowXPoint.X) / (highXPoint.X - lowXPoint.X)
                    });
                }
            }
        }

        /// <summary>
        /// Moves the handles on both sides of cp to follow it, using BezierScaling, which must
        /// describe the layout before the move. The handle before cp is at index ind - 1 and the
        /// one after is at ind.
        /// </summary>
        public static void ApplyScaling(ControlPoint cp)
        {
            var p = cp.Parent;

            var ind = p.ControlPoints.IndexOf(cp);

            // With Alt held, only X is re-placed from the stored fraction and Y stays. E.g.
            // fraction 0.25 on a segment from X 2 to X 10 gives X 4.
            if (System.Windows.Input.Keyboard.Modifiers.HasFlag(ModifierKeys.Alt))
            {
                if (ind < p.BezierPoints.Count && p.ControlPoints.Count > ind + 1)
                {
                    p.BezierPoints[ind] = new Point(p.BezierScaling[ind].LerpValue.Lerp(p.ControlPoints[ind].X, p.ControlPoints[ind + 1].X), p.BezierPoints[ind].Y);
                }

                if (ind > 0)
                {
                    p.BezierPoints[ind - 1] = new Point(p.BezierScaling[ind - 1].LerpValue.Lerp(p.ControlPoints[ind - 1].X, p.ControlPoints[ind].X), p.BezierPoints[ind - 1].Y);
                }
            }
            else
            {
                // Without Alt, the full stored angle and the scaled distance are restored.
                if (ind > 0)
                {
                    var lowXPoint = new System.Numerics.Vector2(
                        (float)p.ControlPoints[ind - 1].X,
                        (float)p.ControlPoints[ind - 1].Y);
                    var highXPoint = new System.Numerics.Vector2((float)cp.X, (float)cp.Y);
                    var v = GetBezierVector(lowXPoint, p.BezierScaling[ind - 1].MagAndAngle, highXPoint);

                    p.BezierPoints[ind - 1] = new Point(v.X, v.Y);
                }

                if (ind < p.BezierPoints.Count && p.ControlPoints.Count > ind+1)
                {
                    var lowXPoint = new System.Numerics.Vector2((float)cp.X, (float)cp.Y);
                    var highXPoint = new System.Numerics.Vector2(
                        (float)p.ControlPoints[ind + 1].X,
                        (float)p.ControlPoints[ind + 1].Y);
                    var v = GetBezierVector(lowXPoint, p.BezierScaling[ind].MagAndAngle, highXPoint);

                    p.BezierPoints[ind] = new Point(v.X, v.Y);
                }
            }

        }
    }
}
