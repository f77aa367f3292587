namespace Rave.FluctuatorEditor.FluctuatorViewer.Curves
{
	/// <summary>
	/// Draws a curve for the viewer model it belongs to.
	/// </summary>
	public interface ICurveEvaluator
	{
		ICurveEditorModel Parent { get; }

		ICurve Curve { get; }
	}
}
