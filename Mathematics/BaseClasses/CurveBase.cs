namespace Mathematics.BaseClasses
{
    /// <summary>
    /// A parametric plane curve (x(t), y(t)) with the derivatives of both coordinates.
    /// </summary>
    public abstract class CurveBase
    {
        public abstract double X(double t);

        public abstract double Y(double t);

        public abstract double Dx(double t);

        public abstract double Dy(double t);

        /// <summary>
        /// Slope dy/dx of the tangent at t (infinite where the tangent is vertical).
        /// </summary>
        public double Slope(double t)
        {
            return Dy(t) / Dx(t);
        }
    }
}
