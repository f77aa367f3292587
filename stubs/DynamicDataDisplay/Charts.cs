// Stand-in for the DynamicDataDisplay charting library (not served here): the axis lines, the
// draggable point, the axis navigation and the data source the sine curve editor uses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Microsoft.Research.DynamicDataDisplay.Charts
{
    /// <summary>
    /// A vertical line across the plotter at data x Value.
    /// </summary>
    public class VerticalLine : PlotterShape
    {
        public double Value { get; set; }

        protected override Geometry GetGeometry(ChartPlotter plotter)
        {
            var transform = plotter.Viewport.Transform;
            var visible = plotter.Visible;
            return new LineGeometry(transform.ViewportToScreen(new Point(Value, visible.Top)), transform.ViewportToScreen(new Point(Value, visible.Bottom)));
        }
    }

    /// <summary>
    /// A horizontal line across the plotter at data y value.
    /// </summary>
    public class HorizontalLine : PlotterShape
    {
        public HorizontalLine(double value)
        {
            Value = value;
        }

        public double Value { get; set; }

        protected override Geometry GetGeometry(ChartPlotter plotter)
        {
            var transform = plotter.Viewport.Transform;
            var visible = plotter.Visible;
            return new LineGeometry(transform.ViewportToScreen(new Point(visible.Left, Value)), transform.ViewportToScreen(new Point(visible.Right, Value)));
        }
    }
}

namespace Microsoft.Research.DynamicDataDisplay.Charts.Shapes
{
    /// <summary>
    /// Content shown on a plotter at data point Position.
    /// </summary>
    public class DraggablePoint : ContentControl, IPlotterElement
    {
        private ChartPlotter m_plotter;
        private Point m_position;

        public Point Position
        {
            get { return m_position; }
            set
            {
                m_position = value;
                Place(null, null);
            }
        }

        public void OnPlotterAttached(ChartPlotter plotter)
        {
            m_plotter = plotter;
            plotter.Canvas.Children.Add(this);
            plotter.Viewport.PropertyChanged += Place;
            Place(null, null);
        }

        public void OnPlotterDetaching(ChartPlotter plotter)
        {
            plotter.Viewport.PropertyChanged -= Place;
            plotter.Canvas.Children.Remove(this);
            m_plotter = null;
        }

        private void Place(object sender, ExtendedPropertyChangedEventArgs e)
        {
            if (m_plotter != null)
            {
                var screen = m_plotter.Viewport.Transform.ViewportToScreen(m_position);
                Canvas.SetLeft(this, screen.X);
                Canvas.SetTop(this, screen.Y);
            }
        }
    }
}

namespace Microsoft.Research.DynamicDataDisplay.Charts.Navigation
{
    /// <summary>
    /// The strip along an axis that pans and zooms that axis.
    /// </summary>
    public class AxisNavigation : FrameworkElement
    {
    }
}

namespace Microsoft.Research.DynamicDataDisplay.DataSources
{
    /// <summary>
    /// Points to plot.
    /// </summary>
    public interface IPointDataSource
    {
        IEnumerable<Point> GetPoints();
    }

    /// <summary>
    /// Plots a sequence of items, each mapped to a point by SetXYMapping.
    /// </summary>
    public class EnumerableDataSource<T> : IPointDataSource
    {
        private readonly IEnumerable<T> m_data;
        private Func<T, Point> m_mapping;

        public EnumerableDataSource(IEnumerable<T> data)
        {
            m_data = data;
        }

        public void SetXYMapping(Func<T, Point> mapping)
        {
            m_mapping = mapping;
        }

        public IEnumerable<Point> GetPoints()
        {
            return m_data.Select(m_mapping);
        }
    }
}
