using System.Windows;
using System.Windows.Controls;

namespace Rave.ParameterTransformEditor.CurveEditor.Curves
{
    /// <summary>
    /// View for a curve, will support an arbitrary number of control points.
    /// Interactions with individual control points are handled by the
    /// control points themselves.
    /// </summary>
    public partial class CurveView : UserControl
    {
        public CurveView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Set by the editor on right mouse down, with y flipped to measure up from the bottom and
        /// clamped to the axes. It is null when the curve under the mouse was not selected.
        /// </summary>
        public Point? InsertionPoint { get; set; }

        /// <summary>
        /// Callback for the add control point click.  Add a new 
        /// control point.
        /// </summary>
        private void OnAddControlPointClick(object sender, RoutedEventArgs e)
        {
            var curveEvaluator = this.DataContext as ICurveEvaluator;
            if (curveEvaluator != null &&
                curveEvaluator.IsSelected)
            {
                var curveEditor = curveEvaluator.Parent;
                // Without a recorded point the menu item adds nothing.
                if (this.InsertionPoint.HasValue)
                {
                    curveEditor.AddPointToCurve(this.InsertionPoint.Value, curveEvaluator.Curve);
                }
            }
            e.Handled = true;
        }
    }
}
