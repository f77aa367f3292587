/*
 * Base for objects that turn a Curve's control points and bezier points into path markup. The
 * constructor creates the Curve and subscribes to both of its point collections, and any change to
 * either calls the derived Evaluate. Evaluate can build its markup with ToScreen and
 * AppendExtendedLines and store it in CurveGeometry. Each property raises PropertyChanged only
 * when its value really changes. Selection also switches the stroke thickness between 2 and 3.
 * Dispose removes the two subscriptions again.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;

using WPFToolLib.Extensions;

namespace Rave.CurveEditor2.Curves
{
    /// <summary>
    /// Draws a curve: every change of its points or bezier points builds CurveGeometry (path markup in
    /// screen pixels) again.
    /// </summary>
    public abstract class CurveEvaluator : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Thickness used while the curve is not selected; IsSelected switches between this value
        /// and SELECTED_CURVE_THICKNESS.
        /// </summary>
        private const int DEFAULT_CURVE_THICKNESS = 2;
        private const int SELECTED_CURVE_THICKNESS = 3;

        private string m_curveGeometry;
        private int m_curveThickness;

        public event PropertyChangedEventHandler PropertyChanged;

        protected CurveEvaluator(CurveEditorModel parent, string curveColor, int? maxControlPoints)
        {
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }

            Parent = parent;
            // The Curve is given this evaluator as its owner and is created before the handlers
            // below are attached to its collections.
            Curve = new Curve(this, curveColor, maxControlPoints);
            // Set through the property so that the field starts at 2 instead of 0; no one can be
            // listening yet.
            CurveThickness = DEFAULT_CURVE_THICKNESS;
            Curve.ControlPoints.ListChanged += OnListChanged;
            Curve.BezierPoints.CollectionChanged += OnBezierPointsChanged;
        }

        public CurveEditorModel Parent { get; private set; }

        public Curve Curve { get; private set; }

        public bool IsSelected
        {
            get { return Curve.IsSelected; }
            set
            {
                // The guard means that setting the current value again raises no event and leaves
                // the thickness alone.
                if (Curve.IsSelected != value)
                {
                    Curve.IsSelected = value;
                    PropertyChanged.Raise(this, "IsSelected");
                    // Thickness follows selection: true gives 3, false gives 2.
                    CurveThickness = value ? SELECTED_CURVE_THICKNESS : DEFAULT_CURVE_THICKNESS;
                }
            }
        }

        public int CurveThickness
        {
            get { return m_curveThickness; }
            private set
            {
                if (m_curveThickness != value)
                {
                    m_curveThickness = value;
                    PropertyChanged.Raise(this, "CurveThickness");
                }
            }
        }

        public string CurveGeometry
        {
            get { return m_curveGeometry; }
            protected set
            {
                // Strings are compared by value, so building the same markup again raises no
                // CurveGeometry change.
                if (m_curveGeometry != value)
                {
                    m_curveGeometry = value;
                    PropertyChanged.Raise(this, "CurveGeometry");
                }
            }
        }

        /// <summary>
        /// Removes the two handlers added in the constructor; after this, point changes no longer
        /// call Evaluate.
        /// </summary>
        public void Dispose()
        {
            Curve.ControlPoints.ListChanged -= OnListChanged;
            Curve.BezierPoints.CollectionChanged -= OnBezierPointsChanged;
        }

        protected abstract void Evaluate();

        /// <summary>
        /// The screen position of a normalised point as path markup "x,y" (y measured down from the top).
        /// </summary>
        protected string ToScreen(double x, double y)
        {
            // InvariantCulture keeps "." as the decimal mark, because "," is the x/y separator in
            // the markup. The y value is flipped from the axis: with a DrawingLength of 200 and a
            // screen value of 50 for y, the markup y is 150.
            return string.Format(
                CultureInfo.InvariantCulture,
                "{0},{1}",
                Parent.XAxis.GetScreenFromValue(x),
                Parent.YAxis.DrawingLength - Parent.YAxis.GetScreenFromValue(y));
        }

        /// <summary>
        /// Appends the lines that extend the curve beyond its first and last points: Horizontal draws the
        /// point's level out to the start / end of the x axis, Vertical drops to y = 0, Both draws the two.
        /// Without modes both ends extend horizontally.
        /// </summary>
        protected void AppendExtendedLines(StringBuilder geometry, Tuple<ExtendedLineMode, ExtendedLineMode> extendedLines)
        {
            if (Curve.ControlPoints.Count > 0)
            {
                // The first point extends towards normalised x = 0 and the last towards x = 1. A
                // null tuple gives Horizontal at both ends, and an empty point list adds nothing.
                AppendExtendedLine(geometry, Curve.ControlPoints.First(), 0, extendedLines == null ? ExtendedLineMode.Horizontal : extendedLines.Item1);
                AppendExtendedLine(geometry, Curve.ControlPoints.Last(), 1, extendedLines == null ? ExtendedLineMode.Horizontal : extendedLines.Item2);
            }
        }

        private void AppendExtendedLine(StringBuilder geometry, ControlPoint point, double edge, ExtendedLineMode mode)
        {
            if (mode == ExtendedLineMode.Horizontal || mode == ExtendedLineMode.Both)
            {
                // Each segment begins with its own M, so it forms a separate subpath and is not
                // joined to the curve itself.
                geometry.Append(" M ").Append(ToScreen(point.X, point.Y)).Append(" L ").Append(ToScreen(edge, point.Y));
            }

            if (mode == ExtendedLineMode.Vertical || mode == ExtendedLineMode.Both)
            {
                // For a point (0.2, 0.7) this adds a line from (0.2, 0.7) straight down to (0.2,
                // 0).
                geometry.Append(" M ").Append(ToScreen(point.X, point.Y)).Append(" L ").Append(ToScreen(point.X, 0));
            }
        }

        /// <summary>
        /// Both handlers ignore the event details and evaluate the whole curve again.
        /// </summary>
        private void OnListChanged(object sender, ListChangedEventArgs e)
        {
            Evaluate();
        }

        private void OnBezierPointsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Evaluate();
        }
    }
}
