/*
 * Hosts the curve editor view model as its own DataContext and forwards axis lengths, checkout
 * state and curve add and remove calls to it.
 */
namespace Rave.FluctuatorEditor.FluctuatorViewer
{
	using Rave.FluctuatorEditor.FluctuatorViewer.Curves;
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Controls;
	using CurveTypes = Rave.CurveEditor2.Curves.CurveTypes;

	/// <summary>
	/// Interaction logic for CurveEditorView.xaml
	/// </summary>
	public partial class CurveEditorView : ICurveEditorView
	{
		public CurveEditorView(ICurveEditorViewModel viewModel)
		{
			if (viewModel == null)
			{
				throw new System.ArgumentNullException("viewModel");
			}

			// DataContext is set before InitializeComponent so the XAML bindings resolve against
			// the view model as they are created.
			this.ViewModel = viewModel;
			this.DataContext = this.ViewModel;

			this.InitializeComponent();
		}

		public double XAxisLength
		{
			get { return this.ViewModel.XAxis.ActualLength; }
			set
			{
				this.ViewModel.XAxis.ActualLength = value;
				// Control point drawing positions depend on axis length but are only announced
				// when X or Y change, so the curves are refreshed explicitly after an axis change.
				this.ViewModel.UpdateCurves();
			}
		}

		public double YAxisLength
		{
			get { return this.ViewModel.YAxis.ActualLength; }
			set
			{
				this.ViewModel.YAxis.ActualLength = value;
				this.ViewModel.UpdateCurves();
			}
		}

		public bool IsCheckedOut
		{
			get { return this.ViewModel.IsCheckedOut; }
			set { this.ViewModel.IsCheckedOut = value; }
		}

		public ICurveEditorViewModel ViewModel { get; private set; }

		public ICurve AddCurve(CurveTypes type, IEnumerable<Point> points, string color = null, int curveThickness = 1)
		{
			return this.ViewModel.AddCurve(type, points, color, curveThickness);
		}

		public void RemoveCurves()
		{
			this.ViewModel.RemoveCurves();
		}

		public void Dispose()
		{
			// After this the view model is null, so the other members of this view can no longer
			// be used.
			this.ViewModel.Dispose();
			this.ViewModel = null;
			this.DataContext = null;
		}
	}
}
