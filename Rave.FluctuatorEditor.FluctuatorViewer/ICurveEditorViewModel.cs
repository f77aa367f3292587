/*
 * View-model contract for the curve editor. It exposes the axis view models, the bindable
 * evaluator list and a settable checked-out flag. Curves are added from a type, points, colour and
 * thickness, and removed singly or all at once. Implementers raise property changes and can be
 * disposed.
 */
namespace Rave.FluctuatorEditor.FluctuatorViewer
{
	using Rave.FluctuatorEditor.FluctuatorViewer.Axes;
	using Rave.FluctuatorEditor.FluctuatorViewer.Curves;
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Windows;
	using CurveTypes = Rave.CurveEditor2.Curves.CurveTypes;

	public interface ICurveEditorViewModel : INotifyPropertyChanged, IDisposable
	{
		BindingList<ICurveEvaluator> CurveEvaluators { get; }

		IAxisViewModel XAxis { get; }

		IAxisViewModel YAxis { get; }

		bool IsCheckedOut { get; set; }

		ICurve AddCurve(CurveTypes type, IEnumerable<Point> points, string color, int curveThickness);

		/// <summary>
		/// Makes the views read the control point positions again (after an axis resize).
		/// </summary>
		void UpdateCurves();

		void RemoveCurve(ICurve curve);

		void RemoveCurves();
	}
}
