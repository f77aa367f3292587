/*
 * Stores a handle's angle-and-distance triple and its fractional X position.
 */
using System;

namespace Rave.CurveEditor2.Curves
{
    public class RelativePositionBezier
    {
        public Tuple<float, float, float> MagAndAngle { get; set; }
        public double LerpValue { get; set; }
    }
}
