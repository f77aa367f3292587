using System;

namespace Rave.CurveEditor.GridLines
{
    /// <summary>
    /// The grid lines of an area of the given size.
    /// </summary>
    public interface IGridLinesModel
    {
        event Action SizeChanged;

        double Height { get; set; }

        double Width { get; set; }
    }
}
