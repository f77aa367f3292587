using System;
using System.ComponentModel;
using System.Windows;

using GalaSoft.MvvmLight.Command;
using Rave.CurveEditor2.Axes;
using Rave.CurveEditor2.Curves;

namespace Rave.CurveEditor2
{
    /// <summary>
    /// What the curve editor view shows and does, over a CurveEditorModel.
    /// </summary>
    public class CurveEditorViewModel
    {
        /// <summary>
        /// Zoom step of the mouse wheel and of ZoomOut.
        /// </summary>
        private const double ZOOM_STEP = 1.1;

        private readonly CurveEditorModel m_model;

        public CurveEditorViewModel(CurveEditorModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            m_model = model;
            AllowContextMenu = true;
            ShowZoomControls = true;
            ZoomOut = new RelayCommand(OnZoomOut, () => XAxis.Zoom > 1);
        }

        /// <summary>
        /// Whether the editor offers its add / remove curve menu.
        /// </summary>
        public bool AllowContextMenu { get; set; }

        /// <summary>
        /// Whether the editor zooms (Ctrl + mouse wheel) and pans (Ctrl + drag).
        /// </summary>
        public bool ShowZoomControls { get; set; }

        public BindingList<CurveEvaluator> CurveEvaluators
        {
            get { return m_model.CurveEvaluators; }
        }

        public AxisModel XAxis
        {
            get { return m_model.XAxis; }
        }

        public AxisModel YAxis
        {
            get { return m_model.YAxis; }
        }

        /// <summary>
        /// Zooms both axes out one step about their middle, down to no zoom (then the axes show 0 to 1 again).
        /// </summary>
        public RelayCommand ZoomOut { get; private set; }

        public Curve AddCurve(CurveTypes type)
        {
            return m_model.AddCurve(type);
        }

        public void RemoveCurve(Curve curve)
        {
            m_model.RemoveCurve(curve);
        }

        /// <summary>
        /// Adds a point at a screen position (y measured up from the bottom) to the evaluator's curve.
        /// </summary>
        public void AddPointToCurve(Point point, CurveEvaluator curveEvaluator)
        {
            m_model.AddPointToCurve(point, curveEvaluator.Curve);
        }

        private void OnZoomOut()
        {
            foreach (var axis in new[] { XAxis, YAxis })
            {
                axis.ZoomToCanvasPoint(axis.Length / 2, Math.Max(1 / ZOOM_STEP, 1 / axis.Zoom));
                if (axis.Zoom <= 1)
                {
                    axis.Displacement = 0;
                }
            }

            ZoomOut.RaiseCanExecuteChanged();
        }
    }
}
