using System.Windows;
using System.Windows.Input;

namespace Rave.CurveEditor2.Curves
{
    /// <summary>
    /// A curve of the editor with its control points; clicking the curve selects it.
    /// </summary>
    public partial class CurveView
    {
        public CurveView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Where "Add Control Point" adds a point (screen pixels, y up from the bottom); the editor sets it
        /// on a right click on the selected curve.
        /// </summary>
        public Point? InsertionPoint { get; set; }

        private void OnAddControlPointClick(object sender, RoutedEventArgs e)
        {
            var curveEvaluator = DataContext as CurveEvaluator;
            if (curveEvaluator != null && curveEvaluator.IsSelected && InsertionPoint.HasValue)
            {
                curveEvaluator.Parent.AddPointToCurve(InsertionPoint.Value, curveEvaluator.Curve);
            }

            e.Handled = true;
        }

        private void OnCurveMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var curveEvaluator = DataContext as CurveEvaluator;
            if (curveEvaluator != null)
            {
                foreach (var other in curveEvaluator.Parent.CurveEvaluators)
                {
                    other.IsSelected = other == curveEvaluator;
                }
            }
        }
    }
}
