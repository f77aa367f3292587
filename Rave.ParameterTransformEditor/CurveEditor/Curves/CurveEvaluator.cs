/*
 * Abstract base that pairs a Curve with its display state. The constructor creates the Curve with
 * this evaluator, a color and an optional point limit, then subscribes to its control point list
 * so every list change calls the subclass's Evaluate. Subclasses can publish the result through
 * the protected CurveGeometry setter. Selection is stored on the Curve and shown as a thicker
 * line, 3 instead of 2. Dispose removes the list handler.
 */
using System.ComponentModel;
using WPFToolLib.Extensions;

namespace Rave.ParameterTransformEditor.CurveEditor.Curves
{
    public abstract class CurveEvaluator : ICurveEvaluator
    {
        private const int DEFAULT_CURVE_THICKNESS = 2;
        private const int SELECTED_CURVE_THICKNESS = 3;

        protected CurveEvaluator(ICurveEditorModel parent,
                                 string curveColor,
                                 int? maxControlPoints)
        {
            if (parent == null)
            {
                throw new System.ArgumentNullException("parent");
            }
            this.Parent = parent;
            // The Curve gets a back reference to this evaluator, so it exists before any list
            // event can reach OnListChanged.
            this.Curve = new Curve(this, curveColor, maxControlPoints);
            // The field starts at 0, so this first assignment raises a CurveThickness change.
            this.CurveThickness = DEFAULT_CURVE_THICKNESS;

            // Nothing in the constructor calls Evaluate, so CurveGeometry stays null until the
            // list first changes or a subclass sets it.
            this.Curve.ControlPoints.ListChanged += this.OnListChanged;
        }

        #region INotifyPropertyChanged

        /// <summary>
        /// Event to indicate that a property has changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion INotifyPropertyChanged

        /// <summary>
        /// The input/output mapping of this CurveEvaluator
        /// </summary>
        public ParameterTransformOutput Output
        {
            get;
            set;
        }

        /// <summary>
        /// Get the parent model.
        /// </summary>
        public ICurveEditorModel Parent
        {
            get;
            protected set;
        }

        /// <summary>
        /// Get/set whether this curve is selected.
        /// </summary>
        public bool IsSelected
        {
            get { return this.Curve.IsSelected; }
            set 
            {
                // Setting the same value does nothing, so thickness is changed only on a real
                // transition. The Curve is left to report its own IsSelected change.
                if (this.Curve.IsSelected != value)
                {
                    this.Curve.IsSelected = value;
                    this.CurveThickness = (value) ? SELECTED_CURVE_THICKNESS : DEFAULT_CURVE_THICKNESS;
                }
            }
        }

        /// <summary>
        /// Curve thickness.
        /// </summary>
        public int CurveThickness
        {
            get { return m_curveThickness; }
            private set
            {
                if (m_curveThickness != value)
                {
                    m_curveThickness = value;
                    this.PropertyChanged.Raise(this, "CurveThickness");
                }
            }
        }

        /// <summary>
        /// Get the flattened polyline representation.
        /// </summary>
        public string CurveGeometry
        {
            get { return m_curveGeometry; }
            protected set
            {
                // Strings are compared by value, so re-evaluating to identical geometry text
                // raises no change and causes no redraw.
                if (m_curveGeometry != value)
                {
                    m_curveGeometry = value;
                    this.PropertyChanged.Raise(this, "CurveGeometry");
                }
            }
        }

        /// <summary>
        /// Get the curve.
        /// </summary>
        public ICurve Curve
        {
            get;
            private set;
        }

        /// <summary>
        /// Evaluate the curve.
        /// </summary>
        protected abstract void Evaluate();

        /// <summary>
        /// Cleanup.
        /// </summary>
        public void Dispose()
        {
            this.Curve.ControlPoints.ListChanged -= this.OnListChanged;
        }

        #region Event Handlers

        private void OnListChanged(object sender, ListChangedEventArgs e)
        {
            // Every kind of list change, whether an add, a remove, a reset or any other kind the
            // list reports, leads to a full re-evaluation.
            this.Evaluate();
        }

        #endregion Event Handlers


        #region Members

        private string m_curveGeometry;
        private int m_curveThickness;

        #endregion Members
    }
}
