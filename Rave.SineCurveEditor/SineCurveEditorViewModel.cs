using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.Charts;
using Microsoft.Research.DynamicDataDisplay.Charts.Navigation;
using Microsoft.Research.DynamicDataDisplay.Charts.Shapes;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using ModelLib.CustomAttributes;
using ModelLib.Types;
using Models;
using Rave.SineCurveEditor.View;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Types.Infrastructure.Interfaces.Objects;
using WPFToolLib.Extensions;

namespace Rave.SineCurveEditor.ViewModel
{
    /// <summary>
    /// View model for the chart editor. It reads a SineCurve from an object's XML node, redraws on
    /// every change and writes its own edits back to the node.
    /// </summary>
    public class SineCurveEditorViewModel : INotifyPropertyChanged
    {
        #region Privates

        private ICommand _mouseMove;
        private Dictionary<float, float> _pointDictionary;
        private DraggablePoint _pointOnGraph;
        private PointAndCoords _pointAndCoords;
        private SineCurve _sineCurve;
        private bool _clamp;
        private ICommand _mouseWheel;
        private Point _previousPosition;
        private ICommand _clampCommand;
        private ICommand _previewMouseDown;
        private ICommand _mouseLeave;
        private ICommand _mouseEnter;
        private ICommand _mouseUp;
        private ICommand _fitToView;
        private IObjectInstance _objectToEdit;
        private ICommand _zoomIn;
        private ICommand _zoomOut;
        private bool _isEditing;

        #endregion Privates

        /// <summary>
        /// Class constructor
        /// </summary>
        public SineCurveEditorViewModel()
        {
            _isEditing = false;
            // A default curve lets the getters and the graph work before any object is edited.
            _sineCurve = new SineCurve();

            // Create a new label for our canvas.
            PointOnGraph = new DraggablePoint();

            // Create a point that will be displayed on the chart when you mouse over it.
            _pointAndCoords = new PointAndCoords();
            // The label is the point's content, so it moves with the point.
            PointOnGraph.Content = _pointAndCoords;

            // Wire up property changed event.
            PropertyChanged += OnPropertyChanged;
        }

