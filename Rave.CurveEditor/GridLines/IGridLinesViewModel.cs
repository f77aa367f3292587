using System;
using System.Windows.Media;

namespace Rave.CurveEditor.GridLines
{
    /// <summary>
    /// The grid lines as one geometry, redrawn on SizeChanged.
    /// </summary>
    public interface IGridLinesViewModel
    {
        event Action SizeChanged;

        GeometryGroup GridLinesGemetryGroup { get; }
    }
}
