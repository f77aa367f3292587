/*
 * Code-behind for the category deletion window: the second constructor binds the given view model
 * as DataContext, and CloseWindow closes the window from a routed event.
 */
using System.Windows;

namespace Rave.HierarchyBrowser.CategoriesBrowser
{
    /// <summary>
    /// Interaction logic for CategoryDeleteView.xaml
    /// </summary>
    public partial class CategoryDeleteView : Window
    {
        public CategoryDeleteView()
        {
            InitializeComponent();

        }

        public CategoryDeleteView(CategoryDeleteViewModel categoryDelete)
        {
            InitializeComponent();
            DataContext = categoryDelete;
        }

        private void CloseWindow(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
