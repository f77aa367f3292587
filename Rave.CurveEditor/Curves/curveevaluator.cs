/*
 * Base for objects that turn a curve's control points into a geometry string. It links the curve
 * back to itself as its parent, calls the subclass's Evaluate whenever the control-point list
 * raises ListChanged, and maps selection to a thicker line. Dispose detaches the list handler so
 * the curve stops driving this evaluator.
 */
using rage.ToolLib;
using System;
using System.ComponentModel;
using WPFToolLib.Extensions;

namespace Rave.CurveEditor.Curves
{
    public abstract class CurveEvaluator : ICurveEvaluator, INotifyPropertyChanged, IDisposable
    {
        #region Constants
        private const int DEFAULT_CURVE_THICKNESS = 2;
        private const int SELECTED_CURVE_THICKNESS = 3;
        #endregion // Constants

        #region Fields
        private String m_curveGeometry;

        private Int32 m_curveThickness;
        #endregion

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion // Events
        private ICurveEditorModel parent;
        private ICurve curve;

        #region Construction
        protected CurveEvaluator(ICurve curve)
        {
            if (curve == null)
            {
                throw new ArgumentNullException("curve");
            }

            this.Curve = curve;
            // Setting the back reference here lets the curve and its points reach the editor
            // model, whose axes ControlPoint uses for positions.
            this.Curve.Parent = this;
            this.CurveThickness = DEFAULT_CURVE_THICKNESS;

            // This class calls Evaluate only from this handler, so CurveGeometry stays null until
            // the list first changes unless a subclass sets it sooner.
            this.Curve.ControlPoints.ListChanged += OnListChanged;
        }
        #endregion // Construction

        #region Overrides
        protected abstract void Evaluate();
        #endregion // Overrides

        #region ICurveEvaluator Implementation
        #region Properties
        public ICurveEditorModel Parent
        {
            get { return parent; }
            protected set { parent = value; }
        }

        public Boolean IsSelected
        {
            get { return this.Curve.IsSelected; }
            set
            {
                if (this.Curve.IsSelected == value)
                    return;

                this.Curve.IsSelected = value;
                // Selected curves are drawn 3 units thick and others 2; the thickness follows only
                // changes made through this property.
                this.CurveThickness = value == true ? SELECTED_CURVE_THICKNESS : DEFAULT_CURVE_THICKNESS;
            }
        }

        public Int32 CurveThickness
        {
            get { return m_curveThickness; }
            private set
            {
                if (m_curveThickness == value)
                    return;

                m_curveThickness = value;
                PropertyChanged.Raise(this, "CurveThickness");
            }
        }

        public String CurveGeometry
        {
            get { return m_curveGeometry; }
            protected set
            {
                // Equal strings skip the notification, so re-evaluating to the same geometry
                // raises no PropertyChanged.
                if (m_curveGeometry == value)
                    return;

                m_curveGeometry = value;
                PropertyChanged.Raise(this, "CurveGeometry");
            }
        }

        public ICurve Curve
        {
            get { return curve; }
            private set { curve = value; }
        }
        #endregion // Properties

        #region IDisposable Implementation
        public void Dispose()
        {
            this.Curve.ControlPoints.ListChanged -= OnListChanged;
        }
        #endregion // IDisposable Implementation
        #endregion // ICurveEvaluator Implementation

        private void OnListChanged(Object sender, ListChangedEventArgs e)
        {
            this.Evaluate();
        }
    } // CurveEvaluator
} // Rave.CurveEditor.Curves namespace
