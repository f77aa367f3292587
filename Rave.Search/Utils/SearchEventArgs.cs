using System.Collections.Generic;
using System.Windows;

namespace Rave.Search.Utils
{
    /// <summary>
    /// What the search box raises its search with: the text and the options selected (named as
    /// SearchArguments reads them).
    /// </summary>
    public class SearchEventArgs : RoutedEventArgs
    {
        public SearchEventArgs(RoutedEvent routedEvent, string keyword, List<string> selectedArguments)
            : base(routedEvent)
        {
            Keyword = keyword;
            SelectedArguments = selectedArguments;
        }

        public string Keyword { get; private set; }

        public List<string> SelectedArguments { get; private set; }
    }
}
