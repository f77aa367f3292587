/*
 * Names which directions a line extends: horizontal, vertical, both or none.
 */
namespace Rave.CurveEditor2.Curves
{
    public enum ExtendedLineMode
    {
        Horizontal,
        Vertical,
        Both,
        None
    }
}
