using Mathematics.BaseClasses;

namespace Mathematics.Graphing
{
    /// <summary>
    /// Class for graphing functions as are transformations of other functions.
    /// </summary>
    public class TransformedFunction
    {
        /// <summary>
        /// Component describing the parent function being transformed.
        /// </summary>
        private FunctionBase mF;

        /// <summary>
        /// Function describing how x value of old function is transformed in the new function.
        /// </summary>
        private FunctionBase mXTrans;

        /// <summary>
        /// Function describing how y value of old function is transformed in the new function.
        /// </summary>
        private FunctionBase mYTrans;

        /// <summary>
        /// Constructor for TransformedFunction class.
        /// </summary>
        /// <param name="f"> Old parent function. </param>
        /// <param name="xTrans"> Function describing how x value of old function is transformed in the new function. </param>
        /// <param name="yTrans"> Function describing how y value of old function is transformed in the new function. </param>
        public TransformedFunction(FunctionBase f, FunctionBase xTrans, FunctionBase yTrans)
        {
            // The parent function and both maps are kept by reference; nothing is evaluated up
            // front.
            mF = f;
            mXTrans = xTrans;
            mYTrans = yTrans;
        }

        /// <summary>
        /// Gets x value of transformed function at a given point.
        /// </summary>
        /// <param name="x"> x coordinate of point in question. </param>
        /// <returns> Transformed x coordinate of point. </returns>
        public double Input(double x)
        {
            // The plotted point is (Input(x), Value(x)). x is the parent's own input, and only the
            // horizontal position is remapped.
            return mXTrans.Value(x);
        }
        /// <summary>
        /// Gets y value of transformed function at a given point.
        /// </summary>
        /// <param name="x"> x coordinate of point in question. </param>
        /// <returns> y coordinate of point. </returns>
        public double Value(double x)
        {
            // The parent is evaluated at the untransformed x; mXTrans moves the point sideways but
            // never changes which f value is used.
            return mYTrans.Value(mF.Value(x));
        }

        /// <summary>
        /// Gets derivative value of transformed function at a given point.
        /// </summary>
        /// <param name="x"> x coordinate of point in question. </param>
        /// <returns> Derivative value. </returns>
        public double Derivative(double x)
        {
            // This is the slope dy/dx of the plotted point (xTrans(x), yTrans(f(x))):
            // yTrans'(f(x)) * f'(x) / xTrans'(x). With f=x^2, xTrans=2x and yTrans=3y at x=1:
            // 3*2/2 = 3. A zero xTrans' gives an infinite or NaN result under double division.
            return mYTrans.Derivative(mF.Value(x)) / mXTrans.Derivative(x) * mF.Derivative(x);
        }
    }
}
