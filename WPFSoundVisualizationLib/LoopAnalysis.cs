using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace WPFSoundVisualizationLib
{
    /// <summary>
    /// I draw data to be looped cleanly and educate you on what it means when it lines up too.
    /// This allows you to visualize what your waveform is going to look like and what the shape will
    /// be too.
    /// </summary>
    public class LoopAnalysis : Control
    {
        private Canvas _loopCanvas;

        private IWaveformPlayer _soundPlayer;

        private Line _verticalLine;

        private Line _horizontalLine;

        private readonly Path _waveform = new Path();

        static LoopAnalysis()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LoopAnalysis), new FrameworkPropertyMetadata(typeof(LoopAnalysis)));
        }

        /// <summary>
        /// To pass a player to the waveform so I know how to draw myself
        /// </summary>
        public IWaveformPlayer SoundSource
        {
            get
            {
                return _soundPlayer;
            }
            // Setting this does not subscribe to PropertyChanged, so LoopData changes only trigger
            // a redraw after RegisterSoundPlayer.
            set
            {
                _soundPlayer = value;
            }
        }
        /// <summary>
        /// Gets our canvas and adds our first 2 lines
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _loopCanvas = GetTemplateChild("PART_LoopCanvas") as Canvas;
            // RenderSize may still be zero before the first layout pass; the SizeChanged handler
            // below sets the real positions.
            if (_loopCanvas != null)
            {
                //create our initial modifier lines
                _verticalLine = new Line()
                {
                    X1 = _loopCanvas.RenderSize.Width / 2,
                    X2 = _loopCanvas.RenderSize.Width / 2,
                    Y1 = 0,
                    Y2 = _loopCanvas.RenderSize.Height,
                    Stroke = Brushes.Black,
                    StrokeThickness = 1
                };
                _horizontalLine = new Line()
                {
                    X1 = 0,
                    X2 = _loopCanvas.RenderSize.Width,
                    Y1 = _loopCanvas.RenderSize.Height / 2,
                    Y2 = _loopCanvas.RenderSize.Height / 2,
                    Stroke = Brushes.Black,
                    StrokeThickness = 1
                };
                _loopCanvas.Children.Add(_verticalLine);
                _loopCanvas.Children.Add(_horizontalLine);

                //adds the waveform to the canvas
                _waveform.Stroke = Brushes.Blue;
                _waveform.StrokeThickness = 1;
                // Added after the two lines so the waveform renders on top of them.
                _loopCanvas.Children.Add(_waveform);

                //basic anonymous function to make sure lines move along in tandem with the canvas resizes.
                SizeChanged += delegate
                {
                    _verticalLine.X1 = _loopCanvas.RenderSize.Width / 2;
                    _verticalLine.X2 = _loopCanvas.RenderSize.Width / 2;
                    _verticalLine.Y1 = 0;
                    _verticalLine.Y2 = _loopCanvas.RenderSize.Height;
                    _horizontalLine.X1 = 0;
                    _horizontalLine.X2 = _loopCanvas.RenderSize.Width;
                    _horizontalLine.Y1 = _loopCanvas.RenderSize.Height / 2;
                    _horizontalLine.Y2 = _loopCanvas.RenderSize.Height / 2;
                    // Point positions scale with the canvas size, so the wave has to be rebuilt
                    // whenever the size changes.
                    UpdateWaveForm();
                };
            }
        }

        /// <summary>
        /// Matches our player to our loopAnalysis so it knows where to get the data from
        /// </summary>
        /// <param name="soundPlayer"></param>
        public void RegisterSoundPlayer(IWaveformPlayer soundPlayer)
        {
            _soundPlayer = soundPlayer;
            // A null soundPlayer throws here, after the field has already been assigned.
            soundPlayer.PropertyChanged += soundPlayer_PropertyChanged;
        }
        /// <summary>
        /// Updates our looping waveform if the target changes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void soundPlayer_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only LoopData changes cause a redraw; other player properties are ignored.
            if (e.PropertyName == "LoopData")
            {
                UpdateWaveForm();
            }
        }
        /// <summary>
        /// Updates the waveform stored in my loopCanvas
        /// </summary>
        private void UpdateWaveForm()
        {
            // Before the template is applied, or while there is no player or data, the previous
            // path is left as it is.
            if (_loopCanvas == null || _soundPlayer == null || _soundPlayer.LoopData == null)
            {
                return;
            }

            //create and populate a list of points from our looped data.
            List<Point> wavePointsLocations = new List<Point>();
            for (int i = 0; i < _soundPlayer.LoopData.Length; i++)
            {
                //get x based off linearly increasing over the x value of the canvas
                double x = (((double)i) / ((double)_soundPlayer.LoopData.Length)) * _loopCanvas.RenderSize.Width;
                //get y based off the inflated loopData and then linearly scaled over the canvas height.
                double y = ((_soundPlayer.LoopData[i] + 32767d) / 65535) * _loopCanvas.RenderSize.Height;
                wavePointsLocations.Add(new Point(x, y));
            }
            //Create a line through the points and add it to our pathFigure
            PolyLineSegment wavePoints = new PolyLineSegment() { Points = new PointCollection(wavePointsLocations) };
            PathFigure pathFig = new PathFigure();
            pathFig.Segments.Add(wavePoints);

            //add our pathFigure to our pathGeometry
            PathGeometry pathGeometry = new PathGeometry();
            pathGeometry.Figures.Add(pathFig);

            //change the data bound to the path to our newly created waveform.
            _waveform.Data = pathGeometry;
        }
    }
}
