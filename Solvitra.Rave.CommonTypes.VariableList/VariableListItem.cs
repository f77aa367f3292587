/*
 * Defines a leaf of the variable tree: a named item whose label falls back to its name and whose
 * dotted paths extend its owning group's paths.
 */
namespace Solvitra.Rave.CommonTypes.VariableList
{
  public enum VariableListType
  {
    Auto,
    Input,
    Output
  }

  public class VariableListItem
  {
    #region Member Variables
    private string label;
    #endregion

    #region Constructor
    public VariableListItem(string name, string label, VariableListGroup group, string tooltip = null)
    {
      Group = group;
      Name = name;
      Label = label;
      Tooltip = tooltip;
    }
    #endregion

    #region Properties
    public VariableListGroup Group { get; private set; }
    public string Name { get; private set; }
    /// <summary>
    /// Changing the label later alters FullLabelPath but not the value already stored in
    /// FlatListLabels at add time.
    /// </summary>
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
    public string Tooltip { get; private set; }
    /// <summary>
    /// Appends Name with '.' to the group's path; an item under root, or under groups that are all
    /// excluded from paths, gets its bare Name. Item "x" under group "io" gives "io.x".
    /// </summary>
    public string FullNamePath
    {
      get
      {
        if (Group != null && !Group.IsRoot)
        {
          string groupFullNamePath = Group.FullNamePath;
          if (!string.IsNullOrEmpty(groupFullNamePath))
          {
            return string.Format("{0}.{1}", groupFullNamePath, Name);
          }
        }
        return Name;
      }
    }
    public string FullLabelPath
    {
      get
      {
        if (Group != null && !Group.IsRoot)
        {
          string groupFullLabelPath = Group.FullLabelPath;
          if (!string.IsNullOrEmpty(groupFullLabelPath))
          {
            return string.Format("{0}.{1}", groupFullLabelPath, Label);
          }
        }
        return Label;
      }
    }
    #endregion
  }
}
