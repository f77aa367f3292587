/*
 * Represents a leaf in the group tree that carries a name, an optional label and tooltip, and
 * derives its dotted name and label paths from the group that owns it.
 */
using Rave.Types.Infrastructure.Interfaces.VariableList;

namespace Rave.Types.VariableList
{
    public class VariableListItem : IVariableListItem
    {
        public VariableListItem(string name, string label, VariableListGroup group, string tooltip = null)
        {
            Group = group;
            Name = name;
            Label = label;
            Tooltip = tooltip;
        }

        public IVariableListGroup Group { get; private set; }
        public string Name { get; private set; }
        /// <summary>
        /// Falls back to Name whenever no label is set or it is set to null.
        /// </summary>
        public string Label
        {
            get
            {
                if (null != label)
                {
                    return label;
                }
                return Name;
            }
            set { label = value; }
        }


        private string label;

        public string Tooltip { get; private set; }

        /// <summary>
        /// Prefixes the group's path unless the group is root or its path is null or empty, such as
        /// under a top-level group excluded from paths. Example: group path "a.b" and name "c" give
        /// "a.b.c"; directly under the root, just "c".
        /// </summary>
        public string FullNamePath
        {
            get
            {
                if (Group != null && !Group.IsRoot)
                {
                    string groupName = Group.FullNamePath;
                    if (!string.IsNullOrEmpty(groupName))
                    {
                        return groupName + "." + Name;
                    }
                }

                return Name;
            }
        }

        /// <summary>
        /// Same rule as FullNamePath, using labels.
        /// </summary>
        public string FullLabelPath
        {
            get
            {
                if (Group != null && !Group.IsRoot)
                {
                    string groupName = Group.FullLabelPath;
                    if (!string.IsNullOrEmpty(groupName))
                    {
                        return groupName + "." + Label;
                    }
                }
                return Label;
            }
        }
    }
}