        /// <summary>
        /// Edit an object in this interface
        /// </summary>
        /// <param name="objectInstance"></param>
        public void EditObject(IObjectInstance objectInstance)
        {
            // Cleared first so nothing is saved while the object is being switched.
            _isEditing = false;

            _objectToEdit = objectInstance;

            // With no object IsReadOnly turns true, so drags change nothing.
            if (objectInstance == null)
            {
                return;
            }

            // Unsubscribe event, if the bank is not null
            if (_objectToEdit != null && _objectToEdit.Bank != null)
            {
                _objectToEdit.Bank.BankStatusChanged -= OnBankStatusChanged;
            }

            // Set the new object as current.
            _objectToEdit = objectInstance;

            // If object is null, then this is a deattach operation and we just return from method.
            if (_objectToEdit == null)
            {
                return;
            }

            // Subscribe to bank status change.
            if (_objectToEdit.Bank != null)
            {
                _objectToEdit.Bank.BankStatusChanged += OnBankStatusChanged;
            }

            // Populate curve.
            if (_objectToEdit.Node != null && _objectToEdit.Node.ChildNodes.Count > 0)
            {
                _sineCurve = new SineCurve();
                foreach (XmlNode node in _objectToEdit.Node.ChildNodes)
                {
                    // Convert.ToSingle parses with the current culture, the same one SaveToXml
                    // writes with, and throws on text it cannot read. Unknown elements are
                    // ignored, and a later duplicate overwrites an earlier one.
                    if (node.Name.Equals("EndPhase")) _sineCurve.EndPhase = Convert.ToSingle(node.InnerText);
                    if (node.Name.Equals("StartPhase")) _sineCurve.StartPhase = Convert.ToSingle(node.InnerText);
                    if (node.Name.Equals("Frequency")) _sineCurve.Frequency = Convert.ToSingle(node.InnerText);
                    if (node.Name.Equals("VerticalScaling")) _sineCurve.VerticalScaling = Convert.ToSingle(node.InnerText);
                    if (node.Name.Equals("VerticalOffset")) _sineCurve.VerticalOffset = Convert.ToSingle(node.InnerText);
                    if (node.Name.Equals("MaxInput")) _sineCurve.MaxInput = Convert.ToSingle(node.InnerText);
                    if (node.Name.Equals("MinInput")) _sineCurve.MinInput = Convert.ToSingle(node.InnerText);
                    if (node.Name.Equals("ClampInput"))
                    {
                        // Only "yes" or "true", trimmed and in any case, mean true. Any other
                        // text, including empty, means false. Without a ClampInput element the
                        // SineCurve keeps its own value.
                        if (node.InnerText.Trim().Equals("yes", StringComparison.InvariantCultureIgnoreCase) ||
                            node.InnerText.Trim().Equals("true", StringComparison.InvariantCultureIgnoreCase))
                        {
                            _sineCurve.ClampInput = TriState.True;
                        }
                        else
                        {
                            _sineCurve.ClampInput = TriState.False;
                        }
                    }
                }
                // Values are loaded straight into SineCurve, bypassing the setters, so loading
                // raises no events and saves nothing. Saving is enabled only for a node with
                // children. Otherwise the curve in use is left as it was.
                _isEditing = true;
            }

            // Create some helpers on the graph
            if (!lineChartPlotter.Children.Contains(PointOnGraph))
            {
                lineChartPlotter.Children.Add(new VerticalLine() { Stroke = Brushes.Black });
                lineChartPlotter.Children.Add(new HorizontalLine(0) { Stroke = Brushes.Black });
                lineChartPlotter.Children.Add(PointOnGraph);
            }

            // Wire up property changed
            _sineCurve.PropertyChanged -= OnPropertyChanged;
            _sineCurve.PropertyChanged += OnPropertyChanged;

            // Update stuff and fit graph to view.
            FitToVisibleAndUpdateGraph();
        }

        /// <summary>
        /// Fit vieport to visible of the plotter
        /// </summary>
        private void FitToVisibleAndUpdateGraph()
        {
            // Clamp pins the view to 0..1. Otherwise it spans offset ± scaling. Example: scaling 2
            // and offset 0.5 give bottom -1.5 and height 4. Math.Abs keeps the height positive for
            // a negative scaling.
            var bottom = Clamp ? 0 : VerticalScaling * -1 + VerticalOffset;
            var top = Clamp ? 1 : VerticalScaling + VerticalOffset;
            lineChartPlotter.Visible = new Rect(
                Convert.ToDouble(MinInput),
                Math.Min(bottom, top),
                Math.Abs(MaxInput - MinInput),
                Math.Abs(top - bottom));
            // A factor above 1 enlarges the visible area, leaving about a 10% margin around the
            // curve.
            lineChartPlotter.Viewport.Zoom(1.1);
            UpdateGraph();
        }

        #region Toolbar Commands, Properties and Methods

        /// <summary>
        /// Fires when you click on zoom in button on toolbar.
        /// </summary>
        public ICommand ZoomIn
        {
            get
            {
                return _zoomIn ?? (_zoomIn = new RelayCommand(
                    delegate
                    {
                        // A factor below 1 shrinks the visible area. The curve is then resampled
                        // for the new range.
                        lineChartPlotter.Viewport.Zoom(0.75);
                        UpdateGraph();
                    }));
            }
        }

        /// <summary>
        /// Fires when you click on zoom out button on toolbar.
        /// </summary>
        public ICommand ZoomOut
        {
            get
            {
                return _zoomOut ?? (_zoomOut = new RelayCommand(() =>
                    {
                        lineChartPlotter.Viewport.Zoom(1.25);
                        UpdateGraph();
                    }
                    ));
            }
        }

