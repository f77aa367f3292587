using System;
using System.Collections.ObjectModel;

namespace Solvitra.Audio.Pipeline
{
    /// <summary>
    /// Files of a package. Adding a file with the object name and type of one already held
    /// replaces it in place.
    /// </summary>
    public class PackageFileCollection : Collection<PackageFile>
    {
        protected override void InsertItem(int index, PackageFile item)
        {
            for (int i = 0; i < Count; i++)
            {
                if (string.Equals(this[i].ObjectName, item.ObjectName, StringComparison.OrdinalIgnoreCase) &&
                    string.Equals(this[i].ObjectType, item.ObjectType, StringComparison.OrdinalIgnoreCase))
                {
                    SetItem(i, item);
                    return;
                }
            }
            base.InsertItem(index, item);
        }
    }
}
