/*
 * Holds a tree of variable groups and items under one root group and turns it into nested WPF or
 * Windows Forms context menus. Adding and single-item lookup go through the root group, while the
 * two group lookups here split the path themselves and step down one subgroup per segment. Each
 * menu builder lists a group's items and subgroups together, recurses into every subgroup, and
 * sorts the merged entries by their text, so items and groups interleave alphabetically.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Linq;
using Rave.Types.Infrastructure.Interfaces.VariableList;

namespace Rave.Types.VariableList
{
    public class VariableList : IVariableList
    {
        #region Field Definitions
        private IVariableListGroup _root;
        private IList<IVariableListItem> _allItems;
        private SortedSet<string> _flatListNames;
        private SortedSet<string> _flatListLabels;
        #endregion

        #region Public Properties
        public IVariableListGroup Root
        {
            get { return _root; }
            private set { _root = value; }
        }

        public IList<IVariableListItem> AllItems
        {
            get { return _allItems; }
            private set { _allItems = value; }
        }

        public SortedSet<string> FlatListNames
        {
            get { return _flatListNames; }
            private set { _flatListNames = value; }
        }

        public SortedSet<string> FlatListLabels
        {
            get { return _flatListLabels; }
            private set { _flatListLabels = value; }
        }
        #endregion

        #region Constructor
        public VariableList()
        {
            Root = new VariableListGroup(this, null, null, null, true);
            AllItems = new List<IVariableListItem>();
            // Both sets compare with OrdinalIgnoreCase, so strings that differ only in letter case
            // count as one entry and sort next to each other.
            FlatListNames = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
            FlatListLabels = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
        }
        #endregion

        #region Public Methods
        #region Return Context Menu
        /// <summary>
        /// Builds the top level from the root's items and groups. Each item's Tag carries its
        /// FullNamePath, so one shared handler can tell which variable was clicked. Group entries
        /// get no Tag and no handler and only open submenus.
        /// </summary>
        public ContextMenu GetContextMenu_Wpf(Delegate handler = null)
        {
            var cm = new ContextMenu();

            var items = new List<MenuItem>();
            var currItems = Root.Items.OrderBy(p => p.Label).ToList();
            foreach (var item in currItems)
            {
                var mi = new MenuItem()
                {
                    Header = item.Label,
                    Tag = item.FullNamePath
                };

                // Passing true registers the handler for clicks already marked handled, so it
                // still runs when another handler handles the event first.
                if (null != handler)
                    mi.AddHandler(MenuItem.ClickEvent, handler, true);

                items.Add(mi);
            }

            var currGroups = Root.Groups.OrderBy(p => p.Label).ToList();
            foreach (var group in currGroups)
            {
                var mi = new MenuItem()
                {
                    Header = group.Label
                };
                items.Add(mi);
                InitContextMenuWpf(group, mi, handler);
            }

            // Header is typed as object, so the sort uses the default comparer. With string labels
            // this gives one alphabetical list mixing items and groups.
            foreach (var item in items.OrderBy(p => p.Header))
                cm.Items.Add(item);

            return cm;
        }

        /// <summary>
        /// Has the same shape as the WPF builder. A null handler leaves each item with no click
        /// handler.
        /// </summary>
        public System.Windows.Forms.ContextMenu GetContextMenu_Forms(EventHandler handler = null)
        {
            var cm = new System.Windows.Forms.ContextMenu();

            var items = new List<System.Windows.Forms.MenuItem>();
            var currItems = Root.Items;
            foreach (var item in currItems)
            {
                var mi = new System.Windows.Forms.MenuItem(item.Label, handler)
                {
                    // Stores full name path to the variable within the tag data for this menu item, useful in event handlers
                    Tag = item.FullNamePath
                };

                items.Add(mi);
            }

            var currGroups = Root.Groups;
            foreach (var group in currGroups)
            {
                var mi = new System.Windows.Forms.MenuItem(group.Label);
                items.Add(mi);
                InitContextMenuForms(group, mi, handler);
            }

            // Root entries are not sorted beforehand; this single sort by Text orders items and
            // groups together.
            cm.MenuItems.AddRange(items.OrderBy(p => p.Text).ToArray());

            return cm;
        }
        #endregion

        #region Adding Nodes
        public IVariableListGroup AddGroup(string path, string label = null, bool includeInPath = true, char delimiter = '.')
        {
            return Root.AddGroup(path, label, includeInPath, delimiter);
        }

        public IVariableListItem AddItem(string path, string label = null, char delimiter = '.')
        {
            return Root.AddItem(path, label, delimiter);
        }
        #endregion

        /// <summary>
        /// Walks down one subgroup per path segment and skips empty segments. A leading delimiter
        /// or a doubled one, as in "A..B", is ignored, and an empty path returns the root's own
        /// subgroups. For "A.B" the walk goes Root, then A, then B, and returns B's Groups. A null
        /// path throws on Split.
        /// </summary>
        public IList<IVariableListGroup> GetSubGroups(string path, char delimiter = '.')
        {
            var currentGroup = Root;
            var bits = path.Split(new[] { delimiter });
            foreach (string pathBit in bits)
            {
                if (string.IsNullOrEmpty(pathBit))
                    continue;

                // This check runs before the next lookup, so a group missing part-way stops the
                // walk instead of dereferencing null. A miss on the last segment is caught by the
                // check after the loop.
                if (null == currentGroup)
                    return null;

                currentGroup = currentGroup.GetSubGroup(pathBit);
            }

            return (null != currentGroup) ? currentGroup.Groups : null;
        }

        /// <summary>
        /// Uses the same walk as GetSubGroups but returns the final group's Items, or null if any
        /// step is missing.
        /// </summary>
        public IList<IVariableListItem> GetGroupItems(string path, char delimiter = '.')
        {
            var currentGroup = Root;
            var bits = path.Split(new[] { delimiter });
            foreach (string pathBit in bits)
            {
                if (string.IsNullOrEmpty(pathBit))
                    continue;

                if (null == currentGroup)
                    return null;

                currentGroup = currentGroup.GetSubGroup(pathBit);
            }

            return (null != currentGroup) ? currentGroup.Items : null;
        }

        public IVariableListItem GetItem(string path, char delimiter = '.')
        {
            return Root.GetItem(path, delimiter);
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Fills one WPF submenu the same way as the top level. It recurses depth-first into each
        /// subgroup before sorting the merged list and attaching it.
        /// </summary>
        private void InitContextMenuWpf(IVariableListGroup group, MenuItem menuItem, Delegate handler = null)
        {
            var items = new List<MenuItem>();
            foreach (var item in group.Items)
            {
                var mi = new MenuItem()
                {
                    Header = item.Label,
                    // Stores full name path to the variable within the tag data for this menu item, useful in event handlers
                    Tag = item.FullNamePath
                };

                if (null != handler)
                    mi.AddHandler(MenuItem.ClickEvent, handler, true);

                items.Add(mi);
            }

            foreach (var subGroup in group.Groups)
            {
                var mi = new MenuItem()
                {
                    Header = subGroup.Label
                };
                items.Add(mi);
                InitContextMenuWpf(subGroup, mi, handler);
            }

            foreach (var item in items.OrderBy(p => p.Header))
                menuItem.Items.Add(item);
        }

        /// <summary>
        /// Takes the Menu base type so it can fill any Forms menu. Entries are first sorted by
        /// Label and then sorted again by Text once items and subgroups are merged.
        /// </summary>
        private void InitContextMenuForms(IVariableListGroup group, System.Windows.Forms.Menu menuItem, EventHandler handler = null)
        {
            var items = new List<System.Windows.Forms.MenuItem>();
            foreach (var item in group.Items.OrderBy(p => p.Label))
            {
                var mi = new System.Windows.Forms.MenuItem(item.Label, handler)
                {
                    // Stores full name path to the variable within the tag data for this menu item, useful in event handlers
                    Tag = item.FullNamePath
                };

                items.Add(mi);
            }

            foreach (var subGroup in group.Groups.OrderBy(p => p.Label))
            {
                var mi = new System.Windows.Forms.MenuItem(subGroup.Label);
                items.Add(mi);
                InitContextMenuForms(subGroup, mi, handler);
            }

            menuItem.MenuItems.AddRange(items.OrderBy(p => p.Text).ToArray());
            
        }
        #endregion
    }
}
