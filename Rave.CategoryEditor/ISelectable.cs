/*
 * Contract for grid cells told when they gain or lose the highlight.
 */
namespace Rave.CategoryEditor
{
    public interface ISelectable
    {
        void Select();
        void Deselect();
    }
}
