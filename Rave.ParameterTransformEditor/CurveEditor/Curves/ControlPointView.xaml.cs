/*
 * Code-behind for one control point. A double click sets IsEditing on the ControlPoint found in
 * its data context. The remove command deletes its own ControlPoint from the parent curve, but
 * only while the curve has more than two points.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WPFToolLib.Extensions;

namespace Rave.ParameterTransformEditor.CurveEditor.Curves
{
    /// <summary>
    /// Interaction logic for ControlPointView.xaml
    /// </summary>
    public partial class ControlPointView : UserControl
    {
        public ControlPointView()
        {
            this.InitializeComponent();
        }
        
        /// <summary>
        /// Respond to mouse double clicks to initiate editing
        /// </summary>
        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var frameworkElement = sender as FrameworkElement;
            if (frameworkElement != null)
            {
                var controlPoint = frameworkElement.FindDataContext<ControlPoint>();
                if (controlPoint != null)
                {
                    // The editing UI is driven by this flag, and no position is changed here.
                    controlPoint.IsEditing = true;
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Remove a control point.
        /// </summary>
        private void OnRemoveControlPointClick(object sender, RoutedEventArgs e)
        {
            var controlPoint = this.DataContext as ControlPoint;
            if (controlPoint != null)
            {
                var curve = controlPoint.Parent;
                const int MinSupportedPoints = 2;
                // A curve with 3 points drops to 2. With 2 points, the request is ignored
                // silently, so no curve can go below two points from here.
                if (curve.ControlPoints.Count > MinSupportedPoints)
                {
                    curve.Remove(controlPoint);
                }
            }
            e.Handled = true;
        }
    }
}
