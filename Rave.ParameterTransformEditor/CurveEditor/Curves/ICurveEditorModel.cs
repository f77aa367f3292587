using System.Windows;
using Rave.ParameterTransformEditor.CurveEditor.Axes;

namespace Rave.ParameterTransformEditor.CurveEditor.Curves
{
    /// <summary>
    /// The editor's axes and the adding of control points at a screen position.
    /// </summary>
    public interface ICurveEditorModel
    {
        IAxisModel XAxis { get; }

        IAxisModel YAxis { get; }

        void AddPointToCurve(Point point, ICurve curve);
    }
}
