/*
 * Runs one search across several providers in parallel and exposes those providers to a WPF view
 * as one collection. Search builds a new collection with one ObjectSearchProvider for each
 * configured metadata type and three WaveSearchProvider instances. It starts each provider's
 * Search on its own background thread and subscribes to its PropertyChanged. Whenever a provider
 * reports IsReady, the view model checks all providers again and sets its own IsReady to true only
 * when none is still busy. Dispose detaches from the providers, sets their stopSearch flag and
 * clears their results, and the commands send double-clicks, key presses, audition and copy
 * requests to private handlers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using Rave.Search.Model;
using Rave.SearchProvider.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Utils;
using Rave.Instance;
using Rave.Types.Objects;

namespace Rave.Search.ViewModel
{
    public class SearchViewModel : INotifyPropertyChanged, IDisposable
    {
        private ObservableCollection<ISearchProvider<SearchResult>> _searchResults;
        private SearchModel _searchModel;
        private bool _isReady;
        /// <summary>
        /// Each thread started by Search is appended here, and the list is not cleared when Search
        /// runs again, so it also keeps threads from earlier searches.
        /// </summary>
        private List<Thread> _threads = new List<Thread>();

        public SearchModel SearchModel
        {
            get { return _searchModel; }
        }

        public bool IsReady
        {
            get { return _isReady; }
            set
            {
                _isReady = value;
                OnPropertyChanged("IsReady");
            }
        }

        /// <summary>
        /// FindObjectAction calls this directly with the three strings from the converter, so a
        /// handler must be attached before DoubleClickCommand runs.
        /// </summary>
        public event Action<string, string, string> FindObject;

        public ObservableCollection<ISearchProvider<SearchResult>> SearchResults
        {
            get
            {
                return _searchResults;
            }
            set
            {
                _searchResults = value;
                OnPropertyChanged("SearchResults");
            }
        }

        /// <summary>
        /// Starts searching at once; the SearchResults collection is created inside Search.
        /// </summary>
        public SearchViewModel(SearchModel searchModel)
        {
            Search(searchModel);
        }

        /// <summary>
        /// Leaves SearchModel null but gives the view an empty collection to bind to until Search
        /// is called.
        /// </summary>
        public SearchViewModel()
        {
            _searchResults = new ObservableCollection<ISearchProvider<SearchResult>>();
        }

        public void Search(SearchModel searchModel)
        {
            _searchModel = searchModel;


            // Assigning through the setter raises PropertyChanged, so the view binds to the new
            // set of providers instead of the old one.
            SearchResults = new ObservableCollection<ISearchProvider<SearchResult>>();

            foreach (var metadataType in Configuration.MetadataTypes)
            {
                // There is one provider per metadata type, so three configured types give three
                // object providers plus the three wave providers: six threads in all.
                var objectSearchProvider = new ObjectSearchProvider(metadataType.TypeNotUpper, null);
                SearchResults.Add(objectSearchProvider);
                var objectSearchThread = new Thread(
                    () => objectSearchProvider.Search(searchModel.SearchTerm, searchModel.SearchArguments));
                objectSearchThread.Name = metadataType.TypeNotUpper + "_SearchProvider";
                // The handler is attached before Start, so an IsReady change raised early by the
                // thread is not missed.
                objectSearchProvider.PropertyChanged += SearchPropertyChanged;
                // Background threads do not keep the process alive when the application exits.
                objectSearchThread.IsBackground = true;
                objectSearchThread.Start();
                _threads.Add(objectSearchThread);
            }

            // The three wave providers differ only in their second constructor argument and their
            // thread name.
            WaveSearchProvider wavesSearchProvider = new WaveSearchProvider(null, "Wave");
            SearchResults.Add(wavesSearchProvider);
            var waveSearchThread = new Thread(
                () => wavesSearchProvider.Search(searchModel.SearchTerm, searchModel.SearchArguments));
            waveSearchThread.Name = "Wave_SearchProvider";
            wavesSearchProvider.PropertyChanged += SearchPropertyChanged;
            waveSearchThread.IsBackground = true;
            waveSearchThread.Start();
            _threads.Add(waveSearchThread);

            WaveSearchProvider wavesFolderSearchProvider = new WaveSearchProvider(null, "WaveFolder");
            SearchResults.Add(wavesFolderSearchProvider);
            var waveFolderSearchThread = new Thread(
                () => wavesFolderSearchProvider.Search(searchModel.SearchTerm, searchModel.SearchArguments));
            waveFolderSearchThread.Name = "WaveFolder_SearchProvider";
            wavesFolderSearchProvider.PropertyChanged += SearchPropertyChanged;
            waveFolderSearchThread.IsBackground = true;
            waveFolderSearchThread.Start();
            _threads.Add(waveFolderSearchThread);

            WaveSearchProvider wavesBankSearchProvider = new WaveSearchProvider(null, "Bank");
            SearchResults.Add(wavesBankSearchProvider);
            var waveBankSearchThread = new Thread(
                () => wavesBankSearchProvider.Search(searchModel.SearchTerm, searchModel.SearchArguments));
            waveBankSearchThread.Name = "WaveBank_SearchProvider";
            wavesBankSearchProvider.PropertyChanged += SearchPropertyChanged;
            waveBankSearchThread.IsBackground = true;
            waveBankSearchThread.Start();
            _threads.Add(waveBankSearchThread);
        }

        /// <summary>
        /// Every provider shares this handler, and any IsReady change triggers a full rescan. For
        /// example, ready, ready, busy gives false, and the loop stops at the first busy provider.
        /// Null entries are skipped, and an empty collection gives true.
        /// </summary>
        private void SearchPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsReady")
            {
                bool result = true;
                for (int i = 0; i < SearchResults.Count; i++)
                {
                    var searchProvider = SearchResults[i];
                    if (searchProvider != null && !searchProvider.IsReady)
                    {
                        result = false;
                        break;
                    }
                }

                IsReady = result;
            }
        }

        public void Dispose()
        {
            OnDispose();
        }

        /// <summary>
        /// Handlers are removed before stopSearch is set and results are cleared, so that teardown
        /// does not trigger further IsReady rescans. The method returns without waiting for the
        /// search threads.
        /// </summary>
        private void OnDispose()
        {
            foreach (var provider in SearchResults)
            {
                if (provider is ObjectSearchProvider)
                {
                    ((ObjectSearchProvider)provider).PropertyChanged -= SearchPropertyChanged;
                    ((ObjectSearchProvider)provider).stopSearch = true;
                    ((ObjectSearchProvider)provider).SearchResults.Clear();
                }
                else if (provider is WaveSearchProvider)
                {
                    ((WaveSearchProvider)provider).PropertyChanged -= SearchPropertyChanged;
                    ((WaveSearchProvider)provider).stopSearch = true;
                    ((WaveSearchProvider)provider).SearchResults.Clear();
                }
            }
            // The outer collection is cleared only after the loop, because changing it inside the
            // foreach would throw.
            SearchResults.Clear();
        }
        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The event is copied to a local first, so a handler removed between the null check and
        /// the call cannot cause a null invocation.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region Commands

        private ICommand _doubleClickCommand;
        public ICommand DoubleClickCommand
        {
            get
            {
                if (_doubleClickCommand == null)
                    _doubleClickCommand = new RelayCommand<object>((object param) => FindObjectAction(param), param => true);
                return _doubleClickCommand;
            }
        }


        private ICommand _keyDownCommand;
        public ICommand KeyDownCommand
        {
            get
            {
                if (_keyDownCommand == null)
                    _keyDownCommand = new RelayCommand<List<SearchResult>>((List<SearchResult> param) => KeyDownAction(param), param => true);
                return _keyDownCommand;
            }
        }


        private RelayCommand<SearchResult> _auditionCommand;
        public ICommand AuditionCommand
        {
            get
            {
                if (_auditionCommand == null)
                {
                    // No canExecute is given, so the command is always enabled.
                    _auditionCommand = new RelayCommand<SearchResult>(AuditionSearchResult);
                }
                return _auditionCommand;
            }
        }
        
        private RelayCommand<List<SearchResult>> _copyCommand;
        public ICommand CopyCommand
        {
            get
            {
                if (_copyCommand == null)
                {
                    _copyCommand = new RelayCommand<List<SearchResult>>(SetNamesToClipBoard);
                }
                return _copyCommand;
            }
        }

        #endregion

        /// <summary>
        /// Reads the live keyboard state when the command runs. Space auditions only the first
        /// item, and index 0 throws on an empty list. Ctrl+C copies every name, and the two checks
        /// are independent, so both can act on one call.
        /// </summary>
        private void KeyDownAction( List<SearchResult> searchResult )
        {
            if (Keyboard.IsKeyDown(Key.Space))
            {
                AuditionSearchResult(searchResult[0]);
            }
            if (Keyboard.Modifiers.HasFlag(ModifierKeys.Control) && Keyboard.IsKeyDown(Key.C))
            {
                SetNamesToClipBoard(searchResult);
            }
        }

        private void SetNamesToClipBoard(List<SearchResult> searchResult)
        {
            // Names are joined with the platform newline; for results A and B on Windows the
            // clipboard text is "A\r\nB".
            Clipboard.SetText(string.Join(Environment.NewLine, searchResult.Select((p) => p.Name)));
        }

        private void AuditionSearchResult(SearchResult searchResult)
        {
            // Looks up the object by result name, and nothing happens when there is no match.
            // Otherwise it plays the sound by name and starts auditioning with the Key of a Hash
            // built from the object's Type and one built from its Name.
            var objectInstance = ObjectInstance.GetObjectMatchingName(searchResult.Name);
            if(objectInstance != null)
            {
                RaveInstance.RemoteControl.PlaySound(objectInstance.Name);
                RaveInstance.RemoteControl.StartAuditioningObject(new rage.ToolLib.Hash { Value = objectInstance.Type }.Key, new rage.ToolLib.Hash { Value = objectInstance.Name }.Key);
            }
        }

        public void FindObjectAction(object parameters)
        {
            MultiBindConvertor convertor = new MultiBindConvertor();
            // The value returned by ConvertBack is cast to string[], and at least three entries
            // are expected; they become the FindObject arguments in order.
            string[] strings = (string[])convertor.ConvertBack(parameters, null, null, null);
            FindObject(strings[0], strings[1], strings[2]);
        }
    }
}
