using System.ComponentModel;

namespace Rave.CurveEditor.Curves
{
    /// <summary>
    /// The control points of one curve.
    /// </summary>
    public interface ICurve
    {
        ICurveEvaluator Parent { get; set; }

        bool IsSelected { get; set; }

        BindingList<ControlPoint> ControlPoints { get; }
    }
}
