/*
 * Finds object instances whose name, name hash or whole XML matches a search string. It covers
 * either every object in the bank manager of one type or every sound below a tree node. The
 * constructor gathers those instances once into a list, and every Search call scans that list.
 * Search replaces SearchResults with a new set, clears IsReady, adds each hit as a name and
 * episode, then sets IsReady again, raising both changes to listeners. Setting stopSearch makes a
 * scan clear the results and return early.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using rage.ToolLib;
using Rave.ObjectBrowser.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Instance;
using Rave.ObjectBrowser.Infrastructure.Nodes;
using Rave.SearchProvider.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using WPFToolLib.Extensions;

namespace Rave.Search.Model
{
    internal class ObjectSearchProvider : ISearchProvider<SearchResult>, System.ComponentModel.INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Set this property to stop a long running search.
        /// </summary>
        public bool stopSearch = false;

        private List<IObjectInstance> _objectsToSearch;

        private ObservableSortedSet<SearchResult> _searchResults;
        /// <summary>
        /// Created lazily, so reading it before any search gives an empty set rather than null; the
        /// private setter raises a change so views bound to it pick up the new set each search
        /// creates.
        /// </summary>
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

        private readonly string _objectType;
        public string ObjectType
        {
            get
            {
                return _objectType;
            }
        }

        private readonly BaseNode _rootSearchNode;

        /// <summary>
        /// Exactly one of the two arguments may be given; passing neither or both throws. With
        /// objectType the bank manager of that type is scanned; with rootSearchNode only sounds
        /// under that node are.
        /// </summary>
        public ObjectSearchProvider(string objectType = null, BaseNode rootSearchNode = null)
        {
            // Either objectType or rootSearchNode must be specified
            if ((string.IsNullOrEmpty(objectType) && (rootSearchNode == null)) ||
                (!string.IsNullOrEmpty(objectType) && rootSearchNode != null))
            {
                throw new Exception("Either objectType or rootSearchNode must be specified");
            }

            if (null != objectType)
            {
                _objectType = objectType;
            }

            _rootSearchNode = rootSearchNode;

            // The list is built once here, so every search on this provider scans the same
            // instances.
            _objectsToSearch = GetObjectList();
        }

        public ObservableSortedSet<SearchResult> Search(string searchString, SearchArguments args)
        {
            SearchResults = new ObservableSortedSet<SearchResult>(new SearchResultComparer());
            IsReady = false;

            // Kept before upper-casing so a regex keeps its own case; RegexOptions.IgnoreCase
            // below handles case-insensitive matching.
            var regexPattern = searchString;
            if (!args.IsCaseSensitive)
            {
                searchString = searchString.ToUpper();
            }

            // Decimal is tried first, so "10" means ten, not 0x10. Only if that fails is an
            // optional 0x or 0X prefix stripped and hex tried, e.g. "0x1a" upper-cased to "0X1A"
            // gives 26, which is why 0X is checked too. An unreadable value ends the search with
            // null rather than a set.
            if (args.SearchNameHash)
            {
                uint hash;
                if (!uint.TryParse(searchString, NumberStyles.Integer, CultureInfo.InvariantCulture, out hash))
                {
                    if (searchString.StartsWith("0x") || searchString.StartsWith("0X"))
                    {
                        searchString = searchString.Substring(2);
                    }

                    if (!uint.TryParse(searchString, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out hash))
                    {
                        IsReady = true;
                        return null;
                    }
                }

                return SearchNameHash(hash);
            }

            // Modes are tried in a fixed order: exact name, then all terms, then regex, then plain
            // substring; only the first flag that is set applies.
            foreach (var instance in _objectsToSearch)
            {
                if (stopSearch)
                {
                    Dispose();
                    return SearchResults;
                }

                // With names only, matching uses the name; otherwise it uses the instance's whole
                // XML, attributes and children included.
                var searchItem = args.ShouldOnlySearchNames ? instance.Name : instance.Node.OuterXml;
                
                if (!args.IsCaseSensitive)
                {
                    searchItem = searchItem.ToUpper();
                }
                // Exact matching always compares the name, even when the whole XML was chosen as
                // the search item.
                if (args.ExactNameMatch)
                {
                    var instanceName = args.IsCaseSensitive ? instance.Name : instance.Name.ToUpper();
                    if (instanceName.Equals(searchString))
                    {
                        SearchResults.Add(new SearchResult(instance.Name, instance.Episode));
                    }
                }
                else if (args.MultiTermSearch)
                {
                    bool allMatch = true;
                    // Every space-separated term must appear somewhere in the item, in any order;
                    // e.g. "AMB RAIN" matches "RAIN_AMB_01". Consecutive spaces give an empty
                    // term, which every item contains.
                    foreach (var term in searchString.Split(' '))
                    {
                        if (!searchItem.Contains(term))

                            allMatch = false;
                    }
                    if(allMatch)
                       SearchResults.Add(new SearchResult(instance.Name, instance.Episode));
                }
                else if (args.RegexMode)
                {
                    // An invalid pattern ends the search.
                    try
                    {
                        // An invalid pattern makes Regex.IsMatch throw ArgumentException on the
                        // first instance, so the loop stops before any hit and an empty set is
                        // returned, marked ready.
                        if (Regex.IsMatch(searchItem, regexPattern, args.IsCaseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase))
                        {
                            SearchResults.Add(new SearchResult(instance.Name, instance.Episode));
                        }
                    }
                    catch (ArgumentException)
                    {
                        break;
                    }
                }
                else if (searchItem.Contains(searchString))
                {
                    SearchResults.Add(new SearchResult(instance.Name, instance.Episode));
                }
            }

            IsReady = true;
            
            return SearchResults;
        }

        /// <summary>
        /// Compares each instance's NameHash with the parsed value exactly, with no masking, adding
        /// hits to the set Search just created.
        /// </summary>
        private ObservableSortedSet<SearchResult> SearchNameHash(uint hash)
        {
            foreach (var instance in _objectsToSearch)
            {
                if (stopSearch)
                {
                    Dispose();
                    return SearchResults;
                }
                if (instance.NameHash.Equals(hash))
                {
                    SearchResults.Add(new SearchResult(instance.Name, instance.Episode));
                }
            }
            IsReady = true;
            return SearchResults;
        }

        private List<IObjectInstance> GetObjectList()
        {
            List<IObjectInstance> objectsToSearch = new List<IObjectInstance>();

            if (null == _rootSearchNode)
            {
                foreach (var bank in RaveInstance.AllBankManagers[_objectType].ObjectBanks)
                {
                    objectsToSearch.AddRange(bank.ObjectInstances);
                }
            }
            else
            {
                List<IObjectInstance> nodeList = GetObjectList(_rootSearchNode);
                objectsToSearch.AddRange(nodeList);
            }

            return objectsToSearch;
        }

        /// <summary>
        /// Recursive depth-first walk that adds a node before its children; only nodes whose
        /// runtime type is exactly SoundNode count, so subclasses of it are skipped.
        /// </summary>
        private static List<IObjectInstance> GetObjectList(BaseNode rootNode)
        {
            List<IObjectInstance> objectInstances = new List<IObjectInstance>();
            
            // Note that we cannot check for IObjectInstance here because
            // both sounds and grids are BaseNodes with an IObjectInstance reference.
            // Instead, check the node type for sound.
            if (rootNode.GetType() == typeof(SoundNode))
            {
                objectInstances.Add(((SoundNode)rootNode).ObjectInstance);
            }
            
            foreach (BaseNode childNode in rootNode.Nodes)
            {
                objectInstances.AddRange(GetObjectList(childNode));
            }
            
            return objectInstances;
        }

        #region INotifyPropertyChanged

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// Empties the current results; the scans call this when stopSearch is set, so a stopped
        /// search reports nothing.
        /// </summary>
        public void Dispose()
        {
            SearchResults.Clear();
        }

        private bool _isReady = false;
        /// <summary>
        /// False while a search runs, true once it finishes or a hash fails to parse; each change
        /// is raised to listeners.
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
