/*
 * Connects a curve editor model to its views. It builds an axis view model for each model axis,
 * exposes the model's curve evaluator list for binding, passes curve add and remove calls to the
 * model, and keeps the checkout flag itself.
 */
namespace Rave.FluctuatorEditor.FluctuatorViewer
{
	using Rave.FluctuatorEditor.FluctuatorViewer.Axes;
	using Rave.FluctuatorEditor.FluctuatorViewer.Curves;
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Windows;
	using WPFToolLib.Extensions;
	using CurveTypes = Rave.CurveEditor2.Curves.CurveTypes;

	public class CurveEditorViewModel : ICurveEditorViewModel
	{
		private bool m_isCheckedOut;
		private ICurveEditorModel m_model;
		public event PropertyChangedEventHandler PropertyChanged;

		public CurveEditorViewModel(ICurveEditorModel model)
		{
			if (model == null)
			{
				throw new ArgumentNullException("model");
			}

			m_model = model;

			this.XAxis = new AxisViewModel(model.XAxis);
			this.YAxis = new AxisViewModel(model.YAxis);
		}

		public BindingList<ICurveEvaluator> CurveEvaluators
        {
            get { return m_model.CurveEvaluators; }
        }

		public IAxisViewModel XAxis { get; private set; }

		public IAxisViewModel YAxis { get; private set; }

		/// <summary>
		/// The flag is stored here, not in the model, and the change notice is raised only when the
		/// value actually differs.
		/// </summary>
		public bool IsCheckedOut
		{
			get { return m_isCheckedOut; }
			set
			{
				if (m_isCheckedOut != value)
				{
					m_isCheckedOut = value;
					this.PropertyChanged.Raise(this, "IsCheckedOut");
				}
			}
		}

		public ICurve AddCurve(CurveTypes type, IEnumerable<Point> points, string color, int curveThickness)
		{
			return m_model.AddCurve(type, points, color, curveThickness);
		}

		public void UpdateCurves()
		{
			// Resets the evaluator list and then each curve's control point list, so bound items
			// re-read positions that depend on axis size. An empty list is left untouched.
			if (this.CurveEvaluators.Count > 0)
			{
				this.CurveEvaluators.ResetBindings();

				foreach (ICurveEvaluator evaluator in this.CurveEvaluators)
				{
					evaluator.Curve.ControlPoints.ResetBindings();
				}
			}
		}

		public void RemoveCurve(ICurve curve)
		{
			m_model.RemoveCurve(curve);
		}

		public void RemoveCurves()
		{
			m_model.RemoveCurves();
		}

		public void Dispose()
		{
			// Disposing the axis view models detaches them from the model axes' events.
			this.XAxis.Dispose();
			this.XAxis = null;
			this.YAxis.Dispose();
			this.YAxis = null;
			m_model = null;
		}
	}
}
