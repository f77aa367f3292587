/*
 * Adapts two delegates to FunctionBase: Value and Derivative each just call their delegate, so a
 * caller supplies f and f' as lambdas, e.g. x => x * x and x => 2 * x.
 */
using System;
using Mathematics.BaseClasses;

namespace Mathematics
{
    /// <summary>
    /// A function given by delegates for its value and its derivative.
    /// </summary>
    public class Function : FunctionBase
    {
        private readonly Func<double, double> mValue;

        private readonly Func<double, double> mDerivative;

        public Function(Func<double, double> value, Func<double, double> derivative)
        {
            mValue = value;
            mDerivative = derivative;
        }

        public override double Value(double x)
        {
            return mValue(x);
        }

        public override double Derivative(double x)
        {
            return mDerivative(x);
        }
    }
}
