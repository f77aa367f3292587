using System.Windows;
using Rave.CurveEditor.Axes;

namespace Rave.CurveEditor.Curves
{
    /// <summary>
    /// The editor's axes and the adding of control points.
    /// </summary>
    public interface ICurveEditorModel
    {
        IAxisModel XAxis { get; }

        IAxisModel YAxis { get; }

        void AddPointToCurve(Point point, ICurve curve);
    }
}
