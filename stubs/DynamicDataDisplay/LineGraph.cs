// Stand-in for the DynamicDataDisplay charting library (not served here): a line through a data
// source's points, and the AddLineGraph the sine curve editor calls.
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.Research.DynamicDataDisplay.DataSources;

namespace Microsoft.Research.DynamicDataDisplay
{
    public class LineGraph : PlotterShape
    {
        private readonly IPointDataSource m_dataSource;

        public LineGraph(IPointDataSource dataSource)
        {
            m_dataSource = dataSource;
        }

        protected override Geometry GetGeometry(ChartPlotter plotter)
        {
            var transform = plotter.Viewport.Transform;
            var points = m_dataSource.GetPoints().Select(transform.ViewportToScreen).ToList();
            var figure = new PathFigure { StartPoint = points.FirstOrDefault() };
            figure.Segments.Add(new PolyLineSegment(points.Skip(1), true));
            return new PathGeometry(new[] { figure });
        }
    }

    public static class Plotter2DExtensions
    {
        public static LineGraph AddLineGraph(this ChartPlotter plotter, IPointDataSource dataSource, Color color, double thickness)
        {
            var graph = new LineGraph(dataSource) { Stroke = new SolidColorBrush(color), StrokeThickness = thickness };
            plotter.Children.Add(graph);
            return graph;
        }
    }

    /// <summary>
    /// A path drawn on a plotter's canvas, its geometry built again whenever the viewport changes.
    /// </summary>
    public abstract class PlotterShape : Shape, IPlotterElement
    {
        private ChartPlotter m_plotter;
        private Geometry m_geometry = Geometry.Empty;

        protected override Geometry DefiningGeometry
        {
            get { return m_geometry; }
        }

        public void OnPlotterAttached(ChartPlotter plotter)
        {
            m_plotter = plotter;
            plotter.Canvas.Children.Add(this);
            plotter.Viewport.PropertyChanged += OnViewportChanged;
            OnViewportChanged(null, null);
        }

        public void OnPlotterDetaching(ChartPlotter plotter)
        {
            plotter.Viewport.PropertyChanged -= OnViewportChanged;
            plotter.Canvas.Children.Remove(this);
            m_plotter = null;
        }

        protected abstract Geometry GetGeometry(ChartPlotter plotter);

        private void OnViewportChanged(object sender, ExtendedPropertyChangedEventArgs e)
        {
            m_geometry = GetGeometry(m_plotter);
            InvalidateVisual();
        }
    }
}
