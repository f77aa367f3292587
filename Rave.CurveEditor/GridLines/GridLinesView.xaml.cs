/*
 * Draws the grid lines of the bound view model as a frozen, centred image, and rebuilds that image
 * each time the view model reports a size change.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Rave.CurveEditor.GridLines
{
    public partial class GridLinesView : UserControl
    {
        #region Fields
        private IGridLinesViewModel m_viewModel;
        #endregion // Fields

        #region Constructor
        public GridLinesView()
        {
            InitializeComponent();
        }
        #endregion // Constructor

        #region Event Handlers
        private void OnUserControlLoaded(object sender, RoutedEventArgs e)
        {
            // The view model is read once at load, so replacing the DataContext later does not
            // move the subscription.
            m_viewModel = this.DataContext as IGridLinesViewModel;
            if(m_viewModel != null)
            {
                this.OnSizeChanged();
                m_viewModel.SizeChanged += OnSizeChanged;
            }
        }

        private void OnSizeChanged()
        {
            var geometryDrawing = new GeometryDrawing
            {
                Geometry = m_viewModel.GridLinesGemetryGroup,
                Pen = new System.Windows.Media.Pen(Brushes.LightGray, 1)
            };
            var drawingImage = new DrawingImage(geometryDrawing);
            // Freezing makes the image unmodifiable, so WPF need not track changes to it; a new
            // image replaces it on every resize.
            drawingImage.Freeze();
            this.Content = new Image
            {
                Source = drawingImage,
                Stretch = Stretch.None,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
        }
        #endregion // Event Handlers
    } // GridLinesView
} // Rave.CurveEditor.GridLines
