namespace Mathematics.BaseClasses
{
    /// <summary>
    /// A real function y = f(x) with its derivative.
    /// </summary>
    public abstract class FunctionBase
    {
        /// <summary>
        /// f(x).
        /// </summary>
        public abstract double Value(double x);

        /// <summary>
        /// f'(x).
        /// </summary>
        public abstract double Derivative(double x);
    }
}
