using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace WPFToolLib.Extensions
{
    public static class DependencyObjectExtensions
    {
        /// <summary>
        /// The element itself or its nearest ancestor of type T (visual tree, else logical tree), or null.
        /// </summary>
        public static T FindAncestor<T>(this DependencyObject element) where T : DependencyObject
        {
            while (element != null)
            {
                var found = element as T;
                if (found != null)
                {
                    return found;
                }

                element = GetParent(element);
            }

            return null;
        }

        /// <summary>
        /// The first data context of type T found on the element or its ancestors, or null.
        /// </summary>
        public static T FindDataContext<T>(this DependencyObject element) where T : class
        {
            while (element != null)
            {
                var frameworkElement = element as FrameworkElement;
                var found = frameworkElement != null ? frameworkElement.DataContext as T : null;
                if (found != null)
                {
                    return found;
                }

                element = GetParent(element);
            }

            return null;
        }

        /// <summary>
        /// The parent in the visual tree, or in the logical tree for an element outside it.
        /// </summary>
        private static DependencyObject GetParent(DependencyObject element)
        {
            return element is Visual || element is Visual3D ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
        }

        /// <summary>
        /// The mouse position relative to the element.
        /// </summary>
        public static Point GetMousePosition(this IInputElement element)
        {
            return Mouse.GetPosition(element);
        }
    }
}
