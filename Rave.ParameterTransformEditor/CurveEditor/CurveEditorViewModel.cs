/*
 * Exposes a CurveEditorModel to the curve editor view by passing curve and point edits straight to
 * it. The model's two axes are wrapped in axis view models, which this class creates and disposes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Rave.ParameterTransformEditor.CurveEditor.Axes;
using Rave.ParameterTransformEditor.CurveEditor.Curves;
using CurveTypes = Rave.CurveEditor2.Curves.CurveTypes;

namespace Rave.ParameterTransformEditor.CurveEditor
{
    /// <summary>
    /// The curve editor view's data, over a CurveEditorModel.
    /// </summary>
    public class CurveEditorViewModel : ICurveEditorViewModel
    {
        private readonly CurveEditorModel m_model;

        public CurveEditorViewModel(CurveEditorModel model)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            m_model = model;
            XAxis = new AxisViewModel(model.XAxis);
            YAxis = new AxisViewModel(model.YAxis);
        }

        public BindingList<ICurveEvaluator> CurveEvaluators
        {
            // Returns the model's own list, not a copy, so changes made through it change the
            // model.
            get { return m_model.CurveEvaluators; }
        }

        public IAxisViewModel XAxis { get; private set; }

        public IAxisViewModel YAxis { get; private set; }

        public ICurve AddCurve(CurveTypes type)
        {
            return m_model.AddCurve(type);
        }

        public ICurve AddCurve(CurveTypes type, IEnumerable<Point> points)
        {
            return m_model.AddCurve(type, points);
        }

        public void RemoveCurve(ICurve curve)
        {
            m_model.RemoveCurve(curve);
        }

        public void AddPointToCurve(Point point, ICurveEvaluator curveEvaluator)
        {
            // The point goes to the evaluator's curve, so a null evaluator throws here.
            m_model.AddPointToCurve(point, curveEvaluator.Curve);
        }

        public void Dispose()
        {
            // Only the two axis view models made in the constructor are disposed; the model is
            // not.
            XAxis.Dispose();
            YAxis.Dispose();
        }
    }
}