        /// <summary>
        /// Fires when you click on fit to view button on toolbar.
        /// </summary>
        public ICommand FitToView
        {
            get
            {
                return _fitToView ?? (_fitToView = new RelayCommand(FitToVisibleAndUpdateGraph));
            }
        }

        /// <summary>
        /// Fires when you click on Mouse Up Button.
        /// </summary>
        public ICommand MouseUp
        {
            get
            {
                return _mouseUp ?? (_mouseUp = new RelayCommand<MouseEventArgs>(
                    delegate
                    {
                        lineChartPlotter.Viewport.AutoFitToView = true;
                    },
                    e => true));
            }
        }

        /// <summary>
        /// Fires when you click on Enter Event.
        /// </summary>
        public ICommand MouseEnter
        {
            get
            {
                return _mouseEnter ?? (_mouseEnter = new RelayCommand(() => PointOnGraph.Visibility = Visibility.Visible));
            }
        }

        /// <summary>
        /// Fires when you click on Leave Event
        /// </summary>
        public ICommand MouseLeave
        {
            get
            {
                return _mouseLeave ?? (_mouseLeave = new RelayCommand(() => PointOnGraph.Visibility = Visibility.Collapsed));
            }
        }

        /// <summary>
        /// Fires when you click on mouse down on the graph.
        /// </summary>
        public ICommand PreviewMouseDown
        {
            get
            {
                return _previewMouseDown ?? (_previewMouseDown = new RelayCommand<MouseEventArgs>(
                    e =>
                    {
                        var graphMouseDown = e.GetPosition(lineChartPlotter.CentralGrid);
                        var mouseTranslate = lineChartPlotter.Viewport.Transform.ScreenToViewport(graphMouseDown);
                        // The first drag delta in OnMouseMove is measured from this press point,
                        // and later ones from the previous move event.
                        _previousPosition = new Point(mouseTranslate.X, mouseTranslate.Y);
                        // Auto-fit is off while the button is down so the view does not refit as
                        // the drag reshapes the curve. MouseUp turns it back on.
                        lineChartPlotter.Viewport.AutoFitToView = false;
                    }, e => true)); // Hack to fix MVVM Light regression in RelayCommand
            }
        }

        /// <summary>
        /// Fires when Clamp between 0 and 1 button is clicked.
        /// </summary>
        public ICommand ClampCommand
        {
            get
            {
                return _clampCommand ?? (_clampCommand = new RelayCommand(() => Clamp = !Clamp, () => true)); // Hack to fix MVVM Light regression in RelayCommand
            }
        }

        /// <summary>
        /// Clamp is true if this curve is clamped between 0 and 1.
        /// This is not a property persisted by the curve, but by the display
        /// </summary>
        public bool Clamp
        {
            get { return _clamp; }
            private set
            {
                _clamp = value;
                PropertyChanged.Raise(this, "Clamp");
            }
        }

        #endregion Toolbar Commands, Properties and Methods

        #region Interface Commands, Properties and Methods

        /// <summary>
        /// Mouse wheel event
        /// </summary>
        public ICommand MouseWheel
        {
            get
            {
                return _mouseWheel ?? (_mouseWheel = new RelayCommand<MouseWheelEventArgs>(OnMouseWheel, e => true));
            }
        }

