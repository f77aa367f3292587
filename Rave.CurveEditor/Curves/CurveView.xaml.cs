/*
 * Code-behind for the curve view, whose add-point handler asks the owning editor model to add a
 * point to the bound curve at InsertionPoint. It only does this while that curve is selected and a
 * point has been set.
 */
using System.Windows;
using System.Windows.Controls;

namespace Rave.CurveEditor.Curves
{
    public partial class CurveView : UserControl
    {
        #region Constructor
        public CurveView()
        {
            InitializeComponent();
        }
        #endregion // Constructor

        #region Properties
        public Point? InsertionPoint
        {
            get;
            set;
        }
        #endregion // Properties

        #region Event Handlers
        private void OnAddControlPointClick(object sender, RoutedEventArgs e)
        {
            ICurveEvaluator curveEval = this.DataContext as ICurveEvaluator;
            if (curveEval != null && curveEval.IsSelected)
            {
                ICurveEditorModel model = curveEval.Parent;
                if (this.InsertionPoint != null)
                {
                    model.AddPointToCurve(this.InsertionPoint.Value, curveEval.Curve);
                }
            }
            // The event is marked handled even when nothing was added, so it does not bubble
            // further up the element tree.
            e.Handled = true;
        }
        #endregion // Event Handlers
    } // CurveView
} // Rave.CurveEditor.Curves
