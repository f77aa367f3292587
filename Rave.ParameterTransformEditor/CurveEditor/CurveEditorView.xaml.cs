/*
 * Hosts the curve editor and turns mouse input into edits on the view model. The view model is
 * held from construction, but it becomes the DataContext only on Loaded and is cleared on
 * Unloaded. A left press records the mouse position. The first move with the button held picks the
 * ControlPointView under the pointer, and each later move shifts that point by the mouse delta
 * until the button is released. Right press and double click work only on a selected curve: they
 * convert the mouse position by flipping y against the Y axis DrawingLength and clamping to the
 * axis bounds, then either store it as an insertion point or add a point.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Rave.ParameterTransformEditor.CurveEditor.Curves;
using WPFToolLib.Extensions;
using CurveTypes = Rave.CurveEditor2.Curves.CurveTypes;

namespace Rave.ParameterTransformEditor.CurveEditor
{
    /// <summary>
    /// Interaction logic for CurveEditorView.xaml
    /// </summary>
    public partial class CurveEditorView : UserControl
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public CurveEditorView(ICurveEditorViewModel viewModel)
        {
            this.InitializeComponent();
            if (viewModel == null)
            {
                throw new ArgumentNullException("viewModel");
            }
            this.ViewModel = viewModel;
        }

        private ICurveEditorViewModel ViewModel
        {
            get;
            set;
        }

        #region Event Callbacks

        /// <summary>
        /// Callback for a load event.
        /// </summary>
        private void OnUserControlLoaded(object sender, RoutedEventArgs e)
        {
            // Bindings resolve only once the control is loaded. Before that, the DataContext is
            // whatever is inherited.
            this.DataContext = this.ViewModel;
            e.Handled = true;
        }

        /// <summary>
        /// Callback for an unload event.
        /// </summary>
        private void OnUserControlUnloaded(object sender, RoutedEventArgs e)
        {
            // Clearing the DataContext detaches the bindings from the view model while the control
            // is out of the tree.
            this.DataContext = null;
            e.Handled = true;
        }

        /// <summary>
        /// Callback for add clicked.
        /// </summary>
        private void OnAddClicked(object sender, RoutedEventArgs e)
        {
            // default to PiecewiseLinear
            this.ViewModel.AddCurve(CurveTypes.PiecewiseLinear);
            e.Handled = true;
        }

        /// <summary>
        /// Callback for remove clicked.
        /// </summary>
        private void OnRemoveClicked(object sender, RoutedEventArgs e)
        {
            // remove any selected curve
            var curve = this.ViewModel.CurveEvaluators
                            .Where(curveEvaluator => curveEvaluator.IsSelected)
                            .Select(curveEvaluator => curveEvaluator.Curve)
                            .FirstOrDefault();
            // FirstOrDefault gives null when no curve is selected, so the click does nothing. If
            // several curves are selected, only the first one is removed.
            if (curve != null)
            {
                this.ViewModel.RemoveCurve(curve);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Handle mouse down on the editor.
        /// </summary>
        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Sets the starting point for DoDrag's deltas. Without it, the first drag step would
            // measure from the previous gesture's last position and the point would jump.
            m_lastPosition = this.editor.GetMousePosition();
        }

        /// <summary>
        /// Handle callback when the mouse is moved in the editor.  If there is a 
        /// dragged control point, process it.
        /// </summary>
        private void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // The first move with the button held only picks the control point. Movement is
                // applied from the next event on, measured from the position recorded at mouse
                // down.
                if (m_draggedControlPoint == null)
                {
                    var dependencyObject = e.OriginalSource as DependencyObject;
                    var controlPointView = dependencyObject.FindAncestor<ControlPointView>();
                    if (controlPointView != null)
                    {
                        m_draggedControlPoint = controlPointView;
                        e.Handled = true;
                    }
                }
                else
                {
                    this.DoDrag();
                    e.Handled = true;
                }
            }
        }
        /// <summary>
        /// Handle mouse up by clearing any dragged control point.
        /// </summary>
        private void OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing the button always ends the drag, so the next press has to pick a control
            // point again.
            m_draggedControlPoint = null;
        }

        /// <summary>
        /// Handle right mouse down by recording insertion point.
        /// </summary>
        private void OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var dependencyObject = e.OriginalSource as DependencyObject;
            var curveView = dependencyObject.FindAncestor<CurveView>();
            if (curveView != null)
            {
                // Reset first, so a right click on an unselected curve leaves no stale insertion
                // point for CurveView's add command.
                curveView.InsertionPoint = null; // default
                var curveEvaluator = curveView.FindDataContext<ICurveEvaluator>();
                if (curveEvaluator != null &&
                    curveEvaluator.IsSelected)
                {
                    var position = this.editor.GetMousePosition();
                    double x = position.X;
                    // The editor's y grows downward, while curve y grows upward from the bottom.
                    // For example, with DrawingLength 220 and a mouse Y of 20, y becomes 200.
                    double y = this.ViewModel.YAxis.DrawingLength - position.Y;
                    this.ClampXAndY(ref x, ref y);
                    position.X = x;
                    position.Y = y;
                    curveView.InsertionPoint = position;
                }
            }
        }

        /// <summary>
        /// Handle double clicks on the control area, create a  
        /// new control point.
        /// </summary>
        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var dependencyObject = e.OriginalSource as DependencyObject;
            var controlPoint = dependencyObject.FindAncestor<ControlPointView>();
            // Double clicks on a control point are left to ControlPointView, which starts editing.
            // Only clicks on the curve body add a point here, but the event is marked handled in
            // every case.
            if (controlPoint == null)
            {
                var curveView = dependencyObject.FindAncestor<CurveView>();
                if (curveView != null)
                {
                    var curveEvaluator = curveView.FindDataContext<ICurveEvaluator>();
                    if (curveEvaluator != null &&
                        curveEvaluator.IsSelected)
                    {
                        var position = this.editor.GetMousePosition();
                        double x = position.X;
                        double y = this.ViewModel.YAxis.DrawingLength - position.Y;
                        this.ClampXAndY(ref x, ref y);
                        position.X = x;
                        position.Y = y;
                        this.ViewModel.AddPointToCurve(position, curveEvaluator);
                    }
                }
            }
            e.Handled = true;
        }

        #endregion Event Callbacks

        #region Methods

        /// <summary>
        /// Take the dragged control point and update its position.
        /// </summary>
        private void DoDrag()
        {
            var point = m_draggedControlPoint.DataContext as ControlPoint;
            if (point != null)
            {
                var position = this.editor.GetMousePosition();
                // The offset is last minus current. With the mouse going from (100,50) to
                // (110,40), the offset is (-10,10), so x grows by 10. y also grows by 10, because
                // y is flipped and the point moves up with the mouse.
                var offset = m_lastPosition - position;
                var x = point.XPos - offset.X;
                var y = point.YPos + offset.Y;
                this.ClampXAndY(ref x, ref y);
                point.XPos = x;
                point.YPos = y;
                // Storing the current position keeps each step incremental. Without it, every move
                // would re-apply the whole distance moved since the press.
                m_lastPosition = position;
            }
        }

        /// <summary>
        /// Adjust the x and y to fit based on the inset.
        /// </summary>
        private void ClampXAndY(ref double x, ref double y)
        {
            // Points are kept within [half mark, Length + half mark] on each axis. For example,
            // with Length 200 and MarkFrequency 20, x is clamped to [10, 210], which keeps the
            // half-mark inset on both sides of DrawingLength.
            var halfXMarkFrequency = this.ViewModel.XAxis.MarkFrequency / 2.0;
            var halfYMarkFrequency = this.ViewModel.YAxis.MarkFrequency / 2.0;
            if (x < halfXMarkFrequency)
            {
                x = halfXMarkFrequency;
            }
            if (y < halfYMarkFrequency)
            {
                y = halfYMarkFrequency;
            }
            if (x > this.ViewModel.XAxis.Length + halfXMarkFrequency)
            {
                x = this.ViewModel.XAxis.Length + halfXMarkFrequency;
            }
            if (y > this.ViewModel.YAxis.Length + halfYMarkFrequency)
            {
                y = this.ViewModel.YAxis.Length + halfYMarkFrequency;
            }
        }

        #endregion Methods

        #region Members

        /// <summary>
        /// Non-null only between the first pressed-button move over a control point and the left
        /// button release.
        /// </summary>
        private ControlPointView m_draggedControlPoint;
        /// <summary>
        /// This is in raw editor coordinates, not y-flipped, because DoDrag flips the sign of the y
        /// delta itself.
        /// </summary>
        private Point m_lastPosition;

        #endregion Members
    }
}
