/*
 * Builds a tree of groups and leaf items addressed by delimited paths, where each group holds its
 * parent and the shared list object. AddGroup and AddItem split a path and recurse one segment per
 * level, reusing a child whose name matches ignoring case and creating any missing intermediate
 * groups. The string overload of AddItem also appends the resulting item and its full name and
 * label paths to the list's flat collections. GetItem walks the tree the same way but matches
 * labels exactly. Full paths are computed on each read by climbing parents, leaving out the root
 * and any group created with includeInPath false.
 */
using Rave.Types.Infrastructure.Interfaces.VariableList;
using System;
using System.Collections.Generic;

namespace Rave.Types.VariableList
{
    public class VariableListGroup : IVariableListGroup
    {
        /// <summary>
        /// A group built without a parent marks itself as root, and the path properties of its
        /// children stop climbing there, so the root's own name never appears in any path.
        /// </summary>
        public VariableListGroup(IVariableList list, string name, string label, IVariableListGroup parent = null, bool includeInPath = true)
        {
            List = list;
            Parent = parent;
            
            // if no parent specified this is the root
            if (null == parent)
            {
                IsRoot = true;
            }
            Name = name;
            IncludeInPath = includeInPath;
            Label = label;
            Groups = new List<IVariableListGroup>();
            Items = new List<IVariableListItem>();
        }

        public IVariableList List { get; private set; }
        public IVariableListGroup Parent { get; private set; }
        public bool IsRoot { get; private set; }
        public string Name { get; private set; }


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

        public bool IncludeInPath { get; private set; }

        /// <summary>
        /// Joins names with dots from the topmost non-root ancestor down. A group with
        /// IncludeInPath false adds nothing and passes its parent's path through, and a top-level
        /// excluded group yields null. Example: root &gt; "a" &gt; "b" gives "a.b"; if "a" were
        /// excluded, it gives "b".
        /// </summary>
        public string FullNamePath
        {
            get
            {
                if (Parent != null && !Parent.IsRoot)
                {
                    if (IncludeInPath)
                    {
                        string parentName = Parent.FullNamePath;
                        if (!String.IsNullOrEmpty(parentName))
                        {
                            return parentName + "." + Name;
                        }
                        return Name;
                    }
                    return Parent.FullNamePath;
                }
                return IncludeInPath ? Name : null;
            }
        }


        /// <summary>
        /// Mirrors FullNamePath but uses labels, which fall back to Name when no label was set.
        /// </summary>
        public string FullLabelPath
        {
            get
            {
                if (Parent != null && !Parent.IsRoot)
                {
                    if (IncludeInPath)
                    {
                        string parentName = Parent.FullLabelPath;
                        if (!String.IsNullOrEmpty(parentName))
                        {
                            return parentName + "." + Label;
                        }
                        return Label;
                    }
                    return Parent.FullLabelPath;
                }
                return IncludeInPath ? Label : null;
            }
        }

        public IList<IVariableListGroup> Groups { get; private set; }
        public IList<IVariableListItem> Items { get; private set; }

        /// <summary>
        /// Compares labels exactly and case-sensitively, returning the first match or null.
        /// </summary>
        public IVariableListGroup GetSubGroup(string label)
        {
            foreach (IVariableListGroup group in Groups)
            {
                if (group.Label.Equals(label))
                {
                    return group;
                }
            }
            return null;
        }

        /// <summary>
        /// Example: "x.y.z" finds the child group labelled "x" and recurses with "y.z"; a missing
        /// group ends in null through ?. rather than throwing. Only the last segment is compared
        /// against item labels.
        /// </summary>
        public IVariableListItem GetItem(string path, char delimiter = '.')
        {
            string[] split = path.Split(delimiter);
            if (split.Length > 1)
            {
                IVariableListGroup subGroup = GetSubGroup(split[0]);
                // Takes everything after the first delimiter instead of rejoining split, so the
                // remaining segments pass on unchanged.
                string subPath = path.Substring(path.IndexOf(delimiter) + 1);
                return subGroup?.GetItem(subPath, delimiter);
            }

            foreach (IVariableListItem item in Items)
            {
                if (item.Label.Equals(path))
                {
                    return item;
                }
            }
            return null;
        }

