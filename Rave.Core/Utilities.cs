using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace Rave.Core {
	public class Utilities {
		public static IWin32Window ActiveWindow { get; set; }

		/// <summary>
		/// Loads the type icons.
		/// </summary>
		/// <param name="baseIconPath">The base icon path.</param>
		/// <param name="iconTable">The icon table.</param>
		/// <param name="iconList">The icon list.</param>
		/// <param name="typeDefs">The type defs.</param>
		/// <param name="useDefault">if set to <c>true</c> [use default].</param>
		public static void LoadTypeIcons(string baseIconPath, Hashtable iconTable, ImageList iconList, TypeDefinitions typeDefs, bool useDefault) {
			// The default icon is always added first for this call. Its index is the list count
			// minus one, so icons already in the list are kept.
			iconList.Images.Add(new Icon(baseIconPath + "default.ico"));
			int i = iconList.Images.Count;
			int defaultIndex = i - 1;
			if (typeDefs.ObjectTypes != null)
				foreach (TypeDefinition typeDef in typeDefs.ObjectTypes) {
					int imageIndex;
					try {
						if (File.Exists(baseIconPath + typeDef.Name + ".ico")) {
							iconList.Images.Add(new Icon(baseIconPath + typeDef.Name + ".ico"));
							imageIndex = i++;
						} else
							imageIndex = defaultIndex;
					} catch (Exception) {
						imageIndex = defaultIndex;
					}

					// Types with no icon of their own get an entry only when useDefault is set. A
					// duplicate type name throws from Hashtable.Add.
					if (useDefault || imageIndex != defaultIndex)
						iconTable.Add(typeDef.Name, imageIndex);
				}
		}

		/// <summary>
		/// Creates the required directories.
		/// </summary>
		/// <param name="path">The path.</param>
		public static void CreateRequiredDirectories(string path) {
			if (!Directory.Exists(path))
				Directory.CreateDirectory(path);
		}

		/// <summary>
		/// Formats the game string for serialization.
		/// </summary>
		/// <param name="str">The string to be formatted.</param>
		/// <returns>The formatted string.</returns>
		public static string FormatGameString(string str) {
			return str.Replace(" ", "_");
		}

		/// <summary>
		/// Strings the is valid object name.
		/// </summary>
		/// <param name="str">The string to check.</param>
		/// <returns>True if the string is a valid object name, false otherwise.</returns>
		public static bool StringIsValidObjectName(string str) {
			// An empty string passes, because All is true on an empty sequence.
			return str.All(c => char.IsLetterOrDigit(c) || c == '_' || c == '-');
		}

        /// <summary>
        /// Strings the is valid wave or midi name.
        /// </summary>
        /// <param name="str">The string to check.</param>
        /// <returns>True if the string is a valid wave or midi name, false otherwise.</returns>
        public static bool StringIsValidWaveOrMidiName(string str)
        {
            string upperStr = str.ToUpper();

            // The extension check ignores case. The extension alone, ".wav", passes.
            if (!upperStr.EndsWith(".WAV") && !upperStr.EndsWith(".MID"))
                return false;

            return upperStr.All(c => char.IsLetterOrDigit(c) || c == '_' || c == '-' || c == '.');
        }

		public static bool IsWaveReference(XmlNode node) {
			if (node.Name == "WaveRef")
				return true;
			// A node also counts as a wave reference when it has exactly two children named
			// WaveName and BankName.
			if (node.ChildNodes.Count == 2) {
				var childNames = node.ChildNodes.Cast<XmlNode>().Select(x => x.Name).ToList();
				return childNames.Contains("WaveName") && childNames.Contains("BankName");
			}
			return false;
		}

		public static bool IsPopulatedWaveReference(XmlNode node) {
			// A node named WaveRef counts as populated only when it also has exactly two children.
			return IsWaveReference(node) && node.ChildNodes.Count == 2;
		}
		
		public enum ActionType {
			AddBank,
			AddBankFolder,
			AddPack,
			AddPackFolder,
			AddTag,
			AddWave,
			AddWaveFolder,
			ChangeWave,
			ChangeWaveFile,
			DeleteBank,
			DeleteBankFolder,
			DeletePack,
			DeleteTag,
			DeleteWaveFolder,
			EditWave,
			ModifyTag,
			BulkAction,
			DeleteWave,
			Dummy
		}
	}
}
