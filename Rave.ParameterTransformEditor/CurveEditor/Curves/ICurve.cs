using System;
using System.ComponentModel;

namespace Rave.ParameterTransformEditor.CurveEditor.Curves
{
    /// <summary>
    /// The control points of one curve, in x order.
    /// </summary>
    public interface ICurve
    {
        /// <summary>
        /// Raised when a point or the point list changed.
        /// </summary>
        event Action Dirty;

        ICurveEvaluator Parent { get; }

        string Color { get; }

        bool IsSelected { get; set; }

        BindingList<ControlPoint> ControlPoints { get; }

        void Add(ControlPoint controlPoint);

        void Insert(int index, ControlPoint controlPoint);

        void Remove(ControlPoint controlPoint);

        void Clear();
    }
}
