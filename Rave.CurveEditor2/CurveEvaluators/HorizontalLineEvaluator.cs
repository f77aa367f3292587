namespace Rave.CurveEditor2.CurveEvaluators
{
    /// <summary>
    /// A level line: a straight curve of two points, which the editor moves up and down together.
    /// </summary>
    public class HorizontalLineEvaluator : PiecewiseLinearCurveEvaluator
    {
        public HorizontalLineEvaluator(CurveEditorModel parent, string curveColor)
            : base(parent, curveColor, 2)
        {
        }
    }
}
