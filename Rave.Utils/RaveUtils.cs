/*
 * Static helpers for the object browser and editors: name and wave-reference checks on XML,
 * building sorted type menus, finding metadata files that share a data folder, looking up metadata
 * types, and filling image lists and lookup tables with icons. Most helpers read the global
 * Configuration (MetadataFiles, MetadataTypes, WaveAttributes, ObjectXmlPath), so it must be
 * loaded before they are called. The icon loaders append images to a caller's ImageList and store
 * each image's position in a table. Those stored indexes are only meaningful for the list that was
 * filled in the same call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using rage;
using rage.ToolLib;
using Rave.Controls.Forms.Popups;
using Rave.ObjectBrowser.Infrastructure;
using Rave.ObjectBrowser.Infrastructure.Nodes;
using Rave.Plugins.Infrastructure;
using Rave.Types.Infrastructure;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Structs;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.Utils.Infrastructure;
using Solvitra.AssetManager.Interfaces;

namespace Rave.Utils
{
    public static class RaveUtils
    {
        #region Miscellaneous utility methods

        /// <summary>
        /// Creates the directory only when it is missing; Directory.CreateDirectory also creates
        /// any missing parent folders.
        /// </summary>
        public static void CreateRequiredDirectories(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        /// <summary>
        /// Only spaces are replaced, so "my sound.1" becomes "my_sound.1" and every other character
        /// is kept.
        /// </summary>
        public static string FormatGameString(string str)
        {
            return str.Replace(" ", "_");
        }

        /// <summary>
        /// Allows letters, digits, underscore, hyphen and dot, where char.IsLetterOrDigit also
        /// accepts non-Latin letters; an empty string passes because All over no characters is
        /// true.
        /// </summary>
        public static bool StringIsValidObjectName(string str)
        {
            return str.All(c =>
                char.IsLetterOrDigit(c) ||
                c == '_' ||
                c == '-' ||
                c == '.'
            );
        }

        /// <summary>
        /// Extension method: first requires a .wav, .mid, .txt or .grn ending in any case, then
        /// applies the same character rule as StringIsValidObjectName, so "Gun_01.WAV" passes and
        /// "Gun 01.wav" fails on the space.
        /// </summary>
        public static bool StringIsValidWaveOrMidiOrGrnOrTxtName(this string str)
        {
            if (!str.EndsWith(".WAV", StringComparison.OrdinalIgnoreCase) &&
                !str.EndsWith(".MID", StringComparison.OrdinalIgnoreCase) &&
                !str.EndsWith(".TXT", StringComparison.OrdinalIgnoreCase) &&
                !str.EndsWith(".GRN", StringComparison.OrdinalIgnoreCase))
                return false;

            return str.All(c =>
                char.IsLetterOrDigit(c) ||
                c == '_' ||
                c == '-' ||
                c == '.'
            );
        }

        /// <summary>
        /// A node counts as a wave reference either when it is named WaveRef, whatever its
        /// children, or when it has exactly two children named WaveName and BankName.
        /// </summary>
        public static bool IsWaveReference(XmlNode node)
        {
            if (node.Name == "WaveRef")
            {
                return true;
            }
            if (node.ChildNodes.Count == 2)
            {
                var names = node.ChildNodes.Cast<XmlNode>().Select(x => x.Name).ToList();
                return names.Contains("WaveName") &&
                       names.Contains("BankName");
            }

            return false;
        }

        /// <summary>
        /// Stricter than IsWaveReference: an empty WaveRef element is a wave reference but is not
        /// populated, because it lacks the two children.
        /// </summary>
        public static bool IsPopulatedWaveReference(XmlNode node)
        {
            return IsWaveReference(node) && node.ChildNodes.Count == 2;
        }

        /// <summary>
        /// With exactly one type, no submenu is built: the type name is appended to the parent
        /// item's text and the handler is attached to the parent itself.
        /// </summary>
        public static void CreateObjectMenus(ITypeDefinitions objectTypes, EventHandler clickHandler, ToolStripMenuItem parentMenuItem)
        {
            if (objectTypes.ObjectTypes == null)
                return;

            if (objectTypes.ObjectTypes.Length == 1)
            {
                parentMenuItem.Text += " " + objectTypes.ObjectTypes[0].Name;
                parentMenuItem.Click += clickHandler;
                return;
            }

            // With several types, each non-abstract type gets an item; ungrouped items go directly
            // under the parent, and grouped ones go under a submenu named after the Group, created
            // on first use.
            foreach (ITypeDefinition definition in objectTypes.ObjectTypes)
            {
                if (definition.IsAbstract)
                    continue;

                var menuItem = new ToolStripMenuItem(definition.Name, null, clickHandler);

                if (definition.Group == null)
                {
                    if (parentMenuItem.DropDownItems.Count == 0)
                    { 
                        parentMenuItem.DropDownItems.Add(menuItem);
                        continue;
                    }
                    // Insertion sort: the item goes before the first entry whose text is greater
                    // or equal, otherwise at the end. For example, adding "Beta" to [Alpha, Delta]
                    // compares past Alpha, then inserts at index 1 before Delta. Group submenus
                    // sit in the same list, so ungrouped items are also sorted against them.
                    for (int i = 0; i < parentMenuItem.DropDownItems.Count; ++i)
                    {
                        if (string.Compare(menuItem.Text, parentMenuItem.DropDownItems[i].Text) <= 0)
                        {
                            parentMenuItem.DropDownItems.Insert(i, menuItem);
                            break;
                        }
                        if (i == parentMenuItem.DropDownItems.Count - 1)
                        {
                            parentMenuItem.DropDownItems.Add(menuItem);
                            break;
                        }
                    }
                    continue;
                }

                // Groups are matched by the text of the parent's existing items, so every item in
                // the parent's drop-down must be a ToolStripMenuItem for this cast to succeed.
                var groupMenu = parentMenuItem.DropDownItems.Cast<ToolStripMenuItem>().FirstOrDefault(mi => mi.Text == definition.Group);

                if (groupMenu == null)
                {
                    groupMenu = new ToolStripMenuItem(definition.Group);
                    // New group submenus are appended at the end in the order their groups are
                    // first seen, not sorted.
                    parentMenuItem.DropDownItems.Add(groupMenu);
                }
                if (groupMenu.DropDownItems.Count == 0)
                {
                    groupMenu.DropDownItems.Add(menuItem);
                    continue;
                }
                for (int i = 0; i < groupMenu.DropDownItems.Count; ++i)
                {
                    if (string.Compare(menuItem.Text, groupMenu.DropDownItems[i].Text) <= 0)
                    {
                        groupMenu.DropDownItems.Insert(i, menuItem);
                        break;
                    }
                    if (i == groupMenu.DropDownItems.Count - 1)
                    {
                        groupMenu.DropDownItems.Add(menuItem);
                        break;
                    }
                }
                continue;
            }
        }

        #endregion // Miscellaneous utility methods

        #region Functions relating to the undocumented MetadataFiles element of the config

        /// <summary>
        /// Returns null rather than an empty list when the file is null, hidden from the browser,
        /// or has no linked files. A linked file has the same Type (ignoring case), is itself
        /// hidden from the browser, belongs to a different Episode, and resolves to the same data
        /// folder.
        /// </summary>
        public static IEnumerable<audMetadataFile> FindLinkedMetadataFiles(audMetadataFile metadataFile)
        {
            if (metadataFile == null)
                return null;

            if (!metadataFile.ShowInBrowser)
                return null;

            // Find all metadata files that are linked to this one.
            var linkedMetadataFiles = Configuration.MetadataFiles
                .Where(candidateMetadataFile =>
                    candidateMetadataFile != metadataFile &&
                    candidateMetadataFile.Type.Equals(metadataFile.Type, StringComparison.OrdinalIgnoreCase) &&
                    !candidateMetadataFile.ShowInBrowser &&
                    !candidateMetadataFile.Episode.Equals(metadataFile.Episode, StringComparison.OrdinalIgnoreCase)
                ).ToList();

            // Now find all metadata files that do point to this one.
            var actualLinkedMetadataFiles = new List<audMetadataFile>();

            string metadataFileDataPath = GetMetadataFileDataPath(metadataFile);

            foreach (var other in linkedMetadataFiles)
            {
                string otherMetadataFileDataPath = GetMetadataFileDataPath(other);

                // Both paths are normalised by GetMetadataFileDataPath, so a path given with
                // forward slashes and a trailing slash in one case matches the same path with
                // backslashes in another case.
                if (string.Compare(metadataFileDataPath, otherMetadataFileDataPath) == 0)
                {
                    actualLinkedMetadataFiles.Add(other);
                }
            }

            return actualLinkedMetadataFiles.Count <= 0 ? null : actualLinkedMetadataFiles;
        }

        /// <summary>
        /// Builds a Hash from each type name and compares its Key with the given value. Every type
        /// is re-hashed on each call, and the first match or null is returned.
        /// </summary>
        public static audMetadataType FindMetadataTypeFromHash(uint hash)
        {
            return Configuration.MetadataTypes
                .Select(type => new { type, typeHash = new Hash() { Value = type.Type } })
                .Where(c => c.typeHash.Key == hash)
                .Select(c => c.type)
                .FirstOrDefault();
        }

        /// <summary>
        /// Case-insensitive match on the type name; returns null when none matches.
        /// </summary>
        public static audMetadataType FindMetadataTypeFromName(string name)
        {
            return Configuration.MetadataTypes.FirstOrDefault(type => type.Type.Equals(name, StringComparison.OrdinalIgnoreCase));
        }
        #endregion // Functions relating to the undocumented MetadataFiles element of the config

        #region Functions relating to users of the object browser

        /// <summary>
        /// Appends eight default images in the order B, P, L, N, B, P, L, N starting at the current
        /// count. Each wave attribute that has a B icon gets its own block of eight in the same
        /// order, and its table entry points at the block start; otherwise it points at the default
        /// block. For example, a list holding 3 images gets defaults at 3–10, and the first
        /// attribute with icons gets 11–18.
        /// </summary>
        public static void LoadTagIcons(string baseIconPath, Hashtable iconTable, ImageList iconList)
        {
            int index = iconList.Images.Count;

            // Load default icons
            iconList.Images.Add(new Icon(baseIconPath + "defaultB.ico"));
            iconList.Images.Add(new Icon(baseIconPath + "defaultP.ico"));
            iconList.Images.Add(new Icon(baseIconPath + "defaultL.ico"));
            iconList.Images.Add(new Icon(baseIconPath + "defaultN.ico"));
            iconList.Images.Add(new Icon(baseIconPath + "defaultB.ico"));
            iconList.Images.Add(new Icon(baseIconPath + "defaultP.ico"));
            iconList.Images.Add(new Icon(baseIconPath + "defaultL.ico"));
            iconList.Images.Add(new Icon(baseIconPath + "defaultN.ico"));

            // Load attribute icons
            int subIndex = index + 8;
            foreach (string waveAttribute in Configuration.WaveAttributes)
            {
                int iconIndex;
                try
                {
                    // Only the B file is checked for existence. A missing P, L or N file throws
                    // inside the block, and the attribute then falls back to the default block.
                    if (File.Exists(baseIconPath + waveAttribute + "B.ico"))
                    {
                        iconList.Images.Add(new Icon(baseIconPath + waveAttribute + "B.ico"));
                        iconList.Images.Add(new Icon(baseIconPath + waveAttribute + "P.ico"));
                        iconList.Images.Add(new Icon(baseIconPath + waveAttribute + "L.ico"));
                        iconList.Images.Add(new Icon(baseIconPath + waveAttribute + "N.ico"));
                        iconList.Images.Add(new Icon(baseIconPath + waveAttribute + "B.ico"));
                        iconList.Images.Add(new Icon(baseIconPath + waveAttribute + "P.ico"));
                        iconList.Images.Add(new Icon(baseIconPath + waveAttribute + "L.ico"));
                        iconList.Images.Add(new Icon(baseIconPath + waveAttribute + "N.ico"));

                        iconIndex = subIndex;
                        subIndex += 8;
                    }
                    else
                    {
                        iconIndex = index;
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex.ToString());
                    iconIndex = index;
                }
                // Hashtable.Add throws on a duplicate key, so each wave attribute name must be
                // unique.
                iconTable.Add(waveAttribute, iconIndex);
            }
        }

        /// <summary>
        /// Accepts either a single .ico file, whose extension is checked case-insensitively, or a
        /// folder whose top-level *.ico files are all added. Each icon is keyed by its file name
        /// without extension and indexed consecutively from the current image count. A duplicate
        /// name makes Hashtable.Add throw.
        /// </summary>
        public static void LoadIcons(string path, Hashtable iconTable, ImageList iconList)
        {
            int index = iconList.Images.Count;

            if (File.Exists(path))
            {
                string ext = Path.GetExtension(path);
                if (string.IsNullOrEmpty(ext) || ext.ToLower() != ".ico")
                {
                    ErrorManager.HandleError("Not a valid icon file: " + path, false);
                    return;
                }

                iconList.Images.Add(new Icon(path));
                string objectTagName = Path.GetFileNameWithoutExtension(path);
                iconTable.Add(objectTagName, index);
            }
            else if (Directory.Exists(path))
            {
                var fileArray = Directory.GetFiles(path, "*.ico");

                foreach (var fileName in fileArray)
                {
                    iconList.Images.Add(new Icon(fileName));
                    string objectTagName = Path.GetFileNameWithoutExtension(fileName);
                    iconTable.Add(objectTagName, index++);
                }
            }
            else
            {
                ErrorManager.HandleError("Failed to find icon file/folder: " + path, false);
            }
        }

        /// <summary>
        /// default.ico is added first and its index is iconParentIndex; iconDefaultIndex is the
        /// next free slot and advances as each type icon is added. For example, with 5 images
        /// already present, default goes at 5 and the first type icon at 6. When useDefault is
        /// false, types left on the default icon are not added to the table.
        /// </summary>
        public static void LoadTypeIcons(string baseIconPath, Hashtable iconTable, ImageList iconList, ITypeDefinitions typeDefs, bool useDefault)
        {
            iconList.Images.Add(new Icon(baseIconPath + "default.ico"));
            int iconDefaultIndex = iconList.Images.Count;
            int iconParentIndex = iconDefaultIndex - 1;
            var paths = new Dictionary<string, int>();

            if (typeDefs.ObjectTypes != null)
            {
                foreach (var iType in typeDefs.ObjectTypes)
                {
                    int iconIndex;

                    try
                    {
                        if (File.Exists(baseIconPath + iType.Name + ".ico"))
                        {
                            string iconPath = baseIconPath + iType.Name + ".ico";
                            iconList.Images.Add(new Icon(iconPath));
                            iconIndex = iconDefaultIndex++;
                            paths.Add(iconPath, iconIndex);
                        }
                        else
                        {
                            // A type without its own icon walks up its InheritsFrom chain and uses
                            // the first ancestor icon already added in this loop. An ancestor
                            // listed later in ObjectTypes is therefore not found, and the default
                            // is used.
                            if (null != iType.InheritsFrom)
                            {
                                var parentType = iType.TypeDefinitions.FindTypeDefinition(iType.InheritsFrom);
                                iconIndex = iconParentIndex;
                                while (null != parentType)
                                {
                                    string iconPath = baseIconPath + parentType.Name + ".ico";
                                    if (paths.ContainsKey(iconPath))
                                    {
                                        iconIndex = paths[iconPath];

                                        break;
                                    }
                                    // The walk stops when FindTypeDefinition returns null; if no
                                    // ancestor icon was recorded, iconIndex keeps the default
                                    // value set before the loop.
                                    parentType = parentType.TypeDefinitions.FindTypeDefinition(parentType.InheritsFrom);
                                }
                            }
                            else
                            {
                                iconIndex = iconParentIndex;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine(ex.Message);
                        iconIndex = iconParentIndex;
                    }

                    if (useDefault || iconIndex != iconParentIndex)
                    {
                        iconTable.Add(iType.Name, iconIndex);
                    }
                }
            }
        }

        /// <summary>
        /// String-path variant: it does no inheritance lookup, and any type without its own file
        /// maps to the default path. Entries are written through the indexer, so existing keys in
        /// the dictionary are overwritten rather than rejected.
        /// </summary>
        public static void LoadTypeIcons(string baseIconPath, ITypeDefinitions typeDefs, Dictionary<string, string> iconDictionary)
        {
            iconDictionary["default"] = baseIconPath + "default.ico";

            if (typeDefs.ObjectTypes != null)
            {
                foreach (var iType in typeDefs.ObjectTypes)
                {
                    try
                    {
                        if (File.Exists(baseIconPath + iType.Name + ".ico"))
                        {
                            string iconPath = baseIconPath + iType.Name + ".ico";
                            iconDictionary[iType.Name] = iconPath;
                        }
                        else
                        {
                            iconDictionary[iType.Name] = iconDictionary["default"];
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine(ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Swaps the byte order by reversing the four bytes from BitConverter, so 0x11223344
        /// becomes 0x44332211.
        /// </summary>
        public static uint SwapUInt32(uint value)
        {
            byte[] hash = BitConverter.GetBytes(value);

            hash = rage.ToolLib.Utility.Reverse(hash);

            return BitConverter.ToUInt32(hash, 0);
        }

        #endregion // Functions relating to users of the object browser

        /// <summary>
        /// Builds a key for comparing data folders: ObjectXmlPath plus DataPath, with alternate
        /// separators turned into the platform separator, one trailing backslash removed, and the
        /// result upper-cased. For example, a root of "C:\Objs\" plus "Sounds/Weapons/" gives
        /// "C:\OBJS\SOUNDS\WEAPONS".
        /// </summary>
        private static string GetMetadataFileDataPath(audMetadataFile metadataFile)
        {
            string metadataFileDataPath = Configuration.ObjectXmlPath + metadataFile.DataPath;
            metadataFileDataPath = metadataFileDataPath.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
            if (metadataFileDataPath.EndsWith("\\"))
            {
                metadataFileDataPath = metadataFileDataPath.Substring(0, metadataFileDataPath.Length - 1);
            }

            return metadataFileDataPath.ToUpper();
        }
    }
}
