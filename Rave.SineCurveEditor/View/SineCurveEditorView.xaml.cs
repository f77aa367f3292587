using System;
using System.Windows.Controls;
using Rave.SineCurveEditor.ViewModel;

namespace Rave.SineCurveEditor.View
{
    /// <summary>
    /// The sine curve editor: a toolbar and the plotter the view model draws the curve on.
    /// </summary>
    public partial class SineCurveEditorView : UserControl
    {
        public SineCurveEditorView(SineCurveEditorViewModel viewModel)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException("viewModel");
            }

            InitializeComponent();
            viewModel.lineChartPlotter = plotter;
            DataContext = viewModel;
        }
    }
}
