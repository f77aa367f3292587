/*
 * Holds a tree of variables grouped by delimited paths and turns it into nested WPF or Windows
 * Forms context menus. Adds and item lookups are handed to the root VariableListGroup, which
 * splits the path and recurses. This class holds the root and the flat collections that
 * VariableListGroup.AddItem fills after each add. Menus are built top-down: the root's items come
 * first as clickable entries. Then each group becomes a submenu, filled recursively with its own
 * items followed by its subgroups. Each clickable entry carries the item's FullNamePath in Tag, so
 * one shared click handler can tell which variable was picked.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace Solvitra.Rave.CommonTypes.VariableList
{
  public class VariableList
  {
    #region Properties
    /// <summary>
    /// Root has no name, label or parent, so IsRoot is true and it never contributes a segment to
    /// any child's path.
    /// </summary>
    public VariableListGroup Root { get; private set; }
    /// <summary>
    /// Filled by VariableListGroup.AddItem once per public add that returns an item, including adds
    /// that return an item already in the tree.
    /// </summary>
    public IList<VariableListItem> AllItems { get; private set; }

    /// <summary>
    /// Case-insensitive sorted sets, so paths that differ only in case collapse into one entry and
    /// enumeration is alphabetical.
    /// </summary>
    public SortedSet<string> FlatListNames { get; private set; }
    public SortedSet<string> FlatListLabels { get; private set; }
    #endregion

    #region Constructor
    public VariableList()
    {
      Root = new VariableListGroup(this, null, null);
      AllItems = new List<VariableListItem>();

      FlatListNames = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
      FlatListLabels = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
    }
    #endregion

    #region Tree Context Menu
    /// <summary>
    /// Builds the whole menu on each call; group entries only open submenus and get neither a Tag
    /// nor the handler. An empty tree yields an empty menu.
    /// </summary>
    public ContextMenu GetContextMenu_Wpf(Delegate handler = null)
    {
      ContextMenu menu = new ContextMenu();
      
      // Init Items to this list
      foreach (var item in Root.Items)
      {
        MenuItem wpfItem = new MenuItem
        {
          Header = item.Label,
          Tag = item.FullNamePath
        };
        if (handler != null)
        {
          // handledEventsToo is true, so the handler still runs when another handler has already
          // marked the click as handled.
          wpfItem.AddHandler(MenuItem.ClickEvent, handler, true);
        }
        menu.Items.Add(wpfItem);
      }

      // Now do the groups
      foreach (VariableListGroup group in Root.Groups)
      {
        MenuItem groupItem = new MenuItem
        {
          Header = group.Label
        };
        menu.Items.Add(groupItem);
        // The recursion fills the submenu with items before subgroups, the same order as the top
        // level.
        InitContextMenuWpf(group, groupItem, handler);
      }

      return menu;
    }
    /// <summary>
    /// The handler goes straight into each item's constructor as its Click handler, while group
    /// entries are created without one.
    /// </summary>
    public System.Windows.Forms.ContextMenu GetContextMenu_Forms(EventHandler handler = null)
    {
      System.Windows.Forms.ContextMenu menu = new System.Windows.Forms.ContextMenu();

      // Init items to this list
      foreach (var item in Root.Items)
      {
        System.Windows.Forms.MenuItem rWinItem = new System.Windows.Forms.MenuItem(item.Label, handler)
        {
          Tag = item.FullNamePath
        };
        menu.MenuItems.Add(rWinItem);
      }

      // Now do the groups
      foreach (VariableListGroup group in Root.Groups)
      {
        System.Windows.Forms.MenuItem groupItem = new System.Windows.Forms.MenuItem(group.Label);
        menu.MenuItems.Add(groupItem);
        InitContextMenuForms(group, groupItem, handler);
      }

      return menu;
    }
    #endregion

    #region Public Methods
    public VariableListGroup AddGroup(string path, string label = null, bool includeInPath = true, char delimiter = '.')
    {
      return Root.AddGroup(path, label, includeInPath, delimiter);
    }
    public VariableListItem AddItem(string path, string label = null, char delimiter = '.') 
    {
      return Root.AddItem(path, label, delimiter);
    }

    /// <summary>
    /// Each non-empty segment is matched against subgroup labels (case-sensitive, via GetSubGroup),
    /// not names. Empty segments are skipped, so "a..b" walks "a" then "b", and an empty path
    /// returns Root's own groups.
    /// </summary>
    public IList<VariableListGroup> GetSubGroups(string path, char delimiter = '.')
    {
      VariableListGroup group = Root;
      foreach (var group_name in path.Split(delimiter))
      {
        if (!string.IsNullOrEmpty(group_name))
        {
          // A previous segment found no group; return null instead of calling through a null
          // reference.
          if (group == null)
          {
            return null;
          }
          else
          {
            group = group.GetSubGroup(group_name);
          }
        }
      }
      if (group == null)
      {
        return null;
      }
      return group.Groups;
    }
    /// <summary>
    /// Same walk as GetSubGroups but returns the reached group's direct items; for "io.analog" it
    /// returns analog's items, not those of analog's subgroups.
    /// </summary>
    public IList<VariableListItem> GetGroupItems(string path, char delimiter = '.')
    {
      VariableListGroup group = Root;
      foreach (var group_name in path.Split(delimiter))
      {
        if (!string.IsNullOrEmpty(group_name))
        {
          if (group == null)
          {
            return null;
          }
          else
          {
            group = group.GetSubGroup(group_name);
          }
        }
      }
      if (group == null)
      {
        return null;
      }
      return group.Items;
    }
    /// <summary>
    /// Unlike the two walks above, empty segments are not skipped: "a..b" looks up a group labelled
    /// with the empty string under "a".
    /// </summary>
    public VariableListItem GetItem(string path, char delimiter = '.')
    {
      return Root.GetItem(path, delimiter);
    }
    #endregion

    #region PrivateMethods

    private void InitContextMenuWpf(VariableListGroup group, MenuItem menuItem, Delegate handler = null)
    {
      // Handle this group's items
      foreach (var item in group.Items)
      {
        MenuItem rWinItem = new MenuItem
        {
          Header = item.Label,
          Tag = item.FullNamePath
        };
        if (handler != null)
        {
          rWinItem.AddHandler(MenuItem.ClickEvent, handler, true);
        }
        menuItem.Items.Add(rWinItem);
      }

      // Now do groups
      foreach (VariableListGroup subGroup in group.Groups)
      {
        MenuItem groupItem = new MenuItem
        {
          Header = subGroup.Label
        };
        menuItem.Items.Add(groupItem);
        InitContextMenuWpf(subGroup, groupItem, handler);
      }
    }
    /// <summary>
    /// Takes the Menu base type so the same recursion can fill any Windows Forms menu level.
    /// </summary>
    private void InitContextMenuForms(VariableListGroup group, System.Windows.Forms.Menu menuItem, EventHandler handler = null)
    {
      // Handle this group's items
      foreach (var item in group.Items)
      {
        System.Windows.Forms.MenuItem rWinItem = new System.Windows.Forms.MenuItem(item.Label, handler)
        {
          Tag = item.FullNamePath
        };
        menuItem.MenuItems.Add(rWinItem);
      }

      // Now do groups
      foreach (VariableListGroup subGroup in group.Groups)
      {
        System.Windows.Forms.MenuItem groupItem = new System.Windows.Forms.MenuItem(subGroup.Label);
        menuItem.MenuItems.Add(groupItem);
        InitContextMenuForms(subGroup, groupItem, handler);
      }
    }
    #endregion
  }
}