        public IVariableListGroup AddGroup(string path, string label = null, bool includeInPath = true, char delimiter = '.')
        {
            List<string> splitPath = new List<string>(path.Split(delimiter));
            return AddGroup(splitPath, label, includeInPath);
        }

        public IVariableListItem AddItem(string path, string label = null, char delimiter = '.')
        {
            List<string> splitPath = new List<string>(path.Split(delimiter));
            IVariableListItem item = AddItem(splitPath, label);
            if (null != item)
            {
                // Only this string overload updates the list's flat collections; calling the IList
                // overload directly adds to the tree alone.
                List.AllItems.Add(item);
                List.FlatListNames.Add(item.FullNamePath);
                List.FlatListLabels.Add(item.FullLabelPath);
            }

            return item;
        }

        /// <summary>
        /// Removes the head of splitPath at each level, so the caller's list is changed. A child
        /// matches by name ignoring case, or by exact label when one is given, and the loop does
        /// not break, so the last match in Groups wins. label and includeInPath apply only to a
        /// group created for the first segment; deeper levels use null and true.
        /// </summary>
        public IVariableListGroup AddGroup(IList<string> splitPath, string label = null, bool includeInPath = true)
        {
            if (splitPath.Count == 0)
            {
                // A string split always yields at least one element, so only the IList overload
                // can reach this.
                throw new Exception("Variable list group path must have at least one element");
            }
            
            string name = splitPath[0];
            string lowerName = name.ToLower();
            string displayName = label ?? name;

            IVariableListGroup subGroup = null;
            foreach (IVariableListGroup group in Groups)
            {
                if (group.Name.ToLower().Equals(lowerName))
                {
                    subGroup = group;
                }
                else if (null != label && group.Label.Equals(label))
                {
                    subGroup = group;
                }
            }

            // An existing group found for the final segment is returned as is; the given label and
            // includeInPath are not applied to it.
            if (splitPath.Count == 1)
            {
                // we've reached the last element in the path, so finalize adding it
                if (null != subGroup)
                {
                    return subGroup;
                }

                VariableListGroup newGroup = new VariableListGroup(List, name, displayName, this, includeInPath);
                Groups.Add(newGroup);
                return newGroup;
            }


            // the path has more than one element
            splitPath.RemoveAt(0);

            if (null != subGroup)
            {
                return subGroup.AddGroup(splitPath, null, true);
            }

            VariableListGroup variableListGroup = new VariableListGroup(List, name, displayName, this, includeInPath);
            Groups.Add(variableListGroup);
            return variableListGroup.AddGroup(splitPath, null, true);

        }

        /// <summary>
        /// Consumes splitPath the same way as AddGroup. Intermediate groups match by name ignoring
        /// case only, and the label is applied only to a newly created leaf item.
        /// </summary>
        public IVariableListItem AddItem(IList<string> splitPath, string label)
        {
            if (splitPath.Count == 0)
            {
                throw new Exception("Variable list item path must have at least one element");
            }

            string name = splitPath[0];
            string lowerName = name.ToLower();

            if (splitPath.Count == 1)
            {
                // we've reached the last element in the path, so finalize adding it
                foreach (IVariableListItem itemInGroup in Items)
                {
                    // if the item is already there, return it
                    if (itemInGroup.Name.ToLower().Equals(lowerName))
                    {
                        // A leaf with the same name ignoring case is returned without updating its
                        // label.
                        return itemInGroup;
                    }
                }
                    
                VariableListItem item = new VariableListItem(name, label, this);
                Items.Add(item);
                return item;
                   
            }

            // the path has more than one element
            splitPath.RemoveAt(0);

            foreach (IVariableListGroup group in Groups)
            {
                if (group.Name.ToLower().Equals(lowerName))
                {
                    return group.AddItem(splitPath, label);
                }
            }

            // Missing intermediate groups use their name as label and are included in paths.
            VariableListGroup newGroup = new VariableListGroup(List, name, name, this);
            Groups.Add(newGroup);
            return newGroup.AddItem(splitPath, label);
        }


    }
}
