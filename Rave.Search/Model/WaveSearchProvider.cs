/*
 * Searches the built wave pack XML files of every active platform for elements whose name matches
 * a string, or for waves with a given name hash. For each platform it gets latest on that
 * platform's built-waves folder, reads the pack list there, then loads each listed pack and scans
 * its elements. Each hit is stored as the uppercase, backslash-joined path of its named ancestors.
 * A start tree node limits a name search to its pack and to paths under it. SearchResults holds
 * the hits, IsReady marks completion, and stopSearch clears the results and returns.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Rave.SearchProvider.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Nodes;
using rage;
using rage.ToolLib;
using Rave.Utils;
using Rave.Instance;
using WPFToolLib.Extensions;

namespace Rave.Search.Model
{
    class WaveSearchProvider : ISearchProvider<SearchResult>, System.ComponentModel.INotifyPropertyChanged, IDisposable
    {
        private const string BUILT_WAVES_DIR_NAME = "BuiltWaves";
        private const string BUILT_WAVES_PACK_LIST_FILENAME = "BuiltWaves_PACK_LIST.xml";
        private const string WAVE_ELEMENT = "Wave";
        /// <summary>
        /// Keeps the low 29 bits, and both the searched hash and each wave's stored nameHash are
        /// masked before comparing; e.g. 4294967295 (0xFFFFFFFF) becomes 0x1FFFFFFF, so inputs
        /// differing only in the top three bits find the same waves.
        /// </summary>
        private const int NameMask = 0x1fffffff;

        /// <summary>
        /// Set this property to stop a long running search.
        /// </summary>
        public bool stopSearch = false;

        private ObservableSortedSet<SearchResult> _searchResults;
        public ObservableSortedSet<SearchResult> SearchResults 
        {
            get
            {
                if (_searchResults == null)
                {
                    _searchResults = new ObservableSortedSet<SearchResult>(new SearchResultComparer());
                }
                return _searchResults;
                
            }
            private set
            {
                _searchResults = value;
                PropertyChanged.Raise(this, "SearchResults");
            }
        }

        private EditorTreeNode _startNode;
        private string _elementType;

        /// <summary>
        /// Plural of the element type, e.g. "Wave" gives "Waves".
        /// </summary>
        public string ObjectType
        {
            get
            {
                return _elementType + "s";
            }
        }

        /// <summary>
        /// With no node every pack on every platform is searched; elementType picks which XML
        /// elements a name search looks at, while a hash search always looks at Wave elements.
        /// </summary>
        public WaveSearchProvider(EditorTreeNode node = null, string elementType = WAVE_ELEMENT)
        {
            _startNode = node;
            _elementType = elementType;
        }

        public ObservableSortedSet<SearchResult> Search(string searchString, SearchArguments args)
        {
            // Upper-casing is skipped only for a pure regex search, which uses
            // RegexOptions.IgnoreCase instead; if exact or multi-term is also set, those modes
            // take precedence over regex in WaveSearch and need the upper-cased string.
            if (!args.IsCaseSensitive && (!args.RegexMode || args.ExactNameMatch || args.MultiTermSearch))
            {
                searchString = searchString.ToUpper();
            }

            if (args.SearchNameHash)
            {
                // The hash search ignores both the start node and the element type.
                return WaveSearchHashedName(searchString);
            }

            return WaveSearch(searchString, _elementType, _startNode, args.ExactNameMatch, args.IsCaseSensitive, args.MultiTermSearch, args.RegexMode);
        }

        private ObservableSortedSet<SearchResult> WaveSearchHashedName(string hash)
        {
            SearchResults = new ObservableSortedSet<SearchResult>(new SearchResultComparer());
            IsReady = false;
            SearchResults.Clear();

            uint hashAsUint;
            // Decimal first, so "10" is ten; otherwise an optional 0x or 0X is stripped and hex
            // tried, e.g. "0x1A" gives 26. Unreadable input returns null with IsReady set.
            if (!uint.TryParse(hash, NumberStyles.Integer, CultureInfo.InvariantCulture, out hashAsUint))
            {
                if (hash.StartsWith("0x") || hash.StartsWith("0X"))
                {
                    hash = hash.Substring(2);
                }

                if (!uint.TryParse(hash, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out hashAsUint))
                {
                    IsReady = true;
                    return null;
                }
            }

            // An asset's name hash uses only 29 bits of a 32-bit unsigned integer
            hashAsUint = hashAsUint & NameMask;

            // Each platform's pack list names pack files relative to its built-waves folder; each
            // listed pack is loaded and scanned in turn.
            foreach (PlatformSetting platform in Configuration.ActivePlatformSettings)
            {
                var builtWavesDir = BuiltWavesDir(platform);
                var fullPackListFilename = Path.Combine(builtWavesDir, BUILT_WAVES_PACK_LIST_FILENAME);

                XDocument doc = XDocument.Load(fullPackListFilename);
                
                foreach (var node in doc.Descendants("PackFile"))
                {
                    var fullPackFilePath = Path.Combine(builtWavesDir, node.Value);
                    
                    WaveSearchHashedName(hashAsUint, fullPackFilePath);
                }
            }

            IsReady = true;

            return SearchResults;
        }

        /// <summary>
        /// Search a single waves pack (namely, "BuiltWaves_X.xml")
        /// </summary>
        /// <param name="hash">Hash to query with</param>
        /// <param name="filePath">Full path to the pack file</param>
        private void WaveSearchHashedName(uint hash, string filePath)
        {
            // Only Wave elements are checked, and waves with no nameHash attribute are skipped.
            XDocument doc = XDocument.Load(filePath);
            IEnumerable<XElement> waves = doc.Descendants(WAVE_ELEMENT);

            foreach (var wave in waves)
            {
                // Stopping ends only this pack and clears all hits so far; the caller moves on to
                // the next pack, which stops at its first wave, so the results stay empty.
                if (stopSearch)
                {
                    Dispose();
                    return;
                }

                var nameAsXAttribute = wave.Attribute("nameHash");
                if (nameAsXAttribute == null)
                    continue;
                
                // The attribute is parsed as signed or unsigned, so negative values are accepted and
                // masked. For example, -1 becomes 0x1FFFFFFF.
                var nameAsUint = (uint)long.Parse(nameAsXAttribute.Value) & NameMask;
                
                if (nameAsUint != hash)
                    continue;
                                
                // The hit is the wave's path from GetPath, with no episode.
                SearchResults.Add(new SearchResult(GetPath(wave)));                
            }
        }

        /// <summary>
        /// Builds a new result set, then for each active platform loads every pack in its pack list
        /// and hands each one to the per-pack scan.
        /// </summary>
        private ObservableSortedSet<SearchResult> WaveSearch(string searchString, string elementType, EditorTreeNode startNode = null, bool exactNameMatch = false, bool isCaseSensitive = false, bool multiTermSearch = false, bool regexMode = false)
        {
            SearchResults = new ObservableSortedSet<SearchResult>(new SearchResultComparer());
            SearchResults.Clear();

            IsReady = false;

            // If we start on, say, a folder node in the tree, we want to limit our scope 
            // to searching only the packs in which it resides
            PackNode packNodeParent = null;
            if (null != startNode)
            {
                // A start node restricts the scan to the pack it sits in; with no start node every
                // pack is scanned.
                packNodeParent = EditorTreeNode.FindParentPackNode(startNode);
            }

            foreach (PlatformSetting platform in Configuration.ActivePlatformSettings)
            {
                // Checked once per platform here; within a pack the per-pack scan checks before
                // each element.
                if (stopSearch)
                {
                    Dispose();
                    return SearchResults;
                }

                var builtWavesDir = BuiltWavesDir(platform);
                var fullPackListFilename = Path.Combine(builtWavesDir, BUILT_WAVES_PACK_LIST_FILENAME);

                XDocument doc = XDocument.Load(fullPackListFilename);

                foreach (var node in doc.Descendants("PackFile"))
                {
                    var fullPackFilePath = Path.Combine(builtWavesDir, node.Value);
                    XDocument packDoc = XDocument.Load(fullPackFilePath);

                    // Every pack is loaded even when it is then skipped, because its name is read
                    // from the first Pack element inside the file; the comparison with the start
                    // node's pack ignores case.
                    var packName = packDoc.Descendants("Pack").First().Attribute("name").Value.ToUpper();

                    // Search the pack if the containing node path (if they exist) match
                    if (null == packNodeParent || packNodeParent.PackName.ToUpper() == packName)
                    {
                        WaveSearch(searchString, elementType, packDoc, startNode, exactNameMatch, isCaseSensitive, multiTermSearch, regexMode);
                    }
                }
            }
            IsReady = true;
            return SearchResults;
        }

        private void WaveSearch(string searchTerm, string elementType, XDocument doc, EditorTreeNode startNode = null, bool exactNameMatch = false, bool isCaseSensitive = false, bool multiTermSearch = false, bool regexMode = false)
        {
            // An element must pass the exact, all-terms, regex or substring test, in that order of
            // precedence, and then the start-node path test.
            foreach (var node in doc.Descendants(elementType))
            {
                if (stopSearch)
                {
                    Dispose();
                    return;
                }

                string nodeName = node.Attribute("name").Value;

                // Search has already upper-cased searchTerm unless the search is case-sensitive or
                // pure regex, so both sides agree in case here.
                if (!isCaseSensitive)
                {
                    nodeName = nodeName.ToUpper();
                }

                if (exactNameMatch)
                {
                    if (!nodeName.Equals(searchTerm))
                    {
                        continue;
                    }
                }
                else 
                {
                    if (multiTermSearch)
                    {
                        bool allMatch = true;
                        //split the search term by spaces, we must match all terms
                        foreach (var term in searchTerm.Split(' '))
                        {
                            if (!nodeName.Contains(term))
                                allMatch = false;
                        }
                        if(!allMatch)
                            continue;
                    }
                    else if (regexMode)
                    {
                        try
                        {
                            // An invalid pattern throws on the first element, so this pack adds
                            // nothing; every later pack hits the same throw, leaving the search
                            // empty but marked ready.
                            if (!Regex.IsMatch(nodeName, searchTerm, isCaseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase))
                            {
                                continue;
                            }
                        }
                        catch (ArgumentException)
                        {
                            return;
                        }
                    }
                    else if (!nodeName.Contains(searchTerm))
                    {
                        continue;
                    }
                }

                string name = GetPath(node);

                if (null != startNode)
                {
                    // Keeps only hits whose path begins with the start node's path, ignoring case;
                    // e.g. start path "AMB\RAIN" keeps "AMB\RAIN\DRIP" and drops "AMB\WIND\GUST".
                    string startPath = startNode.GetObjectPath().ToUpper();
                    if (!name.ToUpper().StartsWith(startPath))
                    {
                        continue;
                    }
                }

                SearchResults.Add(new SearchResult(name));
            }
        }

        /// <summary>
        /// Walks from the root down to the element itself, joining the name attribute of each
        /// element that has one with backslashes and upper-casing the result; e.g. Pack "amb", Bank
        /// "rain", Wave "drip" gives "AMB\RAIN\DRIP". Elements without a name attribute are left
        /// out.
        /// </summary>
        private static string GetPath(XElement element)
        {
            StringBuilder path = new StringBuilder();
            foreach (var containingElement in element.AncestorsAndSelf().InDocumentOrder())
            {
                if (containingElement.Attribute("name") == null) continue;

                if (!string.IsNullOrEmpty(path.ToString()))
                {
                    path.Append("\\");
                }
                path.Append(containingElement.Attribute("name").Value);
            }
            return path.ToString().ToUpper();
        }

        /// <summary>
        /// The platform's built waves folder, got latest and taken locally through the asset
        /// manager as the builder does (BuildInfo may be a depot path).
        /// </summary>
        private static string BuiltWavesDir(PlatformSetting platform)
        {
            // Called once per platform on every search, so each search gets latest on the folder
            // before reading its pack list.
            string builtWavesDir = Path.Combine(platform.BuildInfo, BUILT_WAVES_DIR_NAME + @"\");
            RaveInstance.AssetManager.GetLatest(builtWavesDir, false);
            return RaveInstance.AssetManager.GetLocalPath(builtWavesDir);
        }

        #region INotifyPropertyChanged

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// Clears the results; every scan calls this when stopSearch is set, so a stopped search
        /// returns an empty set.
        /// </summary>
        public void Dispose()
        {
            SearchResults.Clear();
        }


        private bool _isReady = false;
        /// <summary>
        /// False from the start of a search until it finishes or a hash cannot be parsed; each
        /// change is raised to listeners.
        /// </summary>
        public bool IsReady
        {
            get
            {
                return _isReady;
            }
            set
            {
                _isReady = value;
                PropertyChanged.Raise(this, "IsReady");
            }
        }
    }
}
