namespace Rave.FluctuatorEditor.FluctuatorViewer
{
	using Rave.FluctuatorEditor.FluctuatorViewer.Curves;
	using System;
	using System.Collections.Generic;
	using System.Windows;
	using CurveTypes = Rave.CurveEditor2.Curves.CurveTypes;

	/// <summary>
	/// The fluctuator viewer as its owner sees it: axis lengths, check-out state and the curves shown.
	/// </summary>
	public interface ICurveEditorView : IDisposable
	{
		bool IsCheckedOut { get; set; }

		ICurveEditorViewModel ViewModel { get; }

		ICurve AddCurve(CurveTypes type, IEnumerable<Point> points, string color = null, int curveThickness = 1);

		void RemoveCurves();
	}
}
