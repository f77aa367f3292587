using System.Windows.Controls;
using Rave.Search.Model;
using Rave.Search.Utils;
using Rave.Search.ViewModel;
using Rave.SearchProvider.Infrastructure.Interfaces;
using Xceed.Wpf.AvalonDock.Layout;

namespace Rave.Search.View
{
    /// <summary>
    /// A search results pane: searches what the search box asked for (nothing when made without
    /// it) and is docked through Content.
    /// </summary>
    public class SearchResults : UserControl
    {
        public SearchResults()
            : this(null)
        {
        }

        public SearchResults(SearchEventArgs e)
        {
            ViewModel = e == null
                            ? new SearchViewModel()
                            : new SearchViewModel(new SearchModel(e.Keyword, new SearchArguments(e.SelectedArguments)));
            base.Content = new SearchResultsView { DataContext = ViewModel };
            Content = new LayoutAnchorable
            {
                Title = e == null ? "Search Results" : "Search Results - " + e.Keyword,
                ContentId = "SearchResults",
                Content = this
            };
        }

        public SearchViewModel ViewModel { get; private set; }

        /// <summary>
        /// The pane holding this view.
        /// </summary>
        public new LayoutAnchorable Content { get; private set; }
    }
}
