/*
 * Searches the built wave data of every active platform for waves and returns their name paths.
 * For each platform it reads the pack list in the BuiltWaves folder under the platform's build
 * info, then loads each listed pack file. Elements are matched either by a masked numeric name
 * hash or by their name attribute, by substring or exact match. A name search can be narrowed to
 * the pack and object path of a start node. Each search replaces _searchResults and returns it;
 * matches are stored as uppercase backslash-joined paths of the name attributes from the root
 * down.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using rage.ToolLib;
using Rave.SearchProvider.Infrastructure.Interfaces;
using Rave.Utils;
using Rave.WaveBrowser.Infrastructure.Nodes;

namespace Rave.WaveBrowser.WaveBrowser.Search
{
    class WaveSearchProvider : ISearchProvider<String>
    {
        #region Fields
        private const String BUILT_WAVES_DIR_NAME = "BuiltWaves";
        private const String BUILT_WAVES_PACK_LIST_FILENAME = "BuiltWaves_PACK_LIST.xml";
        private const String WAVE_ELEMENT = "Wave";
        /// <summary>
        /// Keeps the low 29 bits of a hash, so the top three bits are ignored on both sides of a
        /// comparison; for example, 0xE0000001 masks to 1.
        /// </summary>
        private const int NameMask = 0x1FFFFFFF;

        /// <summary>
        /// Each search creates a new collection here, and the per-file helpers add their matches to
        /// it.
        /// </summary>
        private ObservableSortedSet<String> _searchResults;
        private EditorTreeNode _startNode;
        private String _elementType;
        #endregion

        #region Properties
        public ObservableSortedSet<String> SearchResults
        {
            get { return _searchResults; }
        }

        public bool searchSucceded = false;
        #endregion

        #region  Constructors
        /// <summary>
        /// A null node searches all packs with no path restriction; elementType picks the element
        /// searched by name, while a hash search always uses Wave elements.
        /// </summary>
        public WaveSearchProvider(EditorTreeNode node = null, String elementType = "Wave")
        {
            _startNode = node;
            _elementType = elementType;
        }
        #endregion // Constructors

        #region ISearchProvider<String> Interface
        /// <summary>
        /// Starts the search process
        /// </summary>
        /// <param name="searchString">The text to search for</param>
        /// <param name="args">The arguments to direct the search</param>
        /// <returns>An observable set of String</returns>
        public ObservableSortedSet<String> Search(String searchString, SearchArguments args)
        {
            return Search(searchString, args.SearchNameHash, args.ShouldOnlySearchNames, args.IsCaseSensitive, args.ExactNameMatch);
        }

        public ObservableSortedSet<String> Search(String searchString, bool searchNameHash = false, bool shouldOnlySearchNames = false, bool isCaseSensitive = false, bool exactNameMatch = false)
        {
            searchSucceded = false;
            if (!isCaseSensitive)
            {
                // The element names are uppercased the same way in WaveSearch, so both sides
                // compare in one case; the digits of a hash search are unchanged.
                searchString = searchString.ToUpper();
            }

            if (searchNameHash)
            {
                // A hash search ignores the start node, the element type and the exact-match and
                // case flags.
                return WaveSearchHashedName(searchString);
            }
            else
            {
                return WaveSearch(searchString, _elementType, _startNode, exactNameMatch, isCaseSensitive);
            }
        }

        public String ObjectType
        {
            get
            {
                return "Waves";
            }
        }

        public bool IsReady
        {
            get { return true; }
        }
        #endregion // ISearchProvider<String> Interface

        #region Private Methods
        private ObservableSortedSet<String> WaveSearchHashedName(String hash)
        {
            _searchResults = new ObservableSortedSet<String>();

            // Clear the current search results collection (if needed)
            _searchResults.Clear();

            uint hashedName;
            // A string that is not a whole number in uint range, such as "abc" or "4294967296",
            // returns null rather than an empty collection.
            if(!uint.TryParse(hash, out hashedName))
            {
                return null;
            }

            hashedName = hashedName & NameMask;

	        foreach (var platform in Configuration.ActivePlatformSettings)
	        {
		        // Each active platform has its own BuiltWaves folder and pack list, and every pack
		        // they list is searched, so one search spans all platforms.
		        var buildWavesDir = Path.Combine(platform.BuildInfo, BUILT_WAVES_DIR_NAME);
		        var packListPath = Path.Combine(buildWavesDir, BUILT_WAVES_PACK_LIST_FILENAME);
		        var packListDoc = XDocument.Load(packListPath);

		        foreach(var defn in packListDoc.Descendants("PackFile"))
		        {
			        // Each PackFile element holds a path relative to the BuiltWaves folder.
			        var packFilePath = Path.Combine(buildWavesDir, defn.Value);
			        WaveSearchHashedName(hashedName, packFilePath);
		        }
	        }

            return _searchResults;
        }

        private void WaveSearchHashedName(uint hash, String filePath)
        {
            XDocument dataDoc = XDocument.Load(filePath);
            IEnumerable<XElement> dataNameHashDefs = dataDoc.Descendants(WAVE_ELEMENT);

            foreach (var dataNameHashDef in dataNameHashDefs)
            {
                var nameHashAttrib = dataNameHashDef.Attribute("nameHash");
                if(null == nameHashAttrib)
                {
                    continue;
                }

                // The stored hash is parsed as a signed int, which throws on a non-integer value.
                // After masking it is never negative, so it compares correctly with the uint. For
                // example, a stored -1 masks to 536870911, which matches a search for either
                // 536870911 or 4294967295.
                int dataNameHash = int.Parse(nameHashAttrib.Value);
                var masked = dataNameHash & NameMask;
                if (masked != hash)
                {
                    continue;
                }

                _searchResults.Add(GetPath(dataNameHashDef));
            }
        }

        private ObservableSortedSet<String> WaveSearch(String searchString, String elementType, EditorTreeNode startNode = null, bool exactNameMatch = false, bool isCaseSensitive = false)
        {
            _searchResults = new ObservableSortedSet<String>();

            // Clear the current search results collection (if needed)
            _searchResults.Clear();
            
            // The pack that holds the start node limits which pack files are searched; it stays
            // null when there is no start node.
            PackNode rootNode = null;
            if (null != startNode)
            {
                rootNode = EditorTreeNode.FindParentPackNode(startNode);
            }

	        foreach (var platform in Configuration.ActivePlatformSettings)
	        {
		        var buildWavesDir = Path.Combine(platform.BuildInfo, BUILT_WAVES_DIR_NAME);
		        var packListPath = Path.Combine(buildWavesDir, BUILT_WAVES_PACK_LIST_FILENAME);
		        var packListDoc = XDocument.Load(packListPath);

                foreach (var defn in packListDoc.Descendants("PackFile"))
                {
                    var packFilePath = Path.Combine(buildWavesDir, defn.Value);
                    var wavesDoc = XDocument.Load(packFilePath);
                    // Each pack file must contain a Pack element with a name attribute, or First
                    // or Value throws. The name is compared case-insensitively with the start
                    // node's pack.
                    XElement wavesEl = wavesDoc.Descendants("Pack").First();
                    String packName = wavesEl.Attribute("name").Value.ToUpper();
                    if (rootNode == null || rootNode.PackName.ToUpper() == packName)
                    {
                        WaveSearch(searchString, elementType, wavesDoc, startNode, exactNameMatch, isCaseSensitive);
                    }
                }
	        }

            return _searchResults;
        }

        private void WaveSearch(String searchTerm, String elementType, XDocument doc, EditorTreeNode startNode = null,
                                        bool exactNameMatch = false, bool isCaseSensitive = false)
        {
            IEnumerable<XElement> elements = doc.Descendants(elementType);
            foreach (XElement element in elements)
            {
                // Every element of the searched type must carry a name attribute.
                String name = element.Attribute("name").Value;
                if (!isCaseSensitive)
                {
                    name = name.ToUpper();
                }

                if (exactNameMatch)
                {
                    // An exact match needs the whole name to be equal; otherwise any substring
                    // matches. For example, "FOOT" matches "FOOTSTEP_01" only when exact matching
                    // is off, and an empty term matches every name.
                    if (!name.Equals(searchTerm))
                    {
                        continue;
                    }
                }
                else
                {
                    if (!name.Contains(searchTerm))
                    {
                        continue;
                    }
                }

                String fullName = GetPath(element);

                if (null != startNode)
                {
                    // Test that does element has an ancestor these node names
                    String targetName = startNode.GetObjectPath().ToUpper();
                    // The prefix test is case-insensitive; for example, a start node path of
                    // "SFX\FOOT" keeps "SFX\FOOT\STEP".
                    if (!fullName.ToUpper().StartsWith(targetName))
                    {
                        continue;
                    }
                }

                _searchResults.Add( fullName );
            }
        }

        /// <summary>
        /// Walks from the document root down to the element and joins the name attributes with
        /// backslashes, skipping elements without a name. For example, Pack "sfx" &gt; Bank "foot"
        /// &gt; Wave "step" gives "SFX\FOOT\STEP". The result is uppercased even for case-sensitive
        /// searches.
        /// </summary>
        private static String GetPath(XElement element)
        {
            var sb = new System.Text.StringBuilder();
            IEnumerable<XElement> ancestry = element.AncestorsAndSelf().InDocumentOrder();
            foreach (var item in ancestry)
            {
                if (item.Attribute("name") == null) continue;
                if (!String.IsNullOrEmpty(sb.ToString()))
                    sb.Append("\\");
                sb.Append(item.Attribute("name").Value);
            }
            return sb.ToString().ToUpper();
        } 
        #endregion
    }
}
