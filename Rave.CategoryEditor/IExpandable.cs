/*
 * Contract for grid cells that expand when Space is pressed.
 */
namespace Rave.CategoryEditor
{
    public interface IExpandable
    {
        void Expand();
    }
}
