/*
 * Code-behind for the search results, one ListBox per search provider. Mouse, key and context menu
 * handlers pass the selected results to the SearchViewModel in its DataContext. Double-click and
 * Find show a result, Audition plays one and Copy copies the names.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Rave.Search.Model;
using Rave.Search.ViewModel;
using Rave.SearchProvider.Infrastructure.Interfaces;

namespace Rave.Search.View
{
    /// <summary>
    /// The results of a search, a list per provider; double-click or Find asks to show a result,
    /// Space auditions it and Ctrl+C copies the names.
    /// </summary>
    public partial class SearchResultsView : UserControl
    {
        public SearchResultsView()
        {
            InitializeComponent();
        }

        private SearchViewModel ViewModel
        {
            get { return (SearchViewModel)DataContext; }
        }

        private void Results_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Find((ListBox)sender);
        }

        private void Results_KeyDown(object sender, KeyEventArgs e)
        {
            var list = (ListBox)sender;
            if (list.SelectedItems.Count > 0)
            {
                // The whole selection goes to the view model's key command; a list with nothing
                // selected sends nothing.
                ViewModel.KeyDownCommand.Execute(list.SelectedItems.Cast<SearchResult>().ToList());
            }
        }

        private void Find_Click(object sender, RoutedEventArgs e)
        {
            Find(MenuList(sender));
        }

        private void Audition_Click(object sender, RoutedEventArgs e)
        {
            ListBox list = MenuList(sender);
            if (list.SelectedItem != null)
            {
                // Only the first selected result is auditioned.
                ViewModel.AuditionCommand.Execute(list.SelectedItem);
            }
        }

        private void Copy_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the key handler, this runs even with nothing selected and then passes an
            // empty list.
            ViewModel.CopyCommand.Execute(MenuList(sender).SelectedItems.Cast<SearchResult>().ToList());
        }

        private static ListBox MenuList(object menuItem)
        {
            // The menu item's ContextMenu remembers the ListBox it opened on, so one handler
            // serves every provider's list.
            return (ListBox)((ContextMenu)((MenuItem)menuItem).Parent).PlacementTarget;
        }

        private void Find(ListBox list)
        {
            var result = list.SelectedItem as SearchResult;
            if (result != null)
            {
                // Each list's DataContext is its provider, which supplies the object type to open
                // along with the result's name and episode.
                var provider = (ISearchProvider<SearchResult>)list.DataContext;
                ViewModel.DoubleClickCommand.Execute(new object[] { result.Name, result.Episode, provider.ObjectType });
            }
        }
    }
}
