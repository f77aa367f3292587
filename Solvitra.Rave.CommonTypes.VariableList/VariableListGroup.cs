/*
 * Acts as a node of the variable tree: it holds child groups and items, resolves delimited paths
 * against them, and creates missing groups on the way when adding. Adds consume one path segment
 * per level by removing it from a split list and recursing into the matching or newly created
 * child. Lookups match by Label with case-sensitive comparison, while adds match by Name ignoring
 * case. Display paths are computed on demand by walking Parent links and skip groups whose
 * IncludeInPath is false. The public AddItem is the step that records items in the owning
 * VariableList's flat collections.
 */
using System;
using System.Collections.Generic;

namespace Solvitra.Rave.CommonTypes.VariableList
{
  public class VariableListGroup
  {
    /// <summary>
    /// Raw label as given; Label falls back to Name when this is null, and AddGroup compares
    /// against this raw value.
    /// </summary>
    private string label; 

    #region Constructor
    /// <summary>
    /// A group without a parent is treated as root; the list reference is passed to every node
    /// created beneath, so all adds feed the same flat collections.
    /// </summary>
    public VariableListGroup(VariableList list, string name, string label, VariableListGroup parent = null, bool includeInPath = true) 
    {
      List = list;
      Parent = parent;
      if (parent == null)
      {
        IsRoot = true;
      }
      Name = name;
      IncludeInPath = includeInPath;
      Label = label;
      Groups = new List<VariableListGroup>();
      Items = new List<VariableListItem>();
    }
    #endregion

    #region Properties
    public VariableList List { get; private set; }
    public VariableListGroup Parent { get; private set; }
    public bool IsRoot { get; private set; }
    public string Name { get; private set; }
    public string Label 
    {
      get
      {
        return label ?? this.Name;
      }
      set
      {
        label = value;
      }
    }

    public bool IncludeInPath { get; private set; }
    /// <summary>
    /// Always joined with '.', whatever delimiter built the tree. A group with IncludeInPath false
    /// contributes nothing and passes its parent's path through, or null directly under root: root
    /// &gt; io &gt; hidden (excluded) &gt; x gives x the path "io.x".
    /// </summary>
    public string FullNamePath
    {
      get
      {
        if (Parent != null && !Parent.IsRoot)
        {
          if (IncludeInPath)
          {
            string parentPath = Parent.FullNamePath;
            if (!string.IsNullOrEmpty(parentPath))
            {
              return string.Format("{0}.{1}", parentPath, Name);
            }
            else
            {
              return Name;
            }
          }
          else
          {
            return Parent.FullNamePath;
          }
        }
        else
        {
          if (IncludeInPath)
          {
            return Name;
          }
          else
          {
            return null;
          }
        }
      }
    }
    /// <summary>
    /// Same rules as FullNamePath, built from Label instead of Name.
    /// </summary>
    public string FullLabelPath
    {
      get
      {
        if (Parent != null && !Parent.IsRoot)
        {
          if (IncludeInPath)
          {
            string parentPath = Parent.FullLabelPath;
            if (!string.IsNullOrEmpty(parentPath))
            {
              return string.Format("{0}.{1}", parentPath, Label);
            }
            else
            {
              return Label;
            }
          }
          else
          {
            return Parent.FullLabelPath;
          }
        }
        else
        {
          if (IncludeInPath)
          {
            return Label;
          }
          else
          {
            return null;
          }
        }
      }
    }

    public IList<VariableListGroup> Groups { get; private set; } 
    public IList<VariableListItem> Items { get; private set; } 
    #endregion

    #region Public Methods
    /// <summary>
    /// Matches on Label, not Name, using ordinal case-sensitive comparison, and returns the first
    /// match.
    /// </summary>
    public VariableListGroup GetSubGroup(string label)
    {
      foreach (var group in Groups)
      {
        if (group.Label.Equals(label))
        {
          return group;
        }
      }
      return null;
    }
    /// <summary>
    /// Consumes one segment per call: "a.b.c" finds the subgroup labelled "a" and recurses with
    /// "b.c", and the last segment is matched against item labels. Returns null if any step fails.
    /// </summary>
    public VariableListItem GetItem(string path, char delimiter = '.')
    {
      var splitPath = path.Split(delimiter);
      if (splitPath.Length > 1)
      {
        VariableListGroup group = GetSubGroup(splitPath[0]);
        // Cuts after the first delimiter instead of rejoining splitPath, so the remainder keeps
        // its original text.
        string newPath = path.Substring(path.IndexOf(delimiter) + 1);

        return group != null ? group.GetItem(newPath, delimiter) : null;
      }
      else
      {
        foreach (var item in Items)
        {
          if (item.Label.Equals(path))
          {
            return item;
          }
        }
        return null;
      }
    }

