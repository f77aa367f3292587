namespace Rave.FluctuatorEditor.FluctuatorViewer.Curves
{
	using System.ComponentModel;

	/// <summary>
	/// The control points of one curve of the viewer.
	/// </summary>
	public interface ICurve
	{
		ICurveEvaluator Parent { get; }

		BindingList<ControlPoint> ControlPoints { get; }
	}
}
