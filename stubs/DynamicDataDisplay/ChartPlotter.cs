// Stand-in for the DynamicDataDisplay charting library (not served here): the members the sine curve
// editor calls. A plotter shows a viewport (a rectangle of data coordinates) on its central grid and
// draws its children there.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Research.DynamicDataDisplay
{
    /// <summary>
    /// Something drawn by a plotter; it is told when it is added to and removed from one.
    /// </summary>
    public interface IPlotterElement
    {
        void OnPlotterAttached(ChartPlotter plotter);

        void OnPlotterDetaching(ChartPlotter plotter);
    }

    public class ChartPlotter : ContentControl
    {
        public ChartPlotter()
        {
            CentralGrid = new Grid { ClipToBounds = true };
            Canvas = new Canvas();
            CentralGrid.Children.Add(Canvas);
            Content = CentralGrid;
            Viewport = new Viewport2D(this);
            Children = new ObservableCollection<IPlotterElement>();
            Children.CollectionChanged += OnChildrenChanged;
            CentralGrid.SizeChanged += (sender, e) => Viewport.Refresh();
        }

        /// <summary>
        /// The area the data is drawn in.
        /// </summary>
        public Grid CentralGrid { get; private set; }

        /// <summary>
        /// Where the children draw themselves, over the central grid.
        /// </summary>
        public Canvas Canvas { get; private set; }

        public ObservableCollection<IPlotterElement> Children { get; private set; }

        public Viewport2D Viewport { get; private set; }

        /// <summary>
        /// The data rectangle shown.
        /// </summary>
        public Rect Visible
        {
            get { return Viewport.Visible; }
            set { Viewport.Visible = value; }
        }

        private void OnChildrenChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (IPlotterElement element in e.OldItems)
                {
                    element.OnPlotterDetaching(this);
                }
            }

            if (e.NewItems != null)
            {
                foreach (IPlotterElement element in e.NewItems)
                {
                    element.OnPlotterAttached(this);
                }
            }
        }
    }

    public class ExtendedPropertyChangedEventArgs : EventArgs
    {
        public ExtendedPropertyChangedEventArgs(string propertyName)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; private set; }
    }

    /// <summary>
    /// The data rectangle a plotter shows.
    /// </summary>
    public class Viewport2D
    {
        private readonly ChartPlotter m_plotter;
        private Rect m_visible = new Rect(0, 0, 1, 1);

        public Viewport2D(ChartPlotter plotter)
        {
            m_plotter = plotter;
        }

        /// <summary>
        /// Raised with "Visible" when the data rectangle shown, or the size it is shown at, changes.
        /// </summary>
        public event EventHandler<ExtendedPropertyChangedEventArgs> PropertyChanged;

        public Rect Visible
        {
            get { return m_visible; }
            set
            {
                if (m_visible != value)
                {
                    m_visible = value;
                    Refresh();
                }
            }
        }

        /// <summary>
        /// Whether the view may be fitted to the data by itself.
        /// </summary>
        public bool AutoFitToView { get; set; }

        /// <summary>
        /// Maps between the central grid's pixels and data coordinates.
        /// </summary>
        public CoordinateTransform Transform
        {
            get { return new CoordinateTransform(m_visible, new Rect(m_plotter.CentralGrid.RenderSize)); }
        }

        /// <summary>
        /// Scales the data rectangle about its centre: a factor above 1 shows more, below 1 less.
        /// </summary>
        public void Zoom(double factor)
        {
            var center = new Point(m_visible.X + m_visible.Width / 2, m_visible.Y + m_visible.Height / 2);
            var width = m_visible.Width * factor;
            var height = m_visible.Height * factor;
            Visible = new Rect(center.X - width / 2, center.Y - height / 2, width, height);
        }

        internal void Refresh()
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new ExtendedPropertyChangedEventArgs("Visible"));
            }
        }
    }

    /// <summary>
    /// Maps data coordinates (y up) to screen pixels (y down) and back.
    /// </summary>
    public class CoordinateTransform
    {
        private readonly Rect m_viewport;
        private readonly Rect m_screen;

        public CoordinateTransform(Rect viewport, Rect screen)
        {
            m_viewport = viewport;
            m_screen = screen;
        }

        public Point ViewportToScreen(Point point)
        {
            return new Point(
                m_screen.Left + (point.X - m_viewport.Left) * m_screen.Width / m_viewport.Width,
                m_screen.Bottom - (point.Y - m_viewport.Top) * m_screen.Height / m_viewport.Height);
        }

        public Point ScreenToViewport(Point point)
        {
            return new Point(
                m_viewport.Left + (point.X - m_screen.Left) * m_viewport.Width / m_screen.Width,
                m_viewport.Top + (m_screen.Bottom - point.Y) * m_viewport.Height / m_screen.Height);
        }
    }
}
