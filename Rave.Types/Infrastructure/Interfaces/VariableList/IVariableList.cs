/*
 * Declares a tree of variables addressed by delimited paths. The list owns a root group, and
 * groups nest further groups and items. Each node knows its parent and both its full name path and
 * its full label path. The list also keeps every item in AllItems, and every name and every label
 * in a sorted set of its own.
 */
using System.Collections.Generic;

namespace Rave.Types.Infrastructure.Interfaces.VariableList
{
    /// <summary>
    /// A tree of variable names by dotted path, with flat lists of every name and label.
    /// </summary>
    public interface IVariableList
    {
        IList<IVariableListItem> AllItems { get; }
        /// <summary>
        /// Both flat lists are SortedSet&lt;string&gt;, so they stay sorted and a repeated name or
        /// label appears only once.
        /// </summary>
        SortedSet<string> FlatListLabels { get; }
        SortedSet<string> FlatListNames { get; }
        IVariableListGroup Root { get; }

        /// <summary>
        /// String paths are split on the delimiter, which defaults to a dot. A label can be given
        /// apart from the name.
        /// </summary>
        IVariableListGroup AddGroup(string path, string label = null, bool includeInPath = true, char delimiter = '.');
        IVariableListItem AddItem(string path, string label = null, char delimiter = '.');
        IVariableListItem GetItem(string path, char delimiter = '.');
        IList<IVariableListGroup> GetSubGroups(string path, char delimiter = '.');
    }

    /// <summary>
    /// A group of the variable tree.
    /// </summary>
    public interface IVariableListGroup
    {
        string FullLabelPath { get; }
        string FullNamePath { get; }
        IList<IVariableListGroup> Groups { get; }
        /// <summary>
        /// IncludeInPath is the value given through AddGroup's includeInPath argument.
        /// </summary>
        bool IncludeInPath { get; }
        bool IsRoot { get; }
        IList<IVariableListItem> Items { get; }
        string Label { get; set; }
        IVariableList List { get; }
        string Name { get; }
        IVariableListGroup Parent { get; }

        IVariableListGroup AddGroup(string path, string label = null, bool includeInPath = true, char delimiter = '.');
        /// <summary>
        /// These overloads take the path already split into parts, so they need no delimiter.
        /// </summary>
        IVariableListGroup AddGroup(IList<string> splitPath, string label = null, bool includeInPath = true);
        IVariableListItem AddItem(string path, string label = null, char delimiter = '.');
        IVariableListItem AddItem(IList<string> splitPath, string label);
        IVariableListItem GetItem(string path, char delimiter = '.');
        /// <summary>
        /// GetSubGroup looks a child up by its label, not by its name.
        /// </summary>
        IVariableListGroup GetSubGroup(string label);
    }

    /// <summary>
    /// A variable of the tree.
    /// </summary>
    public interface IVariableListItem
    {
        string FullLabelPath { get; }
        string FullNamePath { get; }
        IVariableListGroup Group { get; }
        string Label { get; set; }
        string Name { get; }
        string Tooltip { get; }
    }
}