        /// <summary>
        /// On mouse wheel event
        /// </summary>
        /// <param name="e"></param>
        private void OnMouseWheel(MouseWheelEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftShift))
            {
                // Only the left Shift key scales. The setter rounds to two decimals, so repeated
                // 0.1 steps do not drift.
                VerticalScaling = (float)(e.Delta > 0 ? VerticalScaling + 0.1 : VerticalScaling - 0.1);
            }
        }

        #endregion Interface Commands, Properties and Methods

        #region Bank Subscribed Methods

        /// <summary>
        /// Bank status changed.
        /// </summary>
        private void OnBankStatusChanged()
        {
            PropertyChanged.Raise(this, "IsReadOnly");
        }

        #endregion Bank Subscribed Methods

        #region Property Changed Event

        /// <summary>
        /// Fires when one of the properties has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Fires the event that one of the DraggableObject's properties has changed.
        /// </summary>
        /// <param name="sender">Object that sent event</param>
        /// <param name="e">Event args</param>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "VerticalScaling":
                case "VerticalOffset":
                case "EndPhase":
                case "StartPhase":
                case "Frequency":
                    // Only changes raised by this view model's own setters are saved. Changes
                    // raised by SineCurve reach this handler too and only redraw. _isEditing
                    // guarantees SaveToXml finds a node to write to.
                    if (sender == this && !IsReadOnly && _isEditing)
                    {
                        SaveToXml();
                    }
                    UpdateGraph();
                    break;

                case "ClampInput":
                case "MinInput":
                case "MaxInput":
                    if (sender == this && !IsReadOnly && _isEditing)
                    {
                        SaveToXml();
                    }
                    // Input range changes alter the x extent, so the view is refitted rather than
                    // just redrawn.
                    FitToVisibleAndUpdateGraph();
                    break;

                // Clamp is a display setting only and is never saved.
                case "Clamp":
                    FitToVisibleAndUpdateGraph();
                    break;
            }
        }

        #endregion Property Changed Event

        #region Graph Related Commands, Properties and Methods

        /// <summary>
        /// Data source is the source for the points to be plotted on the graph.
        /// By nature of curve this might be a very huge collection of points.
        /// </summary>
        public EnumerableDataSource<KeyValuePair<float, float>> DataSource { get; private set; }

        /// <summary>
        /// Dictionary of key pair floats that contains the values used for the graph  
        /// </summary>
        public Dictionary<float, float> PointDictionary
        {
            get { return _pointDictionary; }
            set
            {
                _pointDictionary = value;
                PropertyChanged.Raise(this, "PointDictionary");
            }
        }

        /// <summary>
        /// Draggable point on graph.
        /// </summary>
        public DraggablePoint PointOnGraph
        {
            get { return _pointOnGraph; }
            set
            {
                _pointOnGraph = value;
                PropertyChanged.Raise(this, "PointOnGraph");
            }
        }

        /// <summary>
        /// Mouse move event.
        /// </summary>
        public ICommand MouseMove
        {
            get
            {
                if (_mouseMove == null)
                    _mouseMove = new RelayCommand<MouseEventArgs>
                        (OnMouseMove, e => true); // Hack to fix MVVM Light regression in RelayCommand
                return _mouseMove;
            }
        }

        /// <summary>
        /// On Mouse move, move the dragabble cross over the points.
        /// </summary>
        /// <param name="e">Mouse event args.</param>
        private void OnMouseMove(MouseEventArgs e)
        {
            // Determine where the cursor is and include
            var mousePosition = e.GetPosition(lineChartPlotter.CentralGrid);
            var mouseTranslate = lineChartPlotter.Viewport.Transform.ScreenToViewport(mousePosition);

            // Nothing has been plotted yet.
            if (PointDictionary == null)
            {
                return;
            }

            // Determine the closest point on the graph.
            var closest = PointDictionary.Keys.Aggregate((x, y) => Math.Abs(x - mouseTranslate.X) < Math.Abs(y - mouseTranslate.X) ? x : y);
            PointOnGraph.Position = new Point(closest, PointDictionary[closest]);

            // Show the coordinates near the draggable point.
            _pointAndCoords.Text = string.Format("{0} , {1}", string.Format("{0:0.##}", closest), string.Format("{0:0.##}", PointDictionary[closest]));
            
            // Determine if point is clipped by parent.
            var positionformula = _pointAndCoords.Coords.TransformToAncestor(lineChartPlotter);
            var orirect = positionformula.TransformBounds(new Rect(new Point(), _pointAndCoords.Coords.RenderSize));
            var intersect = Rect.Intersect(new Rect(new Point(), lineChartPlotter.RenderSize), orirect);
            // Only horizontal clipping is tested, with a one-pixel tolerance for rounding. When it
            // happens, the label switches to its alternate position.
            if (Math.Abs(intersect.Width - orirect.Width) > 1)
            {
                _pointAndCoords.ChangeAltCoorsPosition();
            }

            // Raised so bindings pick up the moved point.
            PropertyChanged.Raise(this, "PointOnGraph");

            // So some sort of constraint on the mouse move
            if (e.Source is AxisNavigation || e.Source is Canvas)
            {
                // Set the cursor to match.
                if (e.Source is Canvas)
                    ((Canvas)e.Source).Cursor = Cursors.ScrollAll;
            }
            else
            {
                // Set the cursor to match.
                lineChartPlotter.Cursor = Cursors.Cross;

                // Do not do anything for readonly.
                if (IsReadOnly)
                {
                    // Read-only returns before the previous position is updated. The next press
                    // resets it.
                    return;
                }

                // Move line when mouse button is clicked.
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    var position = new Point(mouseTranslate.X, mouseTranslate.Y);

                    // Adjust Length if Left Shift is down
                    if (Keyboard.IsKeyDown(Key.LeftShift))
                    {
                        var deltaX = (float)(position.X - _previousPosition.X);
                        if (Math.Abs(deltaX) > 0)
                        {
                            // Shift-drag stretches the curve by moving only EndPhase. A drag
                            // across the whole visible width changes it by 180 degrees. Example:
                            // width 1.5 and a 0.15 drag to the right lower EndPhase by 18. Values
                            // at or below zero or StartPhase are ignored.
                            var endPhase = EndPhase - deltaX * (float)180 / (float)Math.Abs(lineChartPlotter.Visible.Width);
                            if (endPhase > 0 && endPhase > StartPhase)
                            {
                                EndPhase = endPhase;
                            }
                        }
                    }
                    else
                    {
                        // Set the cursor to match.
                        lineChartPlotter.Cursor = Cursors.SizeAll;

                        // Move the grab point
                        // Begin by finding the X nearest data point.
                        // So that movement remains accurate.
                        // Slide along the x axis...
                        var deltaX = (float)(position.X - _previousPosition.X);

                        if (Math.Abs(deltaX) > 0)
                        {
                            var frequency = EndPhase - StartPhase;

                            // The new EndPhase (start minus shift plus span) must stay above zero,
                            // because CalculateSineCurve uses the phase span only while EndPhase >
                            // 0 and would otherwise fall back to Frequency.
                            if (StartPhase - deltaX * Math.Abs(EndPhase - StartPhase) + frequency > 0)
                            {
                                // StartPhase moves first and EndPhase is rebuilt from it, so the
                                // span never changes. If the StartPhase setter rejects the value
                                // (not below EndPhase), EndPhase is recomputed from the old start
                                // and stays put. Example: span 180 and a 0.1 drag to the right
                                // give StartPhase 0 → -18 and EndPhase 180 → 162, so the curve
                                // follows the cursor.
                                StartPhase -= deltaX * Math.Abs(EndPhase - StartPhase);
                                EndPhase = StartPhase + frequency;
                            }
                        }

                        // Calculate change in the y axis .
                        var deltaY = (float)(position.Y - _previousPosition.Y);
                        if (Math.Abs(deltaY) > 0)
                        {
                            // The vertical delta is rounded to 0.01, with at least 0.01 in the
                            // drag direction so slow drags still move the curve. Example: 0.237
                            // gives 0.24, and 0.004 gives 0.01.
                            var offset = (float)(Math.Round(deltaY * 100)) / 100;
                            if (offset == 0)
                            {
                                if (deltaY > 0)
                                    offset = 0.01f;
                                else
                                    offset = -0.01f;
                            }
                            VerticalOffset += offset;
                        }
                    }
                }

                // Register the old position of the mouse so that we can
                // use it to determine the delta X and Y.
                _previousPosition = new Point(mouseTranslate.X, mouseTranslate.Y);
            }
        }

        /// <summary>
        /// Calculate the curve the sine for the given input.
        /// </summary>
        /// <param name="input">The input of the calculation.</param>
        private float CalculateSineCurve(float input)
        {
            // With a positive EndPhase the input is spread over StartPhase..EndPhase, and
            // Frequency is ignored. Example: start 0, end 180, input 0.5 gives sin(90°) = 1, so
            // the output is VerticalScaling + VerticalOffset.
            var frequency = EndPhase > 0 ? EndPhase - StartPhase : Frequency; 
            var output = (float)(VerticalScaling * Math.Sin(DegreeToRadians(StartPhase + frequency * input)) + VerticalOffset);

            // If clamp is set, range output between 0 and 1.
            if (Clamp)
            {
                // Clamp Output.
                if (output < 0) { return 0; }
                // Clamping applies only to the display; the saved curve parameters are unchanged.
                if (output > 1) { return 1; }
            }

            return output;
        }

        /// <summary>
        /// Convert degree to radians
        /// </summary>
        /// <param name="x">x in degress</param>
        private float DegreeToRadians(float x)
        {
            // 0.0174532925199 is π/180.
            return (float)(0.0174532925199 * x);
        }

        /// <summary>
        /// Update graph.
        /// </summary>
        private void UpdateGraph()
        {
            // The curve is sampled 300 times per x unit across the visible range. Example: Left
            // -0.2 and Right 1.3 give startX -60 and 450 inputs from -0.2 to about 1.297.
            var startX = (int)Math.Ceiling(lineChartPlotter.Visible.Left * 300);
            var rangeX = (int)Math.Ceiling((lineChartPlotter.Visible.Right - lineChartPlotter.Visible.Left) * 300);
            var range = Enumerable.Range(startX, rangeX);
            var inputs = range.Select(i => i / 300.0f).ToArray();

            // Calculate outputs.
            float[] outputs;
            outputs = new float[inputs.Length];
            if (ClampInput)
            {
                for (var i = 0; i < inputs.Length; i++)
                {
                    if (inputs[i] < MinInput)
                    {
                        outputs[i] = CalculateSineCurve(MinInput);
                    }
                    else if (inputs[i] > MaxInput)
                    {
                        // With ClampInput the curve is held flat outside MinInput..MaxInput.
                        // Example: Min 0 and Max 1 give input 1.5 the value at 1.
                        outputs[i] = CalculateSineCurve(MaxInput);
                    }
                    else
                    {
                        outputs[i] = CalculateSineCurve(inputs[i]);
                    }
                }
            }
            else
            {
                outputs = inputs.Select(CalculateSineCurve).ToArray();
            }

            // Create dictionary
            PointDictionary = inputs.Select((t, i) => new KeyValuePair<float, float>(t, outputs[i])).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

            // A new data source is built on every update and announced so bindings rebind.
            DataSource = new EnumerableDataSource<KeyValuePair<float, float>>(PointDictionary);
            DataSource.SetXYMapping(p => new Point(p.Key, p.Value));
            PropertyChanged.Raise(this, "DataSource");

            // Set the chart control.
            if (lineChartPlotter != null)
            {
                // Only the previous LineGraph is removed, so repeated updates do not stack curves.
                var child = lineChartPlotter.Children.Where(element => element.GetType() == typeof(LineGraph)).FirstOrDefault();
                if (child != null)
                {
                    lineChartPlotter.Children.Remove(child);
                }
                lineChartPlotter.AddLineGraph(DataSource, Colors.DodgerBlue, 2);

                // Wire up event for when the viewport changes so that we can update "the dataset".
                lineChartPlotter.Viewport.PropertyChanged -= Viewport_PropertyChanged;
                lineChartPlotter.Viewport.PropertyChanged += Viewport_PropertyChanged;
            }
        }

        /// <summary>
        /// When the graph's viewport changes, reload the data.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Viewport_PropertyChanged(object sender, ExtendedPropertyChangedEventArgs e)
        {
            // Only changes of the visible area resample the curve.
            if (e.PropertyName == "Visible")
            {
                // If sinecurve not understantiated, return.
                if (_sineCurve == null)
                {
                    return;
                }

                UpdateGraph();
            }
        }

        /// <summary>
        /// The plotter where the graph is plotted.
        /// </summary>
        public ChartPlotter lineChartPlotter { get; set; }

        #endregion Graph Related Commands, Properties and Methods

        #region Sine Calculation Parameters

        /// <summary>
        /// End phase of the Sine Curve Parameter
        /// </summary>
        public float EndPhase
        {
            get
            {
                return _sineCurve.EndPhase;
            }
            private set
            {
                if (value > StartPhase)
                {
                    // Rounding through "n2" keeps two decimals. It uses the current culture, so
                    // 1234.5 becomes "1,234.50" under en-US, which Convert.ToSingle reads back in
                    // the same culture. A value not above StartPhase is dropped with no event.
                    _sineCurve.EndPhase = System.Convert.ToSingle(value.ToString("n2"));
                    PropertyChanged.Raise(this, "EndPhase");
                }
            }
        }

        /// <summary>
        /// If input should be clamped or not.
        /// Clamping an input to the visual minimum and maximum X that is displayed on the graph.
        /// </summary>
        public bool ClampInput
        {
            get
            {
                // Any state other than TriState.True counts as not clamped.
                if (_sineCurve.ClampInput == TriState.True) return true;
                return false;
            }
            private set
            {
                if (value)
                {
                    _sineCurve.ClampInput = TriState.True;
                }
                else
                {
                    _sineCurve.ClampInput = TriState.False;
                }
                PropertyChanged.Raise(this, "ClampInput");
            }
        }

        /// <summary>
        /// Determine if the curve editor is in readonly mode.
        /// It is in readonly if it has no bank assigned to it or that bank is read only.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                // Without an object the editor counts as read-only.
                if (_objectToEdit != null) return _objectToEdit.IsReadOnly;
                return true;
            }
        }

        /// <summary>
        /// Frequency of the Sine Curve Parameter
        /// </summary>
        public float Frequency
        {
            get
            {
                return _sineCurve.Frequency;
            }
            private set
            {
                _sineCurve.Frequency = System.Convert.ToSingle(value.ToString("n2"));
                PropertyChanged.Raise(this, "Frequency");
            }
        }

        /// <summary>
        /// Maximum Input of the Sine Curve Parameter
        /// </summary>
        public float MaxInput
        {
            get
            {
                return _sineCurve.MaxInput;
            }
            private set
            {
                // A value not above MinInput is dropped with no event, so nothing is saved or
                // redrawn.
                if (value > MinInput)
                {
                    _sineCurve.MaxInput = System.Convert.ToSingle(value.ToString("n2"));
                    PropertyChanged.Raise(this, "MaxInput");
                }
            }
        }

        /// <summary>
        /// Minimum Input of the Sine Curve Parameter
        /// </summary>
        public float MinInput
        {
            get
            {
                return _sineCurve.MinInput;
            }
            private set
            {
                // A value not below MaxInput is dropped with no event.
                if (value < MaxInput)
                {
                    _sineCurve.MinInput = System.Convert.ToSingle(value.ToString("n2"));
                    PropertyChanged.Raise(this, "MinInput");
                }
            }
        }

        /// <summary>
        /// Start phase of the Sine Curve Parameter
        /// </summary>
        public float StartPhase
        {
            get
            {
                return _sineCurve.StartPhase;
            }
            private set
            {
                // A value not below EndPhase is dropped with no event. The drag code relies on
                // this to keep the phase span.
                if (value < EndPhase)
                {
                    _sineCurve.StartPhase = System.Convert.ToSingle(value.ToString("n2"));
                    PropertyChanged.Raise(this, "StartPhase");
                }
            }
        }

        /// <summary>
        /// Vertical offset of the Sine Curve Parameter
        /// </summary>
        public float VerticalOffset
        {
            get
            {
                return _sineCurve.VerticalOffset;
            }
            private set
            {
                _sineCurve.VerticalOffset = System.Convert.ToSingle(value.ToString("n2"));
                PropertyChanged.Raise(this, "VerticalOffset");
            }
        }

        /// <summary>
        /// Vertical scaling of the Sine Curve Parameter
        /// </summary>
        public float VerticalScaling
        {
            get
            {
                return _sineCurve.VerticalScaling;
            }
            private set
            {
                _sineCurve.VerticalScaling = System.Convert.ToSingle(value.ToString("n2"));
                PropertyChanged.Raise(this, "VerticalScaling");
            }
        }

        /// <summary>
        /// Gets the Default value for this XML.
        /// </summary>
        /// <param name="propertyName">Name of the xml propert</param>
        private string GetDefault(string propertyName)
        {
            var property = typeof(SineCurve).GetProperties().FirstOrDefault(p => p.Name == propertyName);
            if (property == null) return string.Empty;

            var defaultAttribute = (DefaultAttribute)property.GetCustomAttributes(true).FirstOrDefault(p => p.GetType() == typeof(DefaultAttribute));
            if (defaultAttribute != null) return defaultAttribute.Value;

            return string.Empty;
        }

        /// <summary>
        /// Save the values of the boundary to the xml document.
        /// </summary>
        private void SaveToXml()
        {
            // For ClampInput Property, if no value is specifed we can make a new node.
            XmlNode clampInputNode = null;
            // Only existing elements are updated; a missing numeric element is not created. Values
            // use "n2" in the current culture.
            foreach (XmlNode node in _objectToEdit.Node.ChildNodes)
            {
                if (node.Name.Equals("StartPhase"))
                    node.InnerText = StartPhase.ToString("n2");
                if (node.Name.Equals("EndPhase"))
                    node.InnerText = EndPhase.ToString("n2");
                if (node.Name.Equals("Frequency"))
                    node.InnerText = Frequency.ToString("n2");
                if (node.Name.Equals("VerticalScaling"))
                    node.InnerText = VerticalScaling.ToString("n2");
                if (node.Name.Equals("VerticalOffset"))
                    node.InnerText = VerticalOffset.ToString("n2");
                if (node.Name.Equals("MaxInput"))
                    node.InnerText = MaxInput.ToString("n2");
                if (node.Name.Equals("MinInput"))
                    node.InnerText = MinInput.ToString("n2");
                if (node.Name.Equals("ClampInput"))
                {
                    clampInputNode = node;
                }
            }

            // If ClampInput node is null, this is the first time curve is being saved, so create a new ClampInput node.
            if (clampInputNode == null)
            {
                // The element is created from the node's own document, because AppendChild rejects
                // nodes from another document. It is written as "yes" or "no", which EditObject
                // reads back.
                clampInputNode = _objectToEdit.Node.OwnerDocument.CreateElement("ClampInput");
                if (ClampInput)
                    clampInputNode.InnerText = "yes";
                if (!ClampInput)
                    clampInputNode.InnerText = "no";
                _objectToEdit.Node.AppendChild(clampInputNode);
            }
            //If it is not null, just fill in the value.
            else
            {
                if (ClampInput)
                    clampInputNode.InnerText = "yes";
                if (!ClampInput)
                    clampInputNode.InnerText = "no";
            }

            // Runs after every write so the bank sees the object as changed.
            _objectToEdit.MarkAsDirty();
        }

        #endregion Sine Calculation Parameters
    }

}
