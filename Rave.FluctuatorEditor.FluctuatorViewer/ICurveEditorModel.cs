/*
 * Contract of a curve editor model: the x and y axes, the bindable list of curve evaluators, and
 * adding a curve of a given type from points, colour and thickness, which returns the curve so it
 * can be removed.
 */
namespace Rave.FluctuatorEditor.FluctuatorViewer
{
	using Rave.FluctuatorEditor.FluctuatorViewer.Axes;
	using Rave.FluctuatorEditor.FluctuatorViewer.Curves;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Windows;
	using CurveTypes = Rave.CurveEditor2.Curves.CurveTypes;

	public interface ICurveEditorModel
	{
		IAxisModel XAxis { get; }

		IAxisModel YAxis { get; }

		BindingList<ICurveEvaluator> CurveEvaluators { get; }

		ICurve AddCurve(CurveTypes type, IEnumerable<Point> points, string color, int curveThickness);

		void RemoveCurve(ICurve curve);

		void RemoveCurves();
	}
}
