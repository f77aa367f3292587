using System.Windows;
using System.Windows.Input;

namespace Rave.CurveEditor2.Curves
{
    /// <summary>
    /// A control point: double click types its values in, the menu removes it.
    /// </summary>
    public partial class ControlPointView
    {
        /// <summary>
        /// A curve keeps at least this many points.
        /// </summary>
        private const int MIN_CONTROL_POINTS = 2;

        public ControlPointView()
        {
            InitializeComponent();
        }

        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var controlPoint = DataContext as ControlPoint;
            if (controlPoint != null)
            {
                controlPoint.IsEditing = true;
            }

            e.Handled = true;
        }

        private void OnRemoveControlPointClick(object sender, RoutedEventArgs e)
        {
            var controlPoint = DataContext as ControlPoint;
            if (controlPoint != null && controlPoint.Parent.ControlPoints.Count > MIN_CONTROL_POINTS)
            {
                controlPoint.Parent.Remove(controlPoint);
            }

            e.Handled = true;
        }
    }
}