    /// <summary>
    /// The path is relative to this group; it is copied into a List because the private overload
    /// removes segments as it recurses.
    /// </summary>
    public VariableListGroup AddGroup(string path, string label = null, bool includeInPath = true, char delimiter = '.') 
    {
      var splitPath = new List<string>(path.Split(delimiter));
      return AddGroup(splitPath, label, includeInPath);
    }
    /// <summary>
    /// The private overload recurses only through private calls, so each public call records its
    /// item at most once.
    /// </summary>
    public VariableListItem AddItem(string path, string label = null, char delimiter = '.') 
    {
      var splitPath = new List<string>(path.Split(delimiter));
      VariableListItem item = AddItem(splitPath, label);

      if (item != null)
      {
        // Add this to the master list, as well.
        List.AllItems.Add(item);

        // Also add the FullName and FullLabel paths to the Flat list items
        List.FlatListNames.Add(item.FullNamePath);
        // The sets skip an entry equal ignoring case, so re-adding the same path leaves the flat
        // lists unchanged.
        List.FlatListLabels.Add(item.FullLabelPath);
      }
      return item;
    }
    #endregion

    #region Private Methods
    private VariableListGroup AddGroup(IList<string> splitPath, string label = null, bool includeInPath = true)
    {
      if (splitPath.Count == 0)
      {
        throw new Exception("Variable list group path must have at least one element");
      }
      string name = splitPath[0];
      // presumed all lower case for now on group names
      string lowerName = name.ToLower();
      string subgroupLabel = label ?? name;

      VariableListGroup foundGroup = null;
      // There is no break, so when several siblings match, the last one in Groups wins. A sibling
      // whose raw label equals the requested label also matches even if its name differs.
      foreach (VariableListGroup group in Groups)
      {
        if (group.Name.ToLower().Equals(lowerName))
        {
          foundGroup = group;
        }
        else if (label != null && group.label.Equals(label))
        {
          foundGroup = group;
        }
      }
      if (splitPath.Count == 1)
      {
        // Look for the group by name and label
        if (foundGroup != null)
        {
          return foundGroup;
        }
        else
        {
          VariableListGroup newGroup = new VariableListGroup(List, name, subgroupLabel, this, includeInPath);
          Groups.Add(newGroup);
          return newGroup;
        }
      }
      else
      {
        // Remove the first item from the stack and then recurse with that new stack
        splitPath.RemoveAt(0);
        // The recursive calls pass default label and includeInPath, so these apply only at this
        // level: adding "a.b" with label "L" labels a newly created "a" as "L" and creates "b"
        // labelled "b".
        if (foundGroup != null)
        {
          return foundGroup.AddGroup(splitPath);
        }
        else
        {
          VariableListGroup newGroup = new VariableListGroup(List, name, subgroupLabel, this, includeInPath);
          Groups.Add(newGroup);
          return newGroup.AddGroup(splitPath);
        }
      }
    }
    /// <summary>
    /// Descends by group Name ignoring case, while GetItem descends by Label. A group named "a"
    /// labelled "L" is reached by AddItem("a.x") but by GetItem("L.x").
    /// </summary>
    private VariableListItem AddItem(IList<string> splitPath, string label) 
    {
      if (splitPath.Count == 0)
      {
        throw new Exception("Variable list item path must have at least one element");
      }
      string itemName = splitPath[0];
      string lowerName = itemName.ToLower();

      // An existing item whose name matches ignoring case is returned unchanged, and the label
      // argument is not applied to it.
      if (splitPath.Count == 1)
      {
        foreach (VariableListItem item in Items)
        {
          if (item.Name.ToLower().Equals(lowerName))
          {
            return item;
          }
        }
        VariableListItem newItem = new VariableListItem(itemName, label, this);
        Items.Add(newItem);
        return newItem;
      }
      else
      {
        // See if we can find the sub-item and match more. 
        splitPath.RemoveAt(0);

        foreach (VariableListGroup group in Groups)
        {
          if (group.Name.ToLower().Equals(lowerName))
          {
            VariableListItem item = group.AddItem(splitPath, label);
            return item;
          }
        }
        // We didn't find anything so we are creating a new group!
        VariableListGroup newGroup = new VariableListGroup(List, itemName, itemName, this);
        Groups.Add(newGroup);
        return newGroup.AddItem(splitPath, label);
      }
    } 
    #endregion
  }
}
