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
    /// What the curve editor view shows and does.
    /// </summary>
    public interface ICurveEditorViewModel : IDisposable
    {
        BindingList<ICurveEvaluator> CurveEvaluators { get; }

        IAxisViewModel XAxis { get; }

        IAxisViewModel YAxis { get; }

        ICurve AddCurve(CurveTypes type);

        ICurve AddCurve(CurveTypes type, IEnumerable<Point> points);

        void RemoveCurve(ICurve curve);

        /// <summary>
        /// Adds a point at a screen position (y measured up from the bottom) to the evaluator's curve.
        /// </summary>
        void AddPointToCurve(Point point, ICurveEvaluator curveEvaluator);
    }
}
