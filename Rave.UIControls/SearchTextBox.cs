using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Rave.Search.Utils;

namespace Rave.UIControls
{
    /// <summary>
    /// The main window's search box: the options of a search (name and tooltip) are picked in a
    /// list dropped down below the box while it has the focus; Enter raises OnSearch with the text
    /// and the picked options (Rave.Search.Utils.SearchEventArgs) unless the text is marked
    /// invalid, which the box shows with a red border.
    /// </summary>
    public class SearchTextBox : TextBox
    {
        public static readonly RoutedEvent SearchEvent =
            EventManager.RegisterRoutedEvent("Search", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SearchTextBox));

        private readonly Popup m_popup;
        private readonly Brush m_validBorder;
        private bool m_isValidText = true;

        public enum PopUpSelectionStyle
        {
            /// <summary>
            /// Each click on an option picks or drops it.
            /// </summary>
            Normal
        }

        public SearchTextBox()
        {
            SearchArgumentList = new ListBox { SelectionMode = SelectionMode.Multiple };
            m_popup = new Popup { Child = SearchArgumentList, PlacementTarget = this, Placement = PlacementMode.Bottom, StaysOpen = false };
            m_validBorder = BorderBrush;
            GotKeyboardFocus += (sender, e) => m_popup.IsOpen = SearchArgumentList.HasItems;
        }

        public event RoutedEventHandler OnSearch
        {
            add { AddHandler(SearchEvent, value); }
            remove { RemoveHandler(SearchEvent, value); }
        }

        /// <summary>
        /// The list of the options.
        /// </summary>
        public ListBox SearchArgumentList { get; private set; }

        /// <summary>
        /// The options: each name with its tooltip.
        /// </summary>
        public Dictionary<string, string> SearchArguments
        {
            set
            {
                SearchArgumentList.Items.Clear();
                foreach (KeyValuePair<string, string> argument in value)
                {
                    SearchArgumentList.Items.Add(new ListBoxItem { Content = argument.Key, ToolTip = argument.Value });
                }
            }
        }

        /// <summary>
        /// The names of the options picked.
        /// </summary>
        public List<string> SelectedArguments
        {
            get { return SearchArgumentList.SelectedItems.Cast<ListBoxItem>().Select(item => (string)item.Content).ToList(); }
        }

        public PopUpSelectionStyle SelectionStyle { get; set; }

        public bool IsValidText
        {
            get { return m_isValidText; }
            set
            {
                m_isValidText = value;
                BorderBrush = value ? m_validBorder : Brushes.Red;
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter && IsValidText && !string.IsNullOrWhiteSpace(Text))
            {
                m_popup.IsOpen = false;
                RaiseEvent(new SearchEventArgs(SearchEvent, Text, SelectedArguments));
                e.Handled = true;
                return;
            }
            if (e.Key == Key.Down)
            {
                m_popup.IsOpen = SearchArgumentList.HasItems;
            }
            base.OnKeyDown(e);
        }
    }
}
