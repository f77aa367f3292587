using Mathematics.BaseClasses;

namespace Mathematics.Graphing
{
    /// <summary>
    /// Class for using function transformations on parametric curves.
    /// </summary>
    internal class TransformedCurve : CurveBase
    {
        /// <summary>
        /// Component for defining underlying parametric curve.
        /// </summary>
        private CurveBase mC;

        /// <summary>
        /// Function describing how x value of old curve is transformed in the new curve.
        /// </summary>
        private Function mXTrans;

        /// <summary>
        /// Function describing how y value of old curve is transformed in the new curve.
        /// </summary>
        private Function mYTrans;

        /// <summary>
        /// Constructor for TransformedCurve class.
        /// </summary>
        /// <param name="c"> Underlying parametric curve. </param>
        /// <param name="xTrans"> Function describing how x value of old curve is transformed in the new curve. </param>
        /// <param name="yTrans"> Function describing how y value of old curve is transformed in the new curve. </param>
        public TransformedCurve(CurveBase c, Function xTrans, Function yTrans)
        {
            // The underlying curve and both maps are kept by reference, so the transformed curve
            // evaluates through them on every call.
            mC = c;
            mXTrans = xTrans;
            mYTrans = yTrans;
        }

        /// <summary>
        /// Original parametric curve.
        /// </summary>
        public CurveBase OriginalCurve
        {
            get
            {
                // This exposes the untransformed curve, so callers can reach the source geometry.
                return mC;
            }
        }

        /// <summary>
        /// Returns x coordinate of point at t on transformed curve.
        /// </summary>
        /// <param name="t"> Point on transformed curve. </param>
        /// <returns> x coordinate of point. </returns>
        public override double X(double t)
        {
            // Only the x coordinate feeds mXTrans; the new x never depends on the old y.
            return mXTrans.Value(mC.X(t));
        }

        /// <summary>
        /// Returns y coordinate of point at t on transformed curve.
        /// </summary>
        /// <param name="t"> Point on transformed curve. </param>
        /// <returns> y coordinate of point. </returns>
        public override double Y(double t)
        {
            // Each coordinate is remapped on its own: the new y depends only on the old y.
            return mYTrans.Value(mC.Y(t));
        }

        /// <summary>
        /// Returns derivative of the y coordinate with respect to t at specified point of transformed curve.
        /// </summary>
        /// <param name="t"> Point on transformed curve. </param>
        /// <returns> Derivative value. </returns>
        public override double Dy(double t)
        {
            // Chain rule: d/dt yTrans(y(t)) = yTrans'(y(t)) * y'(t). For yTrans(y)=3y and y(t)=t^2
            // at t=1, this gives 3*2=6.
            return mYTrans.Derivative(mC.Y(t)) * mC.Dy(t);
        }

        /// <summary>
        /// Returns derivative of the x coordinate with respect to t at specified point of transformed curve.
        /// </summary>
        /// <param name="t"> Point on transformed curve. </param>
        /// <returns> Derivative value. </returns>
        public override double Dx(double t)
        {
            // Chain rule, as in Dy. For xTrans(x)=2x and x(t)=t at any t, this gives 2*1=2.
            return mXTrans.Derivative(mC.X(t)) * mC.Dx(t);
        }
    }
}
