namespace Rave.CurveEditor2
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using Rave.CurveEditor2.CurveEvaluators;
    using Rave.CurveEditor2.Curves;
    using Rave.CurveEditor2.Helpers;

    using WPFToolLib.Extensions;

    /// <summary>
    /// Interaction logic for <see cref="CurveEditorView"/>.xaml.
    /// </summary>
    public partial class CurveEditorView
    {
        private ControlPointView m_draggedControlPoint;

        private ExtendedLineView _extendedLineDrag;

        private Point m_lastPosition;

        public ItemsControl Editor => editor;

        /// <summary>
        /// Initializes a new instance of the <see cref="CurveEditorView"/> class.
        /// </summary>
        /// <param name="viewModel">The view model to use.</param>
        public CurveEditorView(CurveEditorViewModel viewModel)
            : this()
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException(nameof(viewModel));
            }

            ViewModel = viewModel;
            DataContext = ViewModel;

            if (!viewModel.AllowContextMenu)
            {
                // With context menus disallowed, the menu is removed so right-click shows nothing.
                editor.ContextMenu = null;
            }
        }

        /// <summary>
        /// The control point whose exponent will be changed during use...
        /// This happens at MouseDown on the ParameterNode since it is too close
        /// to the previous ControlPointNode... To all posterity...Une Histoire Sans Fin...
        /// </summary>
        private ControlPoint _currentExponentMouseDown = null;

        /// <summary>
        /// ...the next controlpoint to change the exponent of during drag...
        /// </summary>
        private ControlPoint _nextExponentControlPoint = null;

        public CurveEditorView()
        {
            // Required to initialize variables
            InitializeComponent();
            // ViewModel is still null here; the overload sets it and the DataContext after this
            // runs.
            DataContext = ViewModel;
        }

        private CurveEditorViewModel ViewModel { get; set; }

        public void SetDataContext()
        {
            this.DataContext = ViewModel;
        }

        private void OnUserControlLoaded(object sender, RoutedEventArgs e)
        {
            // Loaded restores the binding that Unloaded clears, so the view rebinds if it is
            // attached again.
            this.DataContext = ViewModel;

            e.Handled = true;
        }

        private void OnUserControlUnloaded(object sender, RoutedEventArgs e)
        {
            this.DataContext = null;

            e.Handled = true;
        }

        private void OnAddClicked(object sender, RoutedEventArgs e)
        {
            // New curves from the menu are always bezier curves.
            ViewModel.AddCurve(CurveTypes.Bezier);

            e.Handled = true;
        }

        private void OnRemoveClicked(object sender, RoutedEventArgs e)
        {
            // Removes only the first selected curve. Nothing happens when none is selected.
            var curve = ViewModel.CurveEvaluators.Where(curveEvaluator => curveEvaluator.IsSelected)
                .Select(curveEvaluator => curveEvaluator.Curve)
                .FirstOrDefault();
            if (curve != null)
            {
                ViewModel.RemoveCurve(curve);
            }

            e.Handled = true;
        }

        /// <summary>
        /// Start tracking mouse movements on PreviewMouseLeftButtonDown with which
        /// we can detect that a drag object may have been pressed and begin to drag something.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // We need to start tracking the mouse position here to ensure
            // proper drag behaviour with scaling
            m_lastPosition = editor.GetMousePosition();
            DependencyObject source = e.OriginalSource as DependencyObject;
            if (source != null)
            {
                CurveView curveView = source.FindAncestor<CurveView>();
                if (curveView != null)
                {
                    CurveBezierEditor(curveView);
                    // A selected horizontal line sets only _currentExponentMouseDown. Leaving
                    // _nextExponentControlPoint null is what sends later moves to the level-line
                    // branch instead of the bezier one.
                    HorizontalLineEdit(curveView);
                }
            }
        }

        /// <summary>
        /// Changes the horizontal line.
        /// </summary>
        /// <param name="closestControlPoint">The control point.</param>
        /// <param name="p">The p.</param>
        public void ChangeHorizontalLine(ControlPoint closestControlPoint, Point p)
        {
            // Screen Y grows downward, so subtract it from the axis size to get a height from the
            // bottom.
            var y = closestControlPoint.Parent.Parent.Parent.YAxis.Size - p.Y;
            var value = ControlPoint.GetValueFromScreen(y, closestControlPoint.Parent.Parent.Parent.YAxis) + closestControlPoint.Parent.Parent.Parent.YAxis.MarkFrequency;
            // Both end points get the same Y so the line stays level.
            closestControlPoint.Parent.ControlPoints.First().Y = value;
            closestControlPoint.Parent.ControlPoints.Last().Y = value;
        }

        /// <summary>
        /// Keep track of dragging
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DependencyObject source = e.OriginalSource as DependencyObject;

                // On the first invocation of this handler the m_draggedControlPoint will be null
                // so we must check which control point was pressed and only after that are we allowed to drag.
                if (m_draggedControlPoint == null)
                {
                    ControlPointView cp = source.FindAncestor<ControlPointView>();
                    if (cp != null)
                    {
                        // The capturing move does not move anything. The first step is taken on
                        // the next move, measured from the position stored at button down.
                        m_draggedControlPoint = cp;
                        e.Handled = true;
                        return;
                    }
                }
                else
                {
                    DoDrag();
                    e.Handled = true;
                    return;
                }

                // On the first invocation of this handler the _extendedLineDrag will be null
                // so we must check which control point was pressed and only after that are we allowed to drag.
                if (_extendedLineDrag == null)
                {
                    ExtendedLineView extendedLine = source.FindAncestor<ExtendedLineView>();
                    if (extendedLine != null)
                    {
                        _extendedLineDrag = extendedLine;
                        e.Handled = true;
                        return;
                    }
                }
                else
                {
                    MoveExtendedLine();
                    e.Handled = true;
                    return;
                }

                // On the first invocation of this handler the _currentExponentMouseDown will be null
                // so we must check which control point was pressed and only after that are we allowed to drag. 
                if (_currentExponentMouseDown == null)
                {
                    // Sets up a segment or level edit here too, in case the button-down handler
                    // did not.
                    CurveView cp = source.FindAncestor<CurveView>();
                    if (cp != null)
                    {
                        CurveBezierEditor(cp);
                        HorizontalLineEdit(cp);
                        e.Handled = true;
                        return;
                    }
                }
                else if (_nextExponentControlPoint == null)
                {
                    // Changing exponet of evaluator beginning in control point
                    var p = editor.GetMousePosition();
                    ChangeHorizontalLine(_currentExponentMouseDown, p);
                    m_lastPosition = p;

                    e.Handled = true;
                    return;
                }
                else
                {
                    // Changing exponent of evalutor endning in control point
                    var p = editor.GetMousePosition();
                    BezierHelper.ChangeBezier(_currentExponentMouseDown, p, _nextExponentControlPoint);
                    m_lastPosition = p;
                    e.Handled = true;
                    return;
                }

                // Panning
                if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
                {
                    if (ViewModel.ShowZoomControls)
                    {
                        Canvas canvas = source.FindAncestor<Canvas>();
                        if (canvas != null)
                        {
                            // Translate
                            Point p = canvas.GetMousePosition();
                            // X displacement is subtracted so the content follows the mouse. Y is
                            // added because screen Y runs opposite to the axis.
                            ViewModel.XAxis.Displacement -= ViewModel.XAxis.GetValueFromScreen(p.X) - ViewModel.XAxis.GetValueFromScreen(m_lastPosition.X);
                            ViewModel.YAxis.Displacement += ViewModel.YAxis.GetValueFromScreen(p.Y) - ViewModel.YAxis.GetValueFromScreen(m_lastPosition.Y);
                            // Store the position every step so each move pans only by the distance
                            // since the last one.
                            m_lastPosition = p;
                            e.Handled = true;
                        }
                    }

                    // With Ctrl held, nothing else is handled on this move, even when panning did
                    // not run.
                    return;
                }
            }
        }

        /// <summary>
        /// Moves the vertical extended line.
        /// </summary>
        private void MoveExtendedLine()
        {
            if (_extendedLineDrag != null)
            {
                var extendedLine = (ExtendedLine)_extendedLineDrag.DataContext;
                // Only X follows the mouse, so the line keeps its start and end heights.
                extendedLine.LineStart = new Point(editor.GetMousePosition().X, extendedLine.LineStart.Y);
                extendedLine.LineEnd = new Point(editor.GetMousePosition().X, extendedLine.LineEnd.Y);
                m_lastPosition = editor.GetMousePosition();
            }
        }

        /// <summary>
        /// Call it here to stop the drag operation
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event args.</param>
        private void OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (m_draggedControlPoint != null)
            {
                // Only one curve is notified when the button is released, chosen in this order of
                // precedence.
                Curves.ControlPoint cp = m_draggedControlPoint.DataContext as Curves.ControlPoint;
                if (cp != null)
                {
                    cp.Parent.SendMissedDirty();
                }
            }
            else if (_nextExponentControlPoint != null)
            {
                _nextExponentControlPoint.Parent.SendMissedDirty();
            }
            else if (_currentExponentMouseDown != null)
            {
                _currentExponentMouseDown.Parent.SendMissedDirty();
            }
            else if (_extendedLineDrag != null)
            {
                var cp = _extendedLineDrag.DataContext as Curves.ExtendedLine;
                if (cp != null)
                {
                    cp.Parent.SendMissedDirty();
                }
            }

            // Clear every drag target so the next press starts with nothing captured.
            _nextExponentControlPoint = null;
            _currentExponentMouseDown = null;
            m_draggedControlPoint = null;
            _extendedLineDrag = null;
        }

        /// <summary>
        /// Prepares for editing of the bezier segment under the mouse
        /// </summary>
        /// <param name="curveView">The curve view.</param>
        private void CurveBezierEditor(CurveView curveView)
        {
            var bcp = curveView.DataContext as BezierCurveEvaluator;
            if (bcp != null)
            {
                if (bcp.IsSelected)
                {
                    // we are near a bezier curve point
                    var curve = bcp.Curve;
                    int index = 0;
                    var mouseControlPoint = new ControlPoint(curve, (c, a, b) => true)
                    {
                        XPos = m_lastPosition.X,
                        YPos = m_lastPosition.Y
                    };
                    // Walk right until the first point whose X is not left of the mouse; the mouse
                    // is compared in X, as the curve's points are, not in screen XPos. With points
                    // at X 0, 10, 20 and the mouse at 15, the loop stops at index 2.
                    while (index < curve.ControlPoints.Count - 1 && curve.ControlPoints[index].X < mouseControlPoint.X)
                    {
                        ++index;
                    }

                    // Step back one so the pair brackets the mouse: 15 gives points 1 and 2. Left
                    // of the first point gives points 0 and 1, right of the last gives the final
                    // pair. The index + 1 read needs at least two points.
                    index = index > 0 ? index - 1 : 0;
                    _currentExponentMouseDown = curve.ControlPoints[index];
                    _nextExponentControlPoint = curve.ControlPoints[index + 1];
                }
            }
        }

        /// <summary>
        /// Edits the horizontal line.
        /// </summary>
        /// <param name="curveView">The curve view.</param>
        private void HorizontalLineEdit(CurveView curveView)
        {
            HorizontalLineEvaluator hlp = curveView.DataContext as HorizontalLineEvaluator;
            if (hlp != null && hlp.IsSelected)
            {
                _currentExponentMouseDown = hlp.Curve.ControlPoints[0];
            }
        }

        private void OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            DependencyObject source = e.OriginalSource as DependencyObject;
            CurveView curveView = source.FindAncestor<CurveView>();
            if (curveView != null)
            {
                // Clear first, so right-clicking an unselected curve leaves no insertion point.
                curveView.InsertionPoint = null;

                CurveEvaluator evaluator = curveView.FindDataContext<CurveEvaluator>();
                if (evaluator != null && evaluator.IsSelected)
                {
                    Point p = editor.GetMousePosition();
                    double x = p.X;
                    // Turn screen Y into a height from the bottom before clamping.
                    double y = ViewModel.YAxis.DrawingLength - p.Y;
                    ClampXAndY(ref x, ref y);
                    p.X = x;
                    p.Y = y;
                    curveView.InsertionPoint = p;
                }
            }
        }

        /// <summary>
        /// Handles adding a point to a curve by double clicking it
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event arguments.</param>
        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            DependencyObject source = e.OriginalSource as DependencyObject;
            // A double-click on an existing control point never adds a point.
            if (source.FindAncestor<ControlPointView>() == null)
            {
                CurveView curveView = source.FindAncestor<CurveView>();
                if (curveView != null)
                {
                    CurveEvaluator evaluator = curveView.FindDataContext<CurveEvaluator>();
                    if (evaluator != null && evaluator.IsSelected)
                    {
                        Point p = editor.GetMousePosition();
                        double x = p.X;
                        double y = ViewModel.YAxis.DrawingLength - p.Y;
                        ClampXAndY(ref x, ref y);
                        p.X = x;
                        p.Y = y;
                        ViewModel.AddPointToCurve(p, evaluator);
                    }
                }
            }

            // Marked handled even when no point was added.
            e.Handled = true;
        }

        private void DoDrag()
        {
            ControlPoint cp = m_draggedControlPoint.DataContext as ControlPoint;
            if (cp != null)
            {
                Point p = editor.GetMousePosition();
                // v is last minus current. A move from (100,50) to (110,40) gives v = (-10,10),
                // which raises both XPos and YPos by 10, since YPos is measured upward.
                Vector v = m_lastPosition - p;
                double newX = cp.XPos - v.X;
                double newY = cp.YPos + v.Y;
                ClampXAndY(ref newX, ref newY);

                cp.XPos = newX;
                cp.YPos = newY;

                // Deltas are incremental, so the reference moves with every step.
                m_lastPosition = p;
                // Only bezier curves get their handles rescaled after a point moves.
                if (cp.Parent.Parent is BezierCurveEvaluator)
                {
                    BezierHelper.ApplyScaling(cp);
                }
            }
        }

        private void ClampXAndY(ref double x, ref double y)
        {
            // Values are kept between 0 and the axis length plus half a mark step. With Length 100
            // and MarkFrequency 10, x is limited to 105.
            double halfStepWidth = ViewModel.XAxis.MarkFrequency / 2.0;
            double halfStepHeight = ViewModel.YAxis.MarkFrequency / 2.0;
            if (x < 0)
            {
                x = 0;
            }

            if (y < 0)
            {
                y = 0;
            }

            // We want to clamp x to the longest value we have set...
            if (x > ViewModel.XAxis.Length + halfStepWidth)
            {
                x = ViewModel.XAxis.Length + halfStepWidth;
            }

            // Likewise for y
            if (y > ViewModel.YAxis.Length + halfStepHeight)
            {
                y = ViewModel.YAxis.Length + halfStepHeight;
            }
        }

        /// <summary>
        /// Zooming in/out using the mouse wheel
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="wheel">The wheel.</param>
        private void CanvasMouseWheel(object sender, MouseWheelEventArgs wheel)
        {
            if (ViewModel != null && ViewModel.ShowZoomControls)
            {
                if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control))
                {
                    // Let's recalculate the view depending on wheel scroll...
                    if (wheel.Delta > 0)
                    {
                        // Zoom in
                        if (ViewModel.XAxis.Zoom < 100)
                        {
                            ViewModel.XAxis.ZoomToCanvasPoint(wheel.GetPosition((Canvas)sender).X, 1.1);
                            ViewModel.YAxis.ZoomToCanvasPoint(((Canvas)sender).ActualHeight - wheel.GetPosition((Canvas)sender).Y, 1.1);
                            // Lets the zoom-out command re-evaluate whether it can run now that
                            // zoom has grown.
                            ViewModel.ZoomOut.RaiseCanExecuteChanged();
                        }
                    }
                    else
                    {
                        // Zoom out
                        ViewModel.ZoomOut.Execute(null);
                    }

                    wheel.Handled = true;
                }
            }
        }
    }
}
