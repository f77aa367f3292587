using System;
using System.ComponentModel;

namespace Rave.ParameterTransformEditor.CurveEditor.Curves
{
    /// <summary>
    /// Draws a curve of the editor it belongs to; Output is what the curve drives.
    /// </summary>
    public interface ICurveEvaluator : INotifyPropertyChanged, IDisposable
    {
        ICurveEditorModel Parent { get; }

        ICurve Curve { get; }

        bool IsSelected { get; set; }

        int CurveThickness { get; }

        string CurveGeometry { get; }

        ParameterTransformOutput Output { get; set; }
    }
}
