/*
 * Lists the four curve shapes the editor distinguishes between.
 */
namespace Rave.CurveEditor2.Curves
{
    public enum CurveTypes
    {
        PiecewiseLinear,
        PiecewiseExponential,
        Bezier,
        HorizontalLine
    }
}
