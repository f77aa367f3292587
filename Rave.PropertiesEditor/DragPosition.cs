/*
 * Defines three named positions, top, bottom and middle, as an enum.
 */
namespace Rave.PropertiesEditor
{
    public enum DragPosition
    {
        TOP,
        BOTTOM,
        MIDDLE,
    }
}
