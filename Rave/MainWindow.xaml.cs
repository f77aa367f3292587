/*
 * Hosts the main editor window: it builds the docked panels, loads a project's browsers and menus,
 * and routes selection, find, audition, build and save actions between them. The constructor adds
 * the layout hotkeys and sets up a temporary metadata compiler. Init then creates the fixed panels
 * (wave browser, hierarchy viewer, properties editor, asset manager, search results). LoadProject
 * relies on those panels and adds one browser or hierarchy viewer per configured metadata type,
 * plus the build, search, window and report menus, so Init must run first. Find requests go
 * through selectBrowser to bring the right panel forward, and closing prompts to save before the
 * process is killed.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using rage;
using rage.ToolLib.Logging;
using rage.ToolLib;
using Xceed.Wpf.AvalonDock.Layout;
using Xceed.Wpf.AvalonDock.Layout.Serialization;
using System.Windows.Input;
using System.Diagnostics;
using Rave.AssetBrowser;
using Rave.ObjectBrowser;
using Rave.HierarchyBrowser;
using Rave.BuildManager;
using Rave.PropertiesEditor;
using Rave.Utils;
using Rave.Utils.Reports;
using Rave.WaveBrowser;
using Rave.WaveBrowser.WaveBrowser;
using Rave.Types.ObjectBanks;
using Rave.Controls.Forms.Popups;
using Rave.HierarchyBrowser.CategoriesBrowser;
using Rave.Utils.Popups;
using Rave.Plugins.Infrastructure.Interfaces;
using Rave.Controls.WPF.PreviewFolder;
using System.IO;
using Rave.Controls.WPF.UXTimer;
using Rave.Types.Objects;
using Rave.Types;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Structs;
using Rave.Controls.Forms.Search;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using Rave.PropertiesEditor.Editors;
using Rave.TemplateBrowser;
using Rave.Instance;
using Rave.MuteSoloManager.View;
using Rave.BuildManager.Infrastructure.Enums;
using Rave.UIControls;
using Rave.Search.Utils;
using Rave.Search.View;
using Rave.BuildManager.Popups;
using rage.ToolLib.DataStructures;
using Rave.RemoteControl;
using Rave.UserPreferences;
using Solvitra.AssetManager.Interfaces;
using WPFToolLib.Extensions;
using Application = System.Windows.Application;
using Clipboard = System.Windows.Clipboard;
using MenuItem = System.Windows.Controls.MenuItem;
using MessageBox = System.Windows.MessageBox;


namespace Rave
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged 
    {
        #region Fields
        #region Private
        /// <summary>
        /// Set by Init from the shared ctrlVisualAssetManager.Instance, so it is null until Init
        /// runs; LoadProject, build handlers and save prompts all call RefreshView on it.
        /// </summary>
        private AssetBrowser.ctrlVisualAssetManager m_assetManager;
        /// <summary>
        /// Object browsers keyed by metadataType.Type, filled only for initial views created during
        /// LoadProject. Browsers opened later from the window menu are not added, so find, report
        /// and bank-selection lookups never reach them. Several lookups upper-case the type or use
        /// the literal "SOUNDS", so they only match keys that are already upper case.
        /// </summary>
        private readonly Dictionary<string, ctrlObjectBrowser> m_browsers;
        /// <summary>
        /// Template browsers keyed by metadataType.Type; one exists only for initial views whose
        /// type has a matching "&lt;TYPE&gt;_TEMPLATE" bank manager. OnFindTemplate looks them up
        /// by the template bank's type.
        /// </summary>
        private readonly IDictionary<string, Rave.TemplateBrowser.Infrastructure.Interfaces.ITemplateBrowser> templateBrowsers;
        /// <summary>
        /// Per-type hierarchy viewers for metadata types with UseHeirarchy set, keyed by
        /// metadataType.Type and docked in the left pane.
        /// </summary>
        private readonly Dictionary<string, HierarchyBrowser.HierarchyBrowser> m_hierarchies;
        /// <summary>
        /// The shared "Hierarchy Viewer" in the middle pane, also published as
        /// RaveInstance.HierarchyBrowser; browser and template selections show their hierarchy
        /// here, and object or template deletions are forwarded to it.
        /// </summary>
        private HierarchyBrowser.HierarchyBrowser m_hierarchyBrowser;
        /// <summary>
        /// The docked properties editor; every selection handler sends its object here when
        /// AutoUpdate is on, and deletions reset it.
        /// </summary>
        private PropertiesEditor.PropertiesEditor m_propertiesEditor;

        /// <summary>
        /// Created once in the constructor and never replaced, so every Init call and the build
        /// manager share the same wave browser instance.
        /// </summary>
        private readonly WaveBrowser.WaveBrowser.ctrlWaveBrowser m_waveBrowser;
        /// <summary>
        /// Doubles as a busy flag: it is non-null while a get-latest worker runs, and OnGetLatest
        /// ignores new requests until w_RunWorkerCompleted clears it.
        /// </summary>
        private frmBusy m_GetLatestBusyForm;
        private RemoteControl.Infrastructure.Interfaces.IRemoteMessageListener categoriesMessageListener;
        /// <summary>
        /// Tracks the most recently created search results panel; Init sets the first one and each
        /// search replaces it.
        /// </summary>
        private SearchResults searchResultWindow;
        /// <summary>
        /// Reused while it is still visible; OpenUserPreferences creates a new window once this one
        /// is null or hidden.
        /// </summary>
        private UserPreferencesWindow _userPreferencesWindow;
        #endregion
        #region Public
        /// <summary>
        /// Raised with "IsMaximized" by the title-bar buttons and by MainWindow_StateChanged, since
        /// IsMaximized is computed and has no setter to raise it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The ten layout commands get Alt+1 to Alt+9 and Alt+0 in InitCommands; each Executed
        /// handler calls LoadLayout with its number, so Alt+0 loads the tenth saved layout file.
        /// </summary>
        public static RoutedCommand LoadLayout1Command = new RoutedCommand();
        public static RoutedCommand LoadLayout2Command = new RoutedCommand();
        public static RoutedCommand LoadLayout3Command = new RoutedCommand();
        public static RoutedCommand LoadLayout4Command = new RoutedCommand();
        public static RoutedCommand LoadLayout5Command = new RoutedCommand();
        public static RoutedCommand LoadLayout6Command = new RoutedCommand();
        public static RoutedCommand LoadLayout7Command = new RoutedCommand();
        public static RoutedCommand LoadLayout8Command = new RoutedCommand();
        public static RoutedCommand LoadLayout9Command = new RoutedCommand();
        public static RoutedCommand LoadLayout10Command = new RoutedCommand();
        /// <summary>
        /// Bound to Ctrl+Shift+S in InitCommands; its handler opens the bank save and check-in
        /// prompt without exiting.
        /// </summary>
        public static RoutedCommand ShowSaveDialogCommand = new RoutedCommand();
        #endregion
        #endregion

        /// <summary>
        /// Default Constructor
        /// </summary>
        public MainWindow()
        {
            // The gestures are added to static commands, so they are shared by every window that
            // uses these commands.
            InitCommands();
            InitializeComponent();
            // The application ends when this window closes, even if floating editors or search
            // forms are still open.
            Application.Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
            // The temporary compiler logs through a NullLogWriter, so its log output is discarded.
            XmlLog templateEditorLog = new XmlLog(new NullLogWriter(), new ContextStack(), "RaveTempCompiler");
            RaveInstance.TempCompiler = new Metadata.XmlBankMetaDataCompiler(templateEditorLog, Configuration.ProjectSettings);
            this.m_browsers = new Dictionary<string, ctrlObjectBrowser>();
            this.templateBrowsers = new Dictionary<string, Rave.TemplateBrowser.Infrastructure.Interfaces.ITemplateBrowser>();
            this.m_hierarchies = new Dictionary<string, Rave.HierarchyBrowser.HierarchyBrowser>();
            this.m_waveBrowser = new Rave.WaveBrowser.WaveBrowser.ctrlWaveBrowser();
            
            // Hooked here so that every maximise, restore or minimise recalculates MaxHeight and
            // tells bindings that IsMaximized may have changed.
            StateChanged += new EventHandler(MainWindow_StateChanged);
        }
        
        #region Properties

        /// <summary>
        /// Returns a new wrapper on each access; it serves as the owner handle when Windows Forms
        /// dialogs are shown over this WPF window.
        /// </summary>
        public Wpf32Window WindowHandle
        {
            get
            {
                return new Wpf32Window(this);
            }
        }

        /// <summary>
        /// Derived from WindowState on each read and not stored, so bindings only refresh when
        /// PropertyChanged is raised for it.
        /// </summary>
        public bool IsMaximized
        {
            get
            {
                return WindowState == System.Windows.WindowState.Maximized;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>  
        /// load controls
        /// controls remain filled after project is loaded
        /// controls are populated at load project
        /// controls are also removed here.
        /// </summary>  
        public void Init() {

            // Clearing all four panes first means a repeated Init removes the previous panels
            // before new ones are added.
            this.LeftPane.Children.Clear();
            this.MiddlePane.Children.Clear();
            this.RightPane.Children.Clear();
            this.BottomPane.Children.Clear();

            RaveInstance.WaveBrowser = this.m_waveBrowser;
            this.m_waveBrowser.ChangelistModified += this.OnChangeListModified;

            this.m_propertiesEditor = new PropertiesEditor.PropertiesEditor();

            // The asset manager is a shared singleton, so later Init calls re-add the same control
            // rather than a new one.
            this.m_assetManager = ctrlVisualAssetManager.Instance;

            this.m_hierarchyBrowser = new HierarchyBrowser.HierarchyBrowser();
            RaveInstance.HierarchyBrowser = this.m_hierarchyBrowser;
            this.m_hierarchyBrowser.Init("Hierarchy Viewer");
            this.m_hierarchyBrowser.Content.Title = "Hierarchy Viewer";
            // AvalonDock's XmlLayoutSerializer matches saved layouts to panels by ContentId, so
            // renaming these ids stops saved layouts from placing the panel.
            this.m_hierarchyBrowser.Content.ContentId = "HierarchyViewer";
            // The hierarchy viewer's audition, find-object and find-template requests reach the
            // same handlers used by the browsers and the properties editor.
            this.m_hierarchyBrowser.AuditionObject += OnAuditionObject;
            this.m_hierarchyBrowser.StopAuditionObject += OnStopObjectAudition;
            this.m_hierarchyBrowser.FindObject += this.OnFindObject;
            this.m_hierarchyBrowser.FindTemplate += this.OnFindTemplateFromProxy;
            this.MiddlePane.Children.Add(this.m_hierarchyBrowser.Content);

            this.m_propertiesEditor.AuditionSound += OnAuditionObject;
            this.m_propertiesEditor.StopSoundAudition += OnStopObjectAudition;
            // Wave and wave-bank reference clicks select the node in the wave browser, and wave
            // audition plays the wave through its tree view.
            this.m_propertiesEditor.OnWaveRefClick += this.PropertiesEditor_OnWaveRefClick;
            this.m_propertiesEditor.OnWaveRefAudition += this.PropertiesEditor_OnWaveRefAudition;
            this.m_propertiesEditor.OnWaveBankRefClick += this.PropertiesEditor_OnWaveBankRefClick;
            this.m_propertiesEditor.OnObjectRefClick += this.OnFindObject;
            this.m_propertiesEditor.OnTemplateRefClick += this.OnFindTemplate;
            // The editor's "floating editor" request opens a second, independent properties editor
            // for the object through CreateFloatingEditor.
            this.m_propertiesEditor.OnCreateFloatingEditorClick += this.m_propertiesEditor_OnCreateFloatingEditorClick;

            this.m_propertiesEditor.DockableContent.ContentId = "PropertiesEditor";
            // Every key press that reaches the window is also passed to the properties editor's
            // key handler.
            this.KeyDown += this.m_propertiesEditor.PropertiesEditor_KeyDown;
            this.RightPane.Children.Add(this.m_propertiesEditor.DockableContent);

            this.m_assetManager.Content.Title = "Asset Manager";
            this.m_assetManager.Content.ContentId = "AssetManager";
            this.BottomPane.Children.Add(this.m_assetManager.Content);

            this.m_waveBrowser.GetLatest += this.OnGetLatest;
            m_waveBrowser.Content.ContentId = "WaveBrowser";
            m_waveBrowser.Content.Title = "Wave Browser";
            this.LeftPane.Children.Add(m_waveBrowser.Content);

            // Windows Forms UI-thread exceptions go to Application_ThreadException, which hides
            // the WindowsFormsHost focus-restore error and shows every other exception in a
            // message box.
            System.Windows.Forms.Application.ThreadException += Application_ThreadException;

            // The activity log is docked at the bottom and then floated; no field keeps it, so the
            // layout alone holds it.
            UXTimer diagnostics = new UXTimer();
            diagnostics.DockableContent.Title = "Activity Log";
            diagnostics.DockableContent.ContentId = "ActivityLog";
            diagnostics.DockableContent.AddToLayout(dockManager, AnchorableShowStrategy.Bottom);
            diagnostics.DockableContent.Float();

            // The preview folder panel exists only when a preview folder is configured.
            if (!String.IsNullOrEmpty(Configuration.PreviewFolder))
            {
                PreviewFolder previewFolder = new PreviewFolder();
                previewFolder.Content.Title = "Preview Folder";
                previewFolder.Content.ContentId = "PreviewFolder";
                previewFolder.Content.AddToLayout(dockManager, AnchorableShowStrategy.Bottom);
                previewFolder.Content.Float();
            }

            // This first search results panel is docked on the right and made the selected tab;
            // SearchTextBox_OnSearch later swaps its content for new results.
            this.searchResultWindow = new SearchResults();
            this.searchResultWindow.Content.AddToLayout(dockManager, AnchorableShowStrategy.Right | AnchorableShowStrategy.Top);
            this.RightPane.Children.Add(this.searchResultWindow.Content);
            this.searchResultWindow.Content.IsVisible = true;
            this.searchResultWindow.Content.IsActive = true;
            this.searchResultWindow.Content.IsSelected = true;
            this.searchResultWindow.Content.CanFloat = true;

            // The mute/solo panel is created only when at least one type is enabled for it, and
            // its object links go to OnFindObject.
            if (Configuration.MuteSoloEnabledTypes.Count > 0)
            {
                MuteSoloManagerView muteSoloManagerView = new MuteSoloManagerView();
                muteSoloManagerView.Content.AddToLayout(dockManager, AnchorableShowStrategy.Right | AnchorableShowStrategy.Top);
                this.RightPane.Children.Add(muteSoloManagerView.Content);
                muteSoloManagerView.Content.IsVisible = true;
                muteSoloManagerView.Content.IsActive = true;
                muteSoloManagerView.Content.CanFloat = true;
                muteSoloManagerView.Content.Float();

                muteSoloManagerView.viewModel.OnObjectRefClick += OnFindObject;
            }

            // The keys are the option labels shown in the search box; ValidateSearch checks for
            // "Use Regular Expressions" by this exact text, so the two must stay in step.
            var searchOptions = new Dictionary<string, string>();
            searchOptions.Add("Search Names", "Search object names for the specified text");
            searchOptions.Add("Search Name Hash", "Search for the specified name hash");
            searchOptions.Add("Exact Name Match", "Display only results which match the name exactly");
            searchOptions.Add("Case Sensitive", "Conduct a case sensitive search. Capital letters will affect the search");
            searchOptions.Add("Multi Term Search", "Search for multiple words, separated by space. Objects matching all of the search terms will be returned");
            searchOptions.Add("Use Regular Expressions", "Specify a pattern to search for using the regular expression language");

            SearchTextBox.SearchArguments = searchOptions;
            SearchTextBox.SelectionStyle = SearchTextBox.PopUpSelectionStyle.Normal;
            SearchTextBox.OnSearch += this.SearchTextBox_OnSearch;
        }

        /// <summary>
        /// Creates a separate properties editor window
        /// </summary>
        public void CreateFloatingEditor(IObjectInstance objectToEdit)
        {
            // A floating editor subscribes to fewer events than the docked one: it has no wave
            // audition, template link or nested floating-editor handler.
            var propertiesEditor = new PropertiesEditor.PropertiesEditor();
            propertiesEditor.AuditionSound += OnAuditionObject;
            propertiesEditor.StopSoundAudition += OnStopObjectAudition;
            propertiesEditor.OnWaveRefClick += PropertiesEditor_OnWaveRefClick;
            propertiesEditor.OnWaveBankRefClick += PropertiesEditor_OnWaveBankRefClick;
            propertiesEditor.OnObjectRefClick += OnFindObject;

            propertiesEditor.DockableContent.Title = "Properties - " + objectToEdit.Name;
            propertiesEditor.EditObject(objectToEdit);

            // Each call adds a new floating panel on the left; nothing keeps a reference to it.
            propertiesEditor.DockableContent.AddToLayout(dockManager, AnchorableShowStrategy.Left);
            propertiesEditor.DockableContent.Float();
        }

        /// <summary>
        /// Runs after Init and relies on the panels it created. Returns false only when the wave
        /// browser fails to initialise; the hierarchy viewers, asset manager and menus are then
        /// never set up. Splash-screen text is updated before each slow step.
        /// </summary>
        public bool LoadProject(rage.audProjectEntry project)
        {
            Title = "RAVE - " + Configuration.ProjectName;
            // Remote-control view requests reach the string overload of OnFindObject, which takes
            // a path, episode and type.
            RaveInstance.RemoteControl.OnViewObject += OnFindObject;

            // A new build manager is created on each load and given the wave browser; its save-all
            // request saves every bank manager.
            RaveInstance.BuildManager = new BuildManager.BuildManager(this.m_waveBrowser);
            RaveInstance.BuildManager.SaveAllBanks += OnSaveAllBanks;
            CreateReportMenu();

            frmSplashScreen.SetText("Loading project " + Configuration.ProjectName);

            this.m_waveBrowser.CreatePendingWaveLists();

            frmSplashScreen.SetText("Initializing wave browser");
            // On failure the method returns before the wave tree view's find event, slot
            // references, hierarchy viewers and asset manager are set up.
            if (!this.m_waveBrowser.Init())
            {
                return false;
            }

            ((ctrlWaveEditorTreeView)this.m_waveBrowser.GetEditorTreeView()).FindObject += this.OnFindObject;

            frmSplashScreen.SetText("Building wave slot references");
            ctrlWaveBrowser.BuildSlotRefs();

            this.categoriesMessageListener = new HierarchyBrowser.CategoriesBrowser.CategoriesMessageListener();
            RaveInstance.RemoteControl.AddRemoteMessageListener(this.categoriesMessageListener);

            // The per-type browsers and hierarchy viewers must exist before CreateWindowMenu,
            // which lists only the panels present in the layout at that moment.
            LoadHierarchyViewers();

            // The asset manager's events are hooked before its Init call.
            this.m_assetManager.BanksStatusChanged += AssetManager_OnBanksStatusChanged;
            this.m_assetManager.BankSelected += this.AssetManager_OnBankSelected;
            this.m_assetManager.BankStatusChangedStringList += AssetManager_OnBanksStatusChangedStringList;
            this.m_assetManager.ChangeListStatusChange += this.AssetManager_OnChangeListStatusChange;
            this.m_assetManager.ChangeListSubmitted += AssetManager_OnChangeListSubmitted;

            frmSplashScreen.SetText("Loading asset manager browser");
            this.m_assetManager.Init();

            frmSplashScreen.SetText("Loading wave browser");
            this.m_waveBrowser.LoadWaveLists(false);

            frmSplashScreen.SetText("Building menus");
            // CreateWindowMenu also rebuilds the Load Layout menu from the saved layout files.
            CreateWindowMenu();
            CreateSearchMenu();
            CreateBuildMenus();

            return true;
        }

        /// <summary>
        /// Runs the runtime-data fetch for the platform on a BackgroundWorker and shows an
        /// indeterminate busy form until it finishes. A second request is ignored while a form
        /// exists.
        /// </summary>
        public void OnGetLatest(string platform)
        {
            if (null != this.m_GetLatestBusyForm)
            {
                // form is active
                return;
            }

            // The completion handler is marshalled back to the UI thread, so it cannot clear the
            // busy form before this method has assigned it below.
            BackgroundWorker bg = new BackgroundWorker();
            bg.DoWork += this.w_DoWork;
            bg.RunWorkerCompleted += this.w_RunWorkerCompleted;
            bg.RunWorkerAsync(platform);
            this.m_GetLatestBusyForm = new frmBusy(false);
            this.m_GetLatestBusyForm.SetStatusText("Getting Latest");
            this.m_GetLatestBusyForm.SetUnknownDuration(true);
            this.m_GetLatestBusyForm.SetProgress(-1);
            this.m_GetLatestBusyForm.Show(this.WindowHandle);
        }
        #endregion

        #region Private Methods
        private static void AssetManager_OnBanksStatusChanged()
        {
            XmlBankManager.UpdateBanksStatus();
        }

        private static void AssetManager_OnBanksStatusChangedStringList(List<string> paths)
        {
            XmlBankManager.UpdateBanksStatus(paths);
        }

        /// <summary>
        /// Event handler for asking the RemoteControl to play a sound object
        /// </summary>
        /// <param name="sound"></param>
        private static void OnAuditionObject(IObjectInstance sound)
        {
            // A null sound is ignored. The name plays the sound, and the type and name are turned
            // into Hash keys to mark the object as being auditioned.
            if (null != sound)
            {
                RaveInstance.RemoteControl.PlaySound(sound.Name);
                RaveInstance.RemoteControl.StartAuditioningObject(new Hash { Value = sound.Type }.Key, new Hash { Value = sound.Name }.Key);
            }
        }

        /// <summary>
        /// Saves all the banks
        /// </summary>
        private static void OnSaveAllBanks()
        {
            try
            {
                // Save failures are reported through ErrorManager and not rethrown to the build
                // manager that raised the request.
                XmlBankManager.SaveAllBanks(RaveInstance.AllBankManagers);
            }
            catch (Exception e)
            {
                ErrorManager.HandleError(e, false);
            }
        }

        /// <summary>
        /// Event handler for asking the RemoteControl to stop auditioning.
        /// </summary>
        /// <param name="sound"></param>
        private static void OnStopObjectAudition(IObjectInstance sound)
        {
            // Playback stops even when no object is given; only the audition marker needs the
            // object's type and name hashes.
            RaveInstance.RemoteControl.StopSound();
            if (null != sound)
            {
                RaveInstance.RemoteControl.StopAuditioningObject(new Hash { Value = sound.Type }.Key, new Hash { Value = sound.Name }.Key);
            }
        }

        private static void mnuCloseAllBuildWindows_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            frmBuildOutput.CloseAllBuildWindows();
        }

        private void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
        {
            // Only the WindowsFormsHost focus-restore ArgumentException is ignored; every other
            // thread exception is shown in full.
            if (!this.FailureFromFocusedChild(e.Exception))
            {
                MessageBox.Show(e.Exception.ToString());
            }
        }

        /// <summary>
        /// Maps a selected bank file to its metadata type and shows it in that type's browser, or
        /// shows that type's hierarchy viewer. Example: ObjectXmlPath "C:\DATA\" plus DataPath
        /// "SOUNDS\" gives the prefix "C:\DATA\SOUNDS\", which matches "C:\DATA\SOUNDS\CORE.XML".
        /// </summary>
        private void AssetManager_OnBankSelected(string bankPath)
        {
            foreach (audMetadataFile mdFile in Configuration.MetadataFiles)
            {
                // Only the prefix is upper-cased, so the match succeeds only when bankPath is
                // already upper case.
                string metaPath = (Configuration.ObjectXmlPath + mdFile.DataPath).ToUpper();
                if (bankPath.StartsWith(metaPath))
                {
                    var type = mdFile.Type.ToUpper();
                    var bankManager = RaveInstance.AllBankManagers[type];
                    if (null != bankManager)
                    {
                        var bank = bankManager.FindObjectBank(bankPath);
                        if (null != bank &&
                            this.m_browsers.ContainsKey(type))
                        {
                            // A browser for the type takes priority; a hierarchy viewer is only
                            // shown and is not moved to the bank.
                            this.m_browsers[type].FindObjectBank(bank);
                        }
                        else if (null != bank &&
                            this.m_hierarchies.ContainsKey(type))
                        {
                            this.m_hierarchies[type].Show();
                        }
                    }
                    // The loop stops at the first metadata file whose path prefixes the bank, even
                    // when no bank is found there, so the order of MetadataFiles decides the type.
                    break;
                }
            }
        }

        private void AssetManager_OnChangeListStatusChange(string changeListNumber)
        {
            // Any status change of any changelist reloads the wave lists.
            this.m_waveBrowser.LoadWaveLists(true);
        }

        private void AssetManager_OnChangeListSubmitted(string pendingChangeListNumber, string submittedChangeListNumber)
        {
            IAssetManager assetManager = RaveInstance.AssetManager;

            // Dispatcher.Invoke is synchronous, so the file scan below runs only after the user
            // has answered the dialog.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    MessageBoxResult result =
                        MessageBox.Show(string.Format("Submitted Changelist: {0} \nCopy CL-Number to clipboard?", submittedChangeListNumber),
                                        "Submitted Changelist", MessageBoxButton.YesNo);
                    if (result == MessageBoxResult.Yes)
                    {
                        Clipboard.SetText(submittedChangeListNumber);
                    }
                });


            // Wave lists are reloaded when any submitted file lies under a build-info folder of an
            // active platform.
            IList<string> files = assetManager.GetChangeListFiles(submittedChangeListNumber, false);
            foreach (string file in files)
            {
                string depotPath = assetManager.GetDepotPath(file).ToUpper();
                foreach (rage.PlatformSetting platformSetting in Configuration.ActivePlatformSettings)
                {
                    //strip the nasty "..."
                    string bankXmlPath = assetManager.GetDepotPath(platformSetting.BuildInfo).ToUpper();
                    // Example: a depot path "//DEPOT/AUDIO/BUILD/..." becomes
                    // "//DEPOT/AUDIO/BUILD/", which then works as a prefix.
                    bankXmlPath = bankXmlPath.Replace("...", string.Empty);
                    if (depotPath.StartsWith(bankXmlPath))
                    {
                        this.m_waveBrowser.LoadWaveLists(true);
                        // Returns after the first match, so the wave lists reload at most once per
                        // submission.
                        return;
                    }
                }
            }
        }

        private void CreateBuildMenus()
        {
            // Only the metadata menu is cleared here; each type gets one item under Build Code and
            // one under Build Data, and both carry the audMetadataType in Tag for the click
            // handlers.
            this.metadataMenu.Items.Clear();

            MenuItem buildCodeMenu = new MenuItem();
            buildCodeMenu.Header = "Build Code";
            this.metadataMenu.Items.Add(buildCodeMenu);

            MenuItem buildDataMenu = new MenuItem();
            buildDataMenu.Header = "Build Data";
            this.metadataMenu.Items.Add(buildDataMenu);

            MenuItem item;
            foreach (audMetadataType mdType in Configuration.MetadataTypes)
            {
                item = new MenuItem();
                item.Header = mdType.Type;
                item.Tag = mdType;
                item.Click += this.MetadataBuildCode_Click;
                buildCodeMenu.Items.Add(item);

                item = new MenuItem();
                item.Header = mdType.Type;
                item.Tag = mdType;
                item.Click += this.MetadataBuildData_Click;
                buildDataMenu.Items.Add(item);
            }

            this.metadataMenu.Items.Add(new Separator());

            item = new MenuItem();
            item.Header = "Reload type definitions";
            item.Click += this.mnuLoadTypeDefs_Click;
            this.metadataMenu.Items.Add(item);

            item = new MenuItem();
            item.Header = "Close Build Windows";
            item.Click += mnuCloseAllBuildWindows_Click;
            this.metadataMenu.Items.Add(item);

            // The wave browser adds its own items to the wave and build menus first; the separator
            // and the build-set submenus follow them.
            this.m_waveBrowser.InitMainMenu(this.mnuWaveBrowser, this.buildMenu);
            this.buildMenu.Items.Add(new Separator());

            // Each build set gets a submenu with "All Platforms" plus one item per active,
            // build-enabled platform. mnuBatchBuild_Click passes the item header as the platform,
            // so the literal "All Platforms" is what reaches the build manager for that item.
            foreach (rage.audBuildSet buildSet in Configuration.BuildSets)
            {
                MenuItem subMenuItem = new MenuItem();
                subMenuItem.Header = "All Platforms";
                subMenuItem.Tag = buildSet;
                subMenuItem.Click += this.mnuBatchBuild_Click;

                MenuItem newMenuItem = new MenuItem();
                newMenuItem.Header = buildSet.Name;
                newMenuItem.Items.Add(subMenuItem);

                foreach (rage.PlatformSetting platformSetting in Configuration.ActivePlatformSettings)
                {
                    if (platformSetting.BuildEnabled)
                    {
                        subMenuItem = new MenuItem();
                        subMenuItem.Header = platformSetting.PlatformTag;
                        subMenuItem.Tag = buildSet;
                        subMenuItem.Click += this.mnuBatchBuild_Click;
                        newMenuItem.Items.Add(subMenuItem);
                    }
                }

                this.buildMenu.Items.Add(newMenuItem);
            }
        }

        private void CreateLoadLayoutMenu()
        {
            loadLayoutMenu.Items.Clear();
            // Files appear in the order GetFiles returns them, the same listing LoadLayout
            // indexes, so the Nth menu entry is the layout that Alt+N loads.
            var savedLayoutPath = LayoutStore.GetLayoutStorePath();
            // Create list of paths where a layout could be located. 
            var layoutPaths = new List<string> { savedLayoutPath };

            foreach (var path in layoutPaths)
            {
                if (System.IO.Directory.Exists(path))
                {
                    var di = new System.IO.DirectoryInfo(path);
                    var fi = di.GetFiles("*.xml");

                    MenuItem newMenuItem;
                    foreach (var file in fi)
                    {
                        newMenuItem = new MenuItem();
                        newMenuItem.Header = file.Name;
                        // The Tag holds the full file path that LoadLayout_Click restores and
                        // saves as the default.
                        newMenuItem.Tag = file.FullName;
                        newMenuItem.Click += this.LoadLayout_Click;
                        loadLayoutMenu.Items.Add(newMenuItem);
                    }
                }
            }
        }

        /// <summary>
        /// isInitialView is true when called from LoadHierarchyViewers, which docks and registers
        /// the browser, and false from the window menu, which opens an unregistered floating copy.
        /// A template browser is added only for initial views; for type "Sounds" it needs a bank
        /// manager keyed "SOUNDS_TEMPLATE".
        /// </summary>
        private void CreateMetadataBrowser(audMetadataType metadataType, bool isInitialView)
        {
            if (isInitialView && RaveInstance.AllBankManagers.ContainsKey(metadataType.Type.ToUpper() + "_TEMPLATE"))
            {
                var templateBrowser = new ctrlTemplateBrowser();
                templateBrowser.Init(RaveInstance.AllBankManagers[metadataType.Type.ToUpper() + "_TEMPLATE"], metadataType.TemplatePath, metadataType.Type.ToUpper(), RaveInstance.AllTypeDefinitions[metadataType.Type]);
                templateBrowser.TemplateSelected += this.TemplateBrowser_OnTemplateSelected;
                templateBrowser.ChangeListModified += OnChangeListModified;
                templateBrowser.FindObject += OnFindObject;
                templateBrowser.TemplateDeleted += this.OnTemplateDeleted;
                templateBrowser.Content.Title = metadataType.TypeNotUpper + " Templates";
                templateBrowser.Content.ContentId = metadataType.Type + "TemplateBrowser";
                this.LeftPane.Children.Add(templateBrowser.Content);
                templateBrowsers.Add(metadataType.Type, templateBrowser);
            }
            var browser = new ctrlObjectBrowser();
            // The browser's bank manager and type definitions are looked up by the type name as
            // configured, without upper-casing.
            browser.Init(metadataType.Type, metadataType.DataPath, RaveInstance.AllBankManagers[metadataType.Type], RaveInstance.AllTypeDefinitions[metadataType.Type]);
            browser.CanAudition = metadataType.CanAudition;
            browser.AllowMultiCheckout = metadataType.AllowMultiCheckout;
            browser.CanViewHierarchy = metadataType.CanViewHeirarchy;
            browser.ChangelistModified += this.OnChangeListModified;
            browser.AuditionSound += OnAuditionObject;
            browser.StopSoundAudition += OnStopObjectAudition;
            browser.DeleteObject += this.OnDeleteObject;

            if (browser.CanViewHierarchy)
            {
                //we want heirarchy viewer to sync to browse via roll over changes on the browser
                browser.OnSoundSelect += this.browser_OnObjectSelect;
            }
            else
            {
                // ... or we want to init the properties editor NOT update the heirarchy editor
                browser.OnSoundSelect += this.browser_OnSoundSelect_No_Heirarchy;
            }

            browser.Content.Title = metadataType.TypeNotUpper + " Browser";
            // Only initial views get a ContentId and a place in m_browsers, so saved layouts and
            // find or report handlers cover only them.
            if (isInitialView)
            {
                browser.Content.ContentId = metadataType.TypeNotUpper + "Browser";
                this.m_browsers.Add(metadataType.Type, browser);
                this.LeftPane.Children.Add(browser.Content);
            }
            else
            {
                browser.Content.AddToLayout(dockManager, AnchorableShowStrategy.Left);
                browser.Content.Float();
            }
        }

        /// <summary>
        /// Builds the Reports menu from plugin names split on '.', so "Audio.Sounds.Usage" becomes
        /// Audio &gt; Sounds &gt; Usage. Existing items are matched case-insensitively, while new
        /// items keep the original case. With no plugin manager, no menu is built, not even the
        /// SoundSet Report item.
        /// </summary>
        private void CreateReportMenu()
        {
            if (null == RaveInstance.PluginManager)
            {
                return;
            }

            foreach (IRAVEReportPlugin plugin in RaveInstance.PluginManager.ReportPlugins)
            {
                string pluginName = plugin.GetName();
                string[] nameParts = pluginName.Split('.');
                MenuItem currentMenu = this.reportsMenu;
                for (int i = 0; i < nameParts.Length; i++)
                {
                    string reportName = nameParts[i].ToLower();
                    bool foundMenu = false;

                    foreach (MenuItem item in currentMenu.Items)
                    {
                        if (((string)item.Header).ToLower().Equals(reportName))
                        {
                            // When the last part matches an existing leaf item, two plugins claim
                            // the same entry. This plugin gets no menu; the later plugins and the
                            // SoundSet Report item still do.
                            if (!item.HasItems && i == nameParts.Length - 1)
                            {
                                ErrorManager.HandleError("Duplicate report name detected - unable to create menu: " + pluginName, false);                                
                                goto NextPlugin;
                            }

                            // An existing item matched on a non-final part becomes the parent for
                            // the next part; when the final part names an existing submenu, that
                            // submenu itself becomes the report's clickable item.
                            currentMenu = item; 
                            foundMenu = true;
                            break;
                        }
                    }

                    if (!foundMenu)
                    {
                        var newMenu = new MenuItem { Header = nameParts[i] };
                        currentMenu.Items.Add(newMenu);
                        currentMenu = newMenu;
                    }
                }
                
                // The item reached by the last part runs the report, and its Tag stores the full
                // plugin name that Report_Click looks up.
                currentMenu.Click += this.Report_Click;
                currentMenu.Tag = pluginName;
            NextPlugin:;
            }

            // The SoundSet Report item is always appended after the plugin entries.
            var soundSetReport = new MenuItem {Header = "SoundSet Report"};
            soundSetReport.Click += SoundSetReportMenuItem_Click;
            this.reportsMenu.Items.Add(soundSetReport);
        }

        /// <summary>
        /// Needs an m_browsers entry keyed exactly "SOUNDS" and a "SCRIPT_TRIGGERED" node in its
        /// tree. It collects every SoundSet below that node and writes an HTML report to the temp
        /// folder.
        /// </summary>
        private void SoundSetReportMenuItem_Click(object sender, RoutedEventArgs e)
        {
            ctrlObjectBrowser browser = m_browsers["SOUNDS"];
            TreeNode parent = ctrlObjectBrowser.FindTreeNode(browser.GetTreeView(), "SCRIPT_TRIGGERED");
            if (null == parent)
            {
                ErrorManager.HandleInfo("Failed to get sound SCRIPT_TRIGGERED node - unable to generate report", false);
                return;
            }

            IList<IObjectInstance> soundSetList = this.SoundSetReportHelper(parent);
            string arg = Path.Combine(Path.GetTempPath(), "sound_set_report.html");
            SoundSetReport report = new SoundSetReport(arg, soundSetList);
            report.SaveReport();
            MessageBox.Show("Report saved to " + arg, "Success", MessageBoxButton.OK);
        }

        /// <summary>
        /// Depth-first walk: a SoundSet is added before anything found under it, and the walk still
        /// goes into SoundSet nodes, so nested SoundSets are collected too. The type name check is
        /// case-sensitive.
        /// </summary>
        private IList<IObjectInstance> SoundSetReportHelper(TreeNode root)
        {
            List<IObjectInstance> soundSetList = new List<IObjectInstance>();
            foreach (TreeNode node in root.Nodes)
            {
                Rave.ObjectBrowser.Infrastructure.Nodes.SoundNode soundNode = node as Rave.ObjectBrowser.Infrastructure.Nodes.SoundNode;
                if (null != soundNode)
                {
                    if (soundNode.ObjectInstance.TypeName.Equals("SoundSet"))
                    {
                        soundSetList.Add(soundNode.ObjectInstance);
                    }
                }
                soundSetList.AddRange(SoundSetReportHelper(node));
            }
            return soundSetList;
        }

        /// <summary>
        /// Each item's header, the type name as configured, is later passed to frmSearch as both
        /// the type and the title.
        /// </summary>
        private void CreateSearchMenu()
        {
            foreach (audMetadataType mdType in Configuration.MetadataTypes)
            {
                var item = new MenuItem();
                item.Header = mdType.TypeNotUpper;
                item.Click += this.SearchObjects_Click;
                this.FindObjectsMenu.Items.Add(item);
            }
        }

        /// <summary>
        ///  Gets the menu of the panes layout
        /// </summary>
        private void CreateWindowMenu()
        {
            // Lists every anchorable panel in the layout at the time of the call. For Windows
            // Forms hosted panels, the hosted control is stored in Tag, because selectBrowser
            // compares against the control, not the host.
            CreateLoadLayoutMenu(); 
            this.showMenu.Items.Clear();
            
            foreach (LayoutAnchorablePane pane in dockManager.Layout.Descendents().OfType<LayoutAnchorablePane>())
            {
                foreach (LayoutAnchorable anchorableContent in pane.Descendents().OfType<LayoutAnchorable>())
                {
                    object content = anchorableContent.Content;
                    if (content is WindowsFormsHost)
                        content = ((WindowsFormsHost)content).Child;
                    var item = new MenuItem();
                    item.Header = anchorableContent.Title;
                    item.Tag = content;
                    item.Click += this.showMenuItem_Click;
                    this.showMenu.Items.Add(item);
                }
            }

            foreach (audMetadataType mdType in Configuration.MetadataTypes)
            {
                var item = new MenuItem();
                item.Header = mdType.TypeNotUpper;
                item.Tag = mdType;
                item.Click += this.createBrowserItem_Click;
                this.createBrowserMenu.Items.Add(item);
            }
        }

        /// <summary>
        /// Matches only an ArgumentException raised from System.Windows.Forms whose stack trace
        /// passes through WindowsFormsHost.RestoreFocusedChild, using an ordinal substring search.
        /// </summary>
        private bool FailureFromFocusedChild(Exception e)
        {
            string stackTrace = e.StackTrace;
            return e is ArgumentException && e.Source == "System.Windows.Forms" && stackTrace.IndexOf("System.Windows.Forms.Integration.WindowsFormsHost.RestoreFocusedChild", StringComparison.Ordinal) >= 0;
        }

        private void FindSpeechWaves_Click(object sender, RoutedEventArgs e)
        {
            var waveSearch = new frmSpeechWaveSearch(this.m_waveBrowser);
            // The search form is modeless, with this window as its owner.
            waveSearch.Show(this.WindowHandle);
        }

        private void FindWaves_Click(object sender, RoutedEventArgs e)
        {
            var waveSearch = new frmWaveSearch(this.m_waveBrowser);
            waveSearch.Show(this.WindowHandle);
        }

        /// <summary>
        /// An object got selected in the hierarchy browser - check whether it could be edited 
        /// in the properties editor and initializa it if it's possible
        /// </summary>
        /// <param name="node"></param>
        private void HierarchyBrowserNodeSelected(Rave.HierarchyBrowser.Infrastructure.Nodes.HierarchyNode node)
        {
            // Reference nodes are checked before plain object nodes. An object notifies the
            // application whatever the AutoUpdate setting. A template node is edited only when its
            // proxy's type equals its template bank's type; otherwise the editor is cleared.
            var objectNode = node as Rave.HierarchyBrowser.Infrastructure.Nodes.ObjectNode;
            var refNode = node as Rave.HierarchyBrowser.Infrastructure.Nodes.ObjectRefNode;
            var templateNode = node as Rave.HierarchyBrowser.Infrastructure.Nodes.TemplateNode;
            IObjectInstance instance = null;

            if (null != refNode)
            {
                instance = refNode.ObjectInstance;
            }
            else if (null != objectNode)
            {
                instance = objectNode.ObjectInstance;
            }

            if (null != instance)
            {
                App.Instance.OnObjectSelect(instance);
                if (this.m_propertiesEditor.AutoUpdate)
                {
                    this.m_propertiesEditor.EditObject(instance);
                }
            }
            else if (templateNode != null && this.m_propertiesEditor.AutoUpdate)
            {
                if (templateNode.ProxyObject.Type == templateNode.ProxyObject.Template.TemplateBank.Type)
                {
                    this.m_propertiesEditor.EditObject(templateNode.ProxyObject);
                }
                else
                {
                    this.m_propertiesEditor.Reset();
                }
            }
        }

        private void InitCommands()
        {
            // Add current set of layout commands
            LoadLayout1Command.InputGestures.Add(new KeyGesture(Key.D1, System.Windows.Input.ModifierKeys.Alt));
            LoadLayout2Command.InputGestures.Add(new KeyGesture(Key.D2, System.Windows.Input.ModifierKeys.Alt));
            LoadLayout3Command.InputGestures.Add(new KeyGesture(Key.D3, System.Windows.Input.ModifierKeys.Alt));
            LoadLayout4Command.InputGestures.Add(new KeyGesture(Key.D4, System.Windows.Input.ModifierKeys.Alt));
            LoadLayout5Command.InputGestures.Add(new KeyGesture(Key.D5, System.Windows.Input.ModifierKeys.Alt));
            LoadLayout6Command.InputGestures.Add(new KeyGesture(Key.D6, System.Windows.Input.ModifierKeys.Alt));
            LoadLayout7Command.InputGestures.Add(new KeyGesture(Key.D7, System.Windows.Input.ModifierKeys.Alt));
            LoadLayout8Command.InputGestures.Add(new KeyGesture(Key.D8, System.Windows.Input.ModifierKeys.Alt));
            LoadLayout9Command.InputGestures.Add(new KeyGesture(Key.D9, System.Windows.Input.ModifierKeys.Alt));
            // D0 maps to the tenth layout, matching LoadLayout10Command_Executed.
            LoadLayout10Command.InputGestures.Add(new KeyGesture(Key.D0, System.Windows.Input.ModifierKeys.Alt));

            ShowSaveDialogCommand.InputGestures.Add(new KeyGesture(Key.S, System.Windows.Input.ModifierKeys.Control | System.Windows.Input.ModifierKeys.Shift));
        }

        /// <summary>
        /// Types with UseHeirarchy get a docked hierarchy viewer that shows the "BASE" object when
        /// one exists; the others get an object browser. The "CATEGORIES" type, compared
        /// case-insensitively, gets both, plus name sorting and the editor plugins, while other
        /// viewers get an empty plugin list.
        /// </summary>
        private void LoadHierarchyViewers()
        {
            foreach (audMetadataType metadataType in Configuration.MetadataTypes)
            {
                if (metadataType.UseHeirarchy)
                {
                    var isCategory = metadataType.Type.ToUpper() == "CATEGORIES";
                    var hierarchyBrowser = new HierarchyBrowser.HierarchyBrowser {SortTree = true};
                    if (isCategory)
                    {
                        hierarchyBrowser.Mode = Rave.HierarchyBrowser.Infrastructure.Enums.HierarchyBrowserModes.SortName;
                        CreateMetadataBrowser(metadataType, true);
                    }
                    var plugins = null != RaveInstance.PluginManager && isCategory ? RaveInstance.PluginManager.EditorPlugins : new List<IRAVEEditorPlugin>();

                    hierarchyBrowser.Init(plugins, metadataType.Type + " Viewer");
                    hierarchyBrowser.ShouldExpandAll = true;
                    hierarchyBrowser.CanLocalCheckOut = true;
                    hierarchyBrowser.CanCheckInOut = true;
                    hierarchyBrowser.CanDelete = true;
                    hierarchyBrowser.NodeSelected += this.HierarchyBrowserNodeSelected;
                    hierarchyBrowser.ChangeListModified += this.OnChangeListModified;
                    hierarchyBrowser.Content.Title = metadataType.TypeNotUpper;
                    hierarchyBrowser.Content.ContentId = metadataType.TypeNotUpper + "View";
                    m_hierarchies.Add(metadataType.Type, hierarchyBrowser);
                    this.LeftPane.Children.Add(hierarchyBrowser.Content);

                    ObjectLookupId ids = new ObjectLookupId(metadataType.Type, "BASE");
                    // The lookup table for the type is indexed directly, and the hierarchy is
                    // shown only when a "BASE" entry exists in it.
                    if (RaveInstance.ObjectLookupTables[ids].ContainsKey("BASE"))
                    {
                        hierarchyBrowser.ShowHierarchy(RaveInstance.ObjectLookupTables[ids]["BASE"]);
                    }
                }
                else
                {
                    CreateMetadataBrowser(metadataType, true);
                }
            }

            frmSplashScreen.SetText("Initializing object hierarchy viewer");
            // The shared viewer was created and initialised in Init; this second Init runs once
            // the project data exists and comes before its navigation, audition and editing
            // options are enabled.
            this.m_hierarchyBrowser.Init("Hierarchy Viewer");
            this.m_hierarchyBrowser.ShouldAppendType = true;
            this.m_hierarchyBrowser.CanNavigate = true;
            this.m_hierarchyBrowser.CanMakeLocal = true;
            this.m_hierarchyBrowser.CanInsertWrapper = true;
            this.m_hierarchyBrowser.CanAudition = true;
            this.m_hierarchyBrowser.CanRemoveReference = true;
            this.m_hierarchyBrowser.CanFindInBrowser = true;
            this.m_hierarchyBrowser.NodeSelected += this.HierarchyBrowserNodeSelected;
        }

        /// <summary>
        /// commandId is 1-based: Alt+3 gives index 2, the third xml file in the layout store. With
        /// fewer files nothing happens. Unlike a menu pick, this does not change the default
        /// layout.
        /// </summary>
        private void LoadLayout(int commandId)
        {
            var commandIndex = commandId - 1;
            var layoutLocalpath = LayoutStore.GetLayoutStorePath();
            var savedLayoutsDI = new System.IO.DirectoryInfo(layoutLocalpath);
            var savedLayoutsFiles = savedLayoutsDI.GetFiles("*.xml");
            if (savedLayoutsFiles.Count() > commandIndex)
            {
                var layoutPath = savedLayoutsFiles[commandIndex].FullName;
                if (System.IO.File.Exists(layoutPath))
                {
                    restoreLayout(layoutPath);
                }
            }
        }

        private void LoadLayout10Command_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            LoadLayout(10);
        }

        private void LoadLayout1Command_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            LoadLayout(1);
        }

        private void LoadLayout2Command_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            LoadLayout(2);
        }

        private void LoadLayout3Command_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            LoadLayout(3);
        }

        private void LoadLayout4Command_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            LoadLayout(4);
        }

        private void LoadLayout5Command_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            LoadLayout(5);
        }

        private void LoadLayout6Command_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            LoadLayout(6);
        }

        private void LoadLayout7Command_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            LoadLayout(7);
        }

        private void LoadLayout8Command_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            LoadLayout(8);
        }

        private void LoadLayout9Command_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            LoadLayout(9);
        }

        private void LoadLayout_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The Tag set in CreateLoadLayoutMenu holds the full file path.
            var s = sender as MenuItem;
            var file = s.Tag as string;
            if (System.IO.File.Exists(file))
            {
                restoreLayout(file);
                // The chosen file is remembered as the default that Window_ContentRendered
                // restores at the next start.
                LayoutStore.SaveDefaultLayout(file);
            }
        }

        /// <summary>
        /// Any error while reading or applying the layout is reported by a message box and not
        /// propagated.
        /// </summary>
        private void restoreLayout(string path)
        {
            try
            {
                var layoutSerializer = new XmlLayoutSerializer(dockManager);
                using (var fileStream = new StreamReader(path))
                {
                    layoutSerializer.Deserialize(fileStream);
                }
            }
            catch (Exception)
            {
                MessageBox.Show("Layout could not be loaded", "Error", MessageBoxButton.OK);
            }
        }

        private void MetadataBuildCode_Click(object sender, RoutedEventArgs e)
        {
            var menuItem = sender as MenuItem;
            var metadataType = menuItem.Tag as rage.audMetadataType;

            // The asset manager view is refreshed right after the build call.
            RaveInstance.BuildManager.Build(MetadataBuildType.CodeGen, metadataType);
            this.m_assetManager.RefreshView();
        }

        private void MetadataBuildData_Click(object sender, RoutedEventArgs e)
        {
            var menuItem = sender as MenuItem;
            var metadataType = menuItem.Tag as rage.audMetadataType;

            RaveInstance.BuildManager.Build(MetadataBuildType.Data, metadataType);
            this.m_assetManager.RefreshView();
        }

        /// <summary>
        /// Both views reload after any checkout or changelist change raised by the browsers,
        /// hierarchies or wave browser.
        /// </summary>
        private void OnChangeListModified()
        {
            this.m_assetManager.RefreshView();
            this.m_propertiesEditor.RefreshView();
        }

        /// <summary>
        /// The shared hierarchy viewer drops the deleted object, and the properties editor is
        /// cleared in case it was showing it.
        /// </summary>
        private void OnDeleteObject(IObjectInstance objectInstance)
        {
            this.m_hierarchyBrowser.DeleteObjectInstance(objectInstance);
            this.m_propertiesEditor.Reset();
        }

        private void OnTemplateDeleted(Rave.Types.Infrastructure.Interfaces.Objects.Templates.ITemplate template)
        {
            m_hierarchyBrowser.DeleteTemplate(template);
            m_propertiesEditor.Reset();
        }

        /// <summary>
        /// Uses the object's Type as the key without upper-casing. A registered browser wins over a
        /// hierarchy viewer; if the type has neither, nothing happens.
        /// </summary>
        private void OnFindObject(IObjectInstance objectInstance)
        {
            if (null == objectInstance)
            {
                return;
            }

            if (m_browsers.ContainsKey(objectInstance.Type))
            {
                selectBrowser(m_browsers[objectInstance.Type]);
                m_browsers[objectInstance.Type].FindObject(objectInstance);
            }
            else if (m_hierarchies.ContainsKey(objectInstance.Type))
            {
                selectBrowser(m_hierarchies[objectInstance.Type]);
                m_hierarchies[objectInstance.Type].ShowNode(objectInstance);
            }
        }

        /// <summary>
        /// Dictionary lookups upper-case the type, but the wave cases compare it exactly. Example
        /// for "Waves": path "Bank\Folder\Hit.wav" gives nodePath "Bank\Folder" (the name and its
        /// separator are removed) and waveName "Hit".
        /// </summary>
        public void OnFindObject(string path, string episode, string type)
        {
            if (string.IsNullOrEmpty(path) && string.IsNullOrEmpty(type))
            {
                return;
            }

            if (m_browsers.ContainsKey(type.ToUpper()))
            {
                selectBrowser(m_browsers[type.ToUpper()]);
                m_browsers[type.ToUpper()].FindObject(path, episode);
            }
            else if (m_hierarchies.ContainsKey(type.ToUpper()))
            {
                selectBrowser(m_hierarchies[type.ToUpper()]);
                m_hierarchies[type.ToUpper()].ShowNode(ObjectInstance.GetObjectMatchingName(path));
            }
            else
            {
                if (type == "Waves")
                {
                    selectBrowser(m_waveBrowser);
                    // Subtracting the file name length plus one removes both the file name and the
                    // separator before it.
                    string nodePath = path.Substring(0, path.Length - Path.GetFileName(path).Length - 1);
                    string waveName = Path.GetFileNameWithoutExtension(path);
                    m_waveBrowser.GetEditorTreeView().SelectNode(nodePath, waveName);
                }
                else if (type == "WaveFolders")
                {
                    selectBrowser(m_waveBrowser);
                    string nodePath = path.Substring(0, path.Length - Path.GetFileName(path).Length - 1);
                    m_waveBrowser.GetEditorTreeView().SelectNode(nodePath, null);
                }
                else if (type == "Banks")
                {
                    selectBrowser(m_waveBrowser);
                    // For banks the path itself is the node, with no wave selected.
                    m_waveBrowser.GetEditorTreeView().SelectNode(path, null);
                }
            }

        }

        /// <summary>
        /// Template-proxy nodes in the hierarchy viewer are resolved to their template and handled
        /// by OnFindTemplate.
        /// </summary>
        private void OnFindTemplateFromProxy(Rave.Types.Infrastructure.Interfaces.Objects.Templates.ITemplateProxyObject proxyObject)
        {
            if (null == proxyObject)
            {
                return;
            }
            OnFindTemplate(proxyObject.Template);
        }

        private void OnFindTemplate(Rave.Types.Infrastructure.Interfaces.Objects.Templates.ITemplate template)
        {
            if (null == template)
            {
                return;
            }

            // A template whose bank type has no template browser is ignored.
            if (templateBrowsers.ContainsKey(template.TemplateBank.Type))
            {
                templateBrowsers[template.TemplateBank.Type].FindTemplate(template);
            }
        }

        private void m_propertiesEditor_OnCreateFloatingEditorClick(IObjectInstance obj)
        {
            CreateFloatingEditor(obj); 
        }

        /// <summary>
        /// This needs to get called when closing the application either by exiting gracefully or 
        /// by a killswitch.
        /// </summary>
        /// <returns>True if we can exit the app, false if not.</returns>
        private bool PromptForSave()
        {
            // If we want to save and save was successful or we didn't want to check in. Returns false if error or we want to stay in Rave.
            var success = XmlBankManager.PromptOnExit(RaveInstance.AllBankManagers, true);
            // Refresh so the App pane up top reflects the saving/checking in of banks.
            this.m_assetManager.RefreshView();

            // False makes Window_Closing cancel the close.
            return success;
        }

        private void PropertiesEditor_OnWaveBankRefClick(string bank)
        {
            // A bank link selects the bank node itself, as a wave link with no wave name.
            this.PropertiesEditor_OnWaveRefClick(bank, null);
        }

        private void PropertiesEditor_OnWaveRefAudition(string bank, string wave)
        {
            this.m_waveBrowser.GetEditorTreeView().AuditionWave(bank, wave);
        }

        private void PropertiesEditor_OnWaveRefClick(string bank, string wave)
        {
            selectBrowser(this.m_waveBrowser);
            this.m_waveBrowser.GetEditorTreeView().SelectNode(bank, wave);
        }

        /// <summary>
        /// Finds the plugin whose name equals the item's Tag. It passes the wave browser and a new
        /// dictionary holding the registered object browsers as IObjectBrowser, and shows any
        /// exception message. Only the first matching plugin runs.
        /// </summary>
        private void Report_Click(object sender, RoutedEventArgs e)
        {
            string pluginName = ((MenuItem)sender).Tag.ToString();
            foreach (IRAVEReportPlugin plugin in RaveInstance.PluginManager.ReportPlugins)
            {
                if (plugin.GetName() == pluginName)
                {
                    try
                    {
                        var browserObjects = new Dictionary<string, Rave.ObjectBrowser.Infrastructure.Interfaces.IObjectBrowser>();
                        foreach (var objectBrowser in m_browsers)
                        {
                            browserObjects.Add(objectBrowser.Key, objectBrowser.Value);
                        }

                        plugin.DisplayResults(m_waveBrowser, browserObjects);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message, "Error running the report");
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Writes the current dock layout to "&lt;name&gt;.xml" in the layout store; StreamWriter
        /// overwrites an existing file with that name. A blank name saves nothing, and the Load
        /// Layout menu is rebuilt in either case.
        /// </summary>
        private void SaveLayout_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var result = frmSimpleInput.GetInput(null, "Please enter a name for the layout", true);
            if (result.HasBeenCancelled)
                return;

            var layoutName = result.data;
            if (!string.IsNullOrEmpty(layoutName))
            {
                var layoutPath = string.Format(@"{0}\{1}.xml", LayoutStore.GetLayoutStorePath(), layoutName);
                var layoutSerializer = new XmlLayoutSerializer(dockManager);
                using (var fileStream = new StreamWriter(layoutPath))
                {
                    layoutSerializer.Serialize(fileStream);
                }
            }
            CreateLoadLayoutMenu();
        }

        /// <summary>
        /// Saves only checked-out banks that are dirty. Each failure is reported separately and
        /// does not stop the loop, and the count message appears only when at least one bank saved.
        /// </summary>
        private void Save_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            var checkedOutBanks = RaveInstance.CheckedOutBanks;
            var numChanged = 0;
            foreach (var bank in checkedOutBanks)
            {
                if (bank.IsDirty)
                {
                    if (!bank.Save(false))
                    {
                        ErrorManager.HandleError("Failed to save bank: " + bank.Name, false);
                    }
                    else
                    {
                        ++numChanged;
                    }
                }
            }
            if (numChanged > 0)
            {
                System.Windows.MessageBox.Show("Saved changes to " + numChanged + " bank(s)");
            }
        }

        private void SaveCheckInProject_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Passes false where PromptForSave passes true; the window stays open whatever the
            // result.
            XmlBankManager.PromptOnExit(RaveInstance.AllBankManagers, false);
            this.m_assetManager.RefreshView();
        }

        private void ShowSaveDialog_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            XmlBankManager.PromptOnExit(RaveInstance.AllBankManagers, false);
            this.m_assetManager.RefreshView();
        }

        private void SearchObjects_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var menuItem = sender as MenuItem;

            // The menu header, the type name, is used as both the search type and the form title.
            var frmSearch = new frmSearch(menuItem.Header.ToString(), menuItem.Header.ToString(), null);
            frmSearch.FindObject += OnFindObject;
            frmSearch.Show(this.WindowHandle);
        }

        /// <summary>
        /// The shared hierarchy viewer shows the template itself, while the properties editor edits
        /// the template's Parent.
        /// </summary>
        private void TemplateBrowser_OnTemplateSelected(Rave.Types.Infrastructure.Interfaces.Objects.Templates.ITemplate template)
        {
            if (this.m_hierarchyBrowser.AutoUpdate)
            {
                this.m_hierarchyBrowser.ShowHierarchy(template);
            }
            if (this.m_propertiesEditor.AutoUpdate)
            {
                this.m_propertiesEditor.EditObject(template.Parent);
            }

        }

        /// <summary>
        /// Order matters: banks are offered for saving first, then the wave browser may veto, and
        /// only then are panels disposed and the process killed. Either refusal cancels the close.
        /// An exception is reported without setting Cancel, so the window still closes.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                if (!PromptForSave()) { e.Cancel = true; return; }

                if (!this.m_waveBrowser.OnClose()) { e.Cancel = true; return; }

                this.m_waveBrowser.Dispose();
                this.m_hierarchyBrowser.Dispose();

                // We only want to do this when we close the app gracefully as the killswitch calls this function too
                Process.GetCurrentProcess().Kill();
            }
            catch (Exception ex)
            {
                ErrorManager.HandleError(ex, false);
            }
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Runs after the window first renders, when the panes exist for the saved default
            // layout to rearrange.
            var defaultLayout = LayoutStore.GetDefaultLayout();
            if (defaultLayout != null && System.IO.File.Exists(defaultLayout))
            {
                restoreLayout(defaultLayout);
            }
        }
        
        /// <summary>
        /// Used by browsers whose type can view hierarchies: the selection goes to the application,
        /// the shared hierarchy viewer and the properties editor, each viewer only when its
        /// AutoUpdate is on.
        /// </summary>
        private void browser_OnObjectSelect(IObjectInstance objectInstance)
        {
            App.Instance.OnObjectSelect(objectInstance);
            if (this.m_hierarchyBrowser.AutoUpdate)
            {
                this.m_hierarchyBrowser.ShowHierarchy(objectInstance);
            }
            if (this.m_propertiesEditor.AutoUpdate)
            {
                this.m_propertiesEditor.EditObject(objectInstance);
            }
        }

        private void browser_OnSoundSelect_No_Heirarchy(IObjectInstance objectInstance)
        {
            App.Instance.OnObjectSelect(objectInstance);
            if (this.m_propertiesEditor.AutoUpdate)
            {
                this.m_propertiesEditor.EditObject(objectInstance);
            }
        }

        private void createBrowserItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var menuItem = sender as MenuItem;
            if (null != menuItem)
            {
                var metadataType = menuItem.Tag as audMetadataType;
                if (null != metadataType)
                {
                    // Opens another, floating browser for the type; it is not registered, so it is
                    // never the target of find requests.
                    CreateMetadataBrowser(metadataType, false);
                }
            }
        }

        private void mnuBatchBuild_Click(object sender, RoutedEventArgs e)
        {
            var menuItem = sender as MenuItem;
            // The header is either a platform tag or the literal "All Platforms".
            string platform = menuItem.Header.ToString();
            var set = menuItem.Tag as rage.audBuildSet;
            RaveInstance.BuildManager.Build(set, platform, null);
            this.m_assetManager.RefreshView();
        }

        private void mnuEditClipboard_Click(object sender, RoutedEventArgs e)
        {
            if (null != TypeUtils.ObjectClipboard)
            {
                var clipboardEditor = new frmClipboardEditor();
                // The clipboard editor is shown only when Init accepts the current object
                // clipboard.
                if (clipboardEditor.Init(TypeUtils.ObjectClipboard))
                {
                    clipboardEditor.Show(this.WindowHandle);
                }
            }
        }

        private void mnuFileExit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void mnuHelpAbout_Click(object sender, RoutedEventArgs e)
        {
            frmAbout about = new frmAbout() { Opacity = 1.0 };
            // Shown modally, owned by this window.
            about.ShowDialog(this.WindowHandle);
        }

        private void mnuLoadTypeDefs_Click(object sender, RoutedEventArgs e)
        {
            // Type definitions are reloaded first, so the editor redraws with the new definitions.
            App.Instance.LoadTypeDefinitions();
            this.m_propertiesEditor.UpdateDisplay();
        }

        private void mnuReconnect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RaveInstance.AssetManager.Reconnect();
                ErrorManager.HandleInfo("Reconnect Successful", false);
            }
            catch (Exception ex)
            {
                ErrorManager.HandleError(ex, false);
            }
        }

        private void showMenuItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var menuItem = sender as MenuItem;
            if (null != menuItem)
            {
                // The Tag is the panel content stored by CreateWindowMenu.
                var found = selectBrowser(menuItem.Tag);
                if (!found)
                {
                    ErrorManager.HandleInfo("Browser not found in dockManager", false);
                }
            }
        }

        /// <summary>
        /// Brings the panel whose content is the given object into view, comparing by reference. It
        /// searches docked panes (hidden anchorables are unioned into each pane's list), then
        /// floating windows. As a last resort it reads the object's "Content" property and re-adds
        /// that anchorable as a floating panel. Returns false if none of these apply.
        /// </summary>
        private bool selectBrowser(object browser)
        {
            foreach (var pane in dockManager.Layout.Descendents().OfType<LayoutAnchorablePane>())
            {
                foreach (var element in pane.Descendents().OfType<LayoutAnchorable>().Union(dockManager.Layout.Hidden))
                {
                    var content = element.Content;
                    // Windows Forms panels sit inside a WindowsFormsHost, so the hosted child is
                    // compared, matching what CreateWindowMenu stores.
                    if (element.Content is WindowsFormsHost)
                        content = ((WindowsFormsHost)element.Content).Child;

                    if (content == browser)
                    {
                        element.Show();
                        element.IsSelected = true;
                        return true;
                    }
                }
            }

            foreach (var floatingWindow in dockManager.FloatingWindows)
            {
                var content = floatingWindow.Content;
                if (floatingWindow.Content is WindowsFormsHost)
                    content = ((WindowsFormsHost)floatingWindow.Content).Child;
                if (content == browser)
                {
                    floatingWindow.Show();
                    floatingWindow.Activate();
                    return true;
                }
            }

            var contentProperty =
                browser.GetType().GetProperties().First(p => p.Name == "Content");

            if (contentProperty != null)
            {
                var presenter =
                    contentProperty.GetValue(browser, null) as LayoutAnchorable;
                if (null != presenter)
                {
                    var newGroup = new LayoutAnchorGroup();
                    // Detaching from its old parent comes before adding the panel back to the
                    // layout and floating it.
                    presenter.Parent = null;
                    presenter.AddToLayout(dockManager, AnchorableShowStrategy.Right | AnchorableShowStrategy.Top);
                    dockManager.Layout.RightSide.Children.Add(newGroup);
                    presenter.Float();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Runs on the worker thread; the message from GetLatestRuntimeData is reported as info on
        /// success and as an error on failure.
        /// </summary>
        private void w_DoWork(object sender, DoWorkEventArgs e)
        {
            string platform = e.Argument as string;
            string message;
            if (App.GetLatestRuntimeData(platform, out message))
            {
                ErrorManager.HandleInfo(message, false);
            }
            else
            {
                ErrorManager.HandleError(message, false);
            }
        }

        private void w_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs back on the UI thread; clearing the field lets the next get-latest request
            // start.
            this.m_GetLatestBusyForm.Close();
            this.m_GetLatestBusyForm = null;
        }

        /// <summary>
        /// Anchor group on the layout's right side that holds search results made when no docked
        /// results panel existed; later searches reuse it while it is still in the layout.
        /// </summary>
        Xceed.Wpf.AvalonDock.Layout.LayoutAnchorGroup SearchLayoutAnchor = new LayoutAnchorGroup();
        /// <summary>
        /// Invoke super text search
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SearchTextBox_OnSearch(object sender, RoutedEventArgs e)
        {
            SearchResults sr = null;
            if (dockManager.Layout.RightSide.Children.Contains(SearchLayoutAnchor))
            {
                sr = new SearchResults(e as SearchEventArgs);
                sr.Content.AddToLayout(dockManager, AnchorableShowStrategy.Right | AnchorableShowStrategy.Top);
                // Removing from the end keeps the indexes still to be visited valid while children
                // are removed.
                for (int i = SearchLayoutAnchor.ChildrenCount - 1; i >= 0; i--)
                {
                    if (SearchLayoutAnchor.ChildrenCount > i)
                    {
                        var old = ((LayoutContent)(SearchLayoutAnchor.Children[i])).Content as SearchResults;
                        if (null != old &&
                            null != old.ViewModel)
                        {
                            old.ViewModel.Dispose();
                        }
                        SearchLayoutAnchor.RemoveChildAt(i);
                    }
                }

                SearchLayoutAnchor.Children.Add(sr.Content);
            }
            else
            {
                foreach (var pane in dockManager.Layout.Descendents().OfType<LayoutAnchorablePane>())
                {
                    foreach (var element in pane.Descendents().OfType<LayoutAnchorable>())
                    {
                        var content = element.Content;
                        // An exact type match, so subclasses of SearchResults are not replaced.
                        if (element.Content.GetType() == typeof(SearchResults))
                        {
                            // do not replace floating windows - only the dock point one.
                            if (!element.IsFloating)
                            {
                                var old = ((LayoutContent)element).Content as SearchResults;
                                if (null != old &&
                                    null != old.ViewModel)
                                {
                                    old.ViewModel.Dispose();
                                }

                                // With several docked result panels each gets its own new results,
                                // and sr ends as the last one, which is then tracked and wired to
                                // OnFindObject.
                                sr = new SearchResults(e as SearchEventArgs);
                                element.Content = sr;
                            }
                        }
                    }
                }
            }
            // No reusable panel was found, so the results get a new anchor group on the layout's
            // right side.
            if (null == sr)
            {
                sr = new SearchResults(e as SearchEventArgs);
                SearchLayoutAnchor = new LayoutAnchorGroup();
                sr.Content.AddToLayout(dockManager, AnchorableShowStrategy.Right | AnchorableShowStrategy.Top);
                SearchLayoutAnchor.Children.Add(sr.Content);
                dockManager.Layout.RightSide.Children.Add(SearchLayoutAnchor);
            }
            searchResultWindow = sr;
            sr.Content.IsActive = true;
            sr.Content.IsSelected = true;
            sr.Content.CanFloat = true;
            // Result clicks navigate through the IObjectInstance overload of OnFindObject.
            sr.ViewModel.FindObject += this.OnFindObject;
        }

        private void SearchTextBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ValidateSearch();
        }

        private void SearchTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (null != SearchTextBox.SearchArgumentList)
            {
                // The option list may not exist when the window starts, so the handler is attached
                // on text changes; removing it first keeps it from being attached more than once.
                SearchTextBox.SearchArgumentList.SelectionChanged -= this.SearchTextBox_SelectionChanged;
                SearchTextBox.SearchArgumentList.SelectionChanged += this.SearchTextBox_SelectionChanged;
            }

            ValidateSearch();
        }

        /// <summary>
        /// Only regular-expression mode is checked. The pattern is parsed by matching it against an
        /// empty string, and an ArgumentException marks it invalid with the parser message as the
        /// tooltip. Example: "a(b" is invalid. A blank pattern is also invalid, with a prompt as
        /// the tooltip.
        /// </summary>
        private void ValidateSearch()
        {
            bool isValidSearch = true;
            if (SearchTextBox.SelectedArguments.Contains("Use Regular Expressions"))
            {
                string pattern = SearchTextBox.Text;
                if (pattern != null && pattern.Trim().Length > 0)
                {
                    try
                    {
                        // Parse the regex pattern. We don't use it for anything.
                        Regex.Match("", pattern);
                    }
                    catch (ArgumentException ex)
                    {
                        // Invalid syntax.
                        isValidSearch = false;
                        SearchTextBox.ToolTip = ex.Message;
                    }
                }
                else
                {
                    SearchTextBox.ToolTip = "Enter a regular expression";
                    isValidSearch = false;
                }
            }

            SearchTextBox.IsValidText = isValidSearch;

            if (isValidSearch)
            {
                // A valid search always resets the tooltip, replacing any earlier error text.
                SearchTextBox.ToolTip = "Press enter to search..";
            }
        }
        
        #region search bar ( custom title bar )

        private void PART_CLOSE_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void PART_MAXIMIZE_RESTORE_Click(object sender, RoutedEventArgs e)
        {
            // Only Normal goes to Maximized; both Maximized and Minimized go to Normal.
            if (this.WindowState == WindowState.Normal)
            {
                this.WindowState = System.Windows.WindowState.Maximized;
                this.PropertyChanged.Raise(this, "IsMaximized");
            }
            else
            {
                this.WindowState = System.Windows.WindowState.Normal;
                this.PropertyChanged.Raise(this, "IsMaximized");
            }
        }

        private void PART_MINIMIZE_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        void MainWindow_StateChanged(object sender, EventArgs e)
        {
            System.Windows.Interop.WindowInteropHelper helper = new System.Windows.Interop.WindowInteropHelper(this);
            // Screen.FromHandle picks the monitor the window is on, so the limit follows that
            // screen's working area.
            this.MaxHeight = Screen.FromHandle(helper.Handle).WorkingArea.Height + 10; //10 is how much it goes over 
            this.PropertyChanged.Raise(this, "IsMaximized");
        }
        #endregion

        private void RaveIconMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A double-click on the window icon closes the window, which runs the normal closing
            // checks.
            if (e.ClickCount > 1)
            {
                this.Close();
            }
        }

        private void OpenUserPreferences(object sender, RoutedEventArgs e)
        {
            // While the preferences window is still visible, clicking again does nothing;
            // otherwise a new window is opened.
            if (_userPreferencesWindow == null || !_userPreferencesWindow.IsVisible)
            {
                _userPreferencesWindow = new UserPreferencesWindow();
                _userPreferencesWindow.Show();
                _userPreferencesWindow.BringIntoView();
            }
        }
        #endregion

    }
}
