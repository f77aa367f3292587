namespace Rave.CurveEditor.Curves
{
    /// <summary>
    /// Draws a curve for the editor it belongs to.
    /// </summary>
    public interface ICurveEvaluator
    {
        ICurveEditorModel Parent { get; }

        bool IsSelected { get; }

        ICurve Curve { get; }
    }
}
