/*
 * A dockable WinForms panel that shows template banks as a folder tree and lets the user create,
 * check out, revert, save, delete and refresh them. Init must run first: it stores the bank
 * manager, metadata type and type definitions, then RefreshTree builds one path of folder nodes
 * ending in a bank node for each bank. The context menu and drag-and-drop both act on
 * treeView.LastSelectedNode, which the Opening handler inspects to decide which items appear. The
 * nodeState XML document holds a snapshot of which nodes were expanded, so Get Latest can rebuild
 * the tree and then reopen the same branches.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Collections;
using System.Xml;
using System.Text.RegularExpressions;

using Solvitra.AssetManager.Interfaces;

using rage.ToolLib;

using Rave.Controls.Forms;
using Rave.Controls.Forms.Docking;
using Rave.Controls.Forms.Popups;
using Rave.Instance;
using Rave.Metadata.Infrastructure.Interfaces;
using Rave.ObjectBrowser.Infrastructure.Nodes;
using Rave.TemplateBrowser.Infrastructure.Interfaces;
using Rave.TemplateBrowser.Infrastructure.Nodes;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Interfaces.Objects.Templates;
using Rave.Types.Infrastructure.Interfaces.Objects.TypedObjects;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Types.Objects.Templates;
using Rave.Types.ObjectBanks.Templates;
using Rave.Utils;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.HierarchyBrowser.Infrastructure.Nodes;
using TemplateNode = Rave.TemplateBrowser.Infrastructure.Nodes.TemplateNode;
using Rave.Types.Infrastructure.Enums;

using Xceed.Wpf.AvalonDock.Layout;


namespace Rave.TemplateBrowser
{
    public partial class ctrlTemplateBrowser : DockableWFControl, ITemplateBrowser
    {
        #region Fields

        /// <summary>
        /// Source of every bank shown; RefreshTree, CreateNewBank and GetLatestFolder all read or
        /// change its bank list.
        /// </summary>
        IXmlBankManager bankManager;
        /// <summary>
        /// Holds a "State" root element under which SaveTreeState records the expanded branches and
        /// ExpandTree replays them.
        /// </summary>
        XmlDocument nodeState;
        TemplateBaseNode root;

        /// <summary>
        /// Folder of this type's banks relative to Configuration.ObjectXmlPath; when it is empty,
        /// new banks are refused.
        /// </summary>
        string templatePath;
        /// <summary>
        /// Metadata type name; it is the key into MetadataManagers and
        /// Template.TemplateLookupTables, and dropped objects must match it case-insensitively.
        /// </summary>
        string type;

        /// <summary>
        /// Type definitions handed to every bank and template this control creates.
        /// </summary>
        ITypeDefinitions typeDefs;

        #endregion

        #region Events

        /// <summary>
        /// Raised after a successful check-out or revert, after a bank is deleted, and at the end
        /// of a drop that gets past its early returns.
        /// </summary>
        public event Action ChangeListModified;
        void OnChangeListModified() { ChangeListModified.Raise(); }

        /// <summary>
        /// Raised only when a single template is deleted; deleting a whole bank does not raise it
        /// for the bank's templates.
        /// </summary>
        public event Action<ITemplate> TemplateDeleted;
        void OnTemplateDeleted( ITemplate template ) { TemplateDeleted.Raise( template ); }

        /// <summary>
        /// Raised when the user picks an object in the "Referencing Objects" window that opens when
        /// a deletion is refused.
        /// </summary>
        public event Action<IObjectInstance> FindObject;
        void OnFindObject( IObjectInstance instance ) { FindObject.Raise( instance ); }

        /// <summary>
        /// Raised on double-click, and only when the selected node is a template node.
        /// </summary>
        public event Action<ITemplate> TemplateSelected;
        void OnTemplateSelected( ITemplate template ) { TemplateSelected.Raise( template ); }

        #endregion

        #region Properties

        /// <summary>
        /// Captured from the shared bank compiler in the constructor; CreateNewBank indexes it by
        /// the type field to get the compiler for a new bank.
        /// </summary>
        public IDictionary<string, IMetadataManager> MetadataManagers
        {
            get; private set;
        }

        /// <summary>
        /// Set by Init as ObjectXmlPath followed directly by templatePath, with no separator added,
        /// so the configured values must already carry one where it is needed.
        /// </summary>
        public string BasePath
        {
            get; private set;
        }

        #endregion

        #region Constructor

        public ctrlTemplateBrowser()
        {
            // Only the metadata managers are set here; the tree stays empty until Init supplies a
            // bank manager.
            MetadataManagers = RaveInstance.XmlBankCompiler.MetadataManagers;

            InitializeComponent();
        }

        #endregion

        #region Methods

        public TemplateBankNode AddNodesForBank( ITemplateBank bank )
        {
            // Works out where the bank belongs from its file path. For example, with ObjectXmlPath
            // "D:\OBJ\" and a bank file "d:/obj/templates/cars.xml", the path becomes
            // "D:\OBJ\TEMPLATES\CARS.XML", then "TEMPLATES\CARS.XML", then "TEMPLATES\CARS", and
            // splits into ["TEMPLATES", "CARS"]: a TEMPLATES folder node holding a CARS bank node.
            // Upper-casing comes before the prefix is stripped so the replacement matches whatever
            // the case of either string.
            string path = bank.FilePath.ToUpper().Replace( "/", "\\" );
            //strip template xml path
            path = path.ToUpper().Replace( Configuration.ObjectXmlPath.ToUpper(), string.Empty );

            //strip extension
            path = path.Replace( ".XML", string.Empty );
            string[] pathParts = path.Split( new char[] { '\\' } );

            // workingNodes is the collection one level down the path; it moves deeper each time a
            // part is matched or created.
            TreeNodeCollection workingNodes = treeView.Nodes;

            for ( int i = 0; i < pathParts.Length; i++ )
            {
                bool foundFolderNode = false;

                foreach ( TreeNode cNode in workingNodes )
                {
                    // Case-sensitive match on the node text against the upper-cased part, so an
                    // existing node is reused only if its text is upper case too.
                    if ( pathParts[ i ] != cNode.Text )
                        continue;

                    workingNodes = cNode.Nodes;
                    foundFolderNode = true;

                    // The last part names the bank itself. If a node with that text already exists
                    // it is returned as a bank node, which yields null when the match is a folder
                    // node.
                    if ( i == pathParts.Length - 1 )
                    {
                        return cNode as TemplateBankNode;
                    }
                    else
                    {
                        break;
                    }
                }

                //no node found create folder and bank nodes
                if ( !foundFolderNode )
                {
                    // At this point no sibling matched; the last part becomes a bank node and
                    // every earlier part becomes a new folder node.
                    if ( i == pathParts.Length - 1 )
                    {
                        TemplateBankNode newBankNode = new TemplateBankNode( bank );

                        treeView.BeginUpdate();
                        workingNodes.Add( newBankNode );
                        treeView.EndUpdate();

                        return newBankNode;
                    }
                    else
                    //folder nodes
                    {
                        // The second argument is true only for the folder directly above the bank,
                        // that is, the second-to-last path part.
                        TemplateFolderNode newFolderNode = new TemplateFolderNode( pathParts[ i ], i == pathParts.Length - 2 );

                        treeView.BeginUpdate();
                        workingNodes.Add( newFolderNode );
                        // New folders are expanded at once, so a newly added bank is visible
                        // without the user opening its folders.
                        newFolderNode.Expand();
                        treeView.EndUpdate();

                        workingNodes = newFolderNode.Nodes;
                    }
                }
            }

            return null;
        }

        public ITemplateBank CreateNewBank( string bankName )
        {
            // Preconditions: a bank name and a configured template path are required; when either
            // is missing, nothing is written to disk.
            if ( string.IsNullOrEmpty( bankName ) )
                throw new Exception( "No bank name specified" );

            if ( string.IsNullOrEmpty( templatePath ) )
                throw new Exception( "No templatepath specified" );

            if ( !Directory.Exists( BasePath ) )
            {
                Directory.CreateDirectory( BasePath );
            }

            // Walks up from the last selected node to the nearest folder node, so a bank or
            // template selection resolves to the folder that holds it.
            TreeNode selectedFolder = treeView.LastSelectedNode;

            while ( selectedFolder != null && !( selectedFolder is TemplateFolderNode ) )
            {
                selectedFolder = selectedFolder.Parent;
            }

            // With no folder selected, the file goes in BasePath. Otherwise it goes under the
            // folder's tree path, which relies on the folder node texts matching the directory
            // names below ObjectXmlPath. For example, folder "TEMPLATES" and name "CARS" give
            // ObjectXmlPath + "TEMPLATES\CARS.XML".
            string path = null == selectedFolder
                ? Path.Combine( BasePath, bankName + ".XML" )
                : Configuration.ObjectXmlPath + selectedFolder.FullPath + "\\" + bankName + ".XML";

            // An existing file is never overwritten; the exception message is shown to the user by
            // mnuNewBank_Click.
            if ( File.Exists( path ) )
                throw new Exception( "Template store " + bankName + " already exists" );

            // Writes an empty Templates root element so the new file loads as a bank with no
            // templates.
            XmlTextWriter writer = new XmlTextWriter( path, Encoding.UTF8 );
            writer.WriteElementString( "Templates", string.Empty );
            writer.Close();

            #region Source Control
            // The new file is added and submitted in its own changelist. A source-control failure
            // is only reported, so the bank is still created and loaded locally.
            IChangeList changeList;
            try
            {
                changeList = RaveInstance.AssetManager.CreateChangeList( "[Rave] Initial import of " + path );
                changeList.MarkAssetForAdd( path );
                changeList.Submit();
            }
            catch ( Exception ex )
            {
                ErrorManager.HandleError( ex, false );
            }
            #endregion

            // Looking up MetadataManagers by type throws when no manager is registered for this
            // type.
            TemplateBank newBank = new TemplateBank( path, type, typeDefs, MetadataManagers[ type ].Compiler );

            newBank.Load();
            // Registered with the browser's manager, so saving and checking in (PromptOnExit) list it.
            bankManager.Banks.Add( newBank );

            // Placing the bank in the tree reuses the same path parsing as RefreshTree, so it
            // lands under the folder that matches its file location.
            TemplateBankNode bankNode = AddNodesForBank( newBank );

            bankNode.EnsureVisible();

            return newBank;
        }

        public void Init( IXmlBankManager bankManager, string templatePath, string type, ITypeDefinitions typeDefinitions )
        {
            // Fields must be set before RefreshTree, which reads bankManager and reports errors
            // using type.
            typeDefs = typeDefinitions;

            this.templatePath = templatePath;
            this.type = type;

            root = new TemplateBaseNode( "TEMPLATES" );

            treeView.Nodes.Add( root );

            this.bankManager = bankManager;

            nodeState = new XmlDocument();
            // Gives SaveTreeState and ExpandTree the document element they write to and read from.
            nodeState.AppendChild( nodeState.CreateElement( "State" ) );

            // RefreshTree clears every node before re-adding the banks.
            RefreshTree();

            BasePath = Configuration.ObjectXmlPath + this.templatePath;
        }

        public void RefreshTree()
        {
            // Rebuilds the whole tree from the manager's bank list, so any expansion state is lost
            // unless SaveTreeState was called before and ExpandTree after.
            treeView.BeginUpdate();

            treeView.Nodes.Clear();

            foreach ( IXmlBank bank in bankManager.Banks )
            {
                ITemplateBank templateBank = bank as ITemplateBank;

                if ( null == templateBank )
                {
                    // A single non-template bank aborts the rebuild with an exception.
                    throw new Exception( "Loading " + type + " Templates. Non-template bank found" );
                }

                AddNodesForBank( templateBank );
            }

            treeView.EndUpdate();
        }

        public void FindTemplate( ITemplate template )
        {
            // Brings the docked pane forward and selects it before the tree search, so the found
            // node is visible to the user.
            Content.Show();

            Content.IsSelected = true;

            // If the template is in no bank node in the tree, the selection is left unchanged.
            TemplateNode foundNode = FindNodeWithTemplate( template, treeView.Nodes );

            if ( foundNode != null )
            {
                treeView.BeginUpdate();

                foundNode.EnsureVisible();
                treeView.LastSelectedNode = foundNode;

                treeView.EndUpdate();
            }
        }

        /// <summary>
        /// Replays a saved snapshot level by level. Each saved element is matched to the first tree
        /// node whose cleaned-up text has the same name, and that node is expanded only if the
        /// element has children, which SaveTreeState writes only for nodes that were expanded and
        /// had child nodes.
        /// </summary>
        private static void ExpandTree( XmlNode nodeState, IList treeNodes )
        {
            foreach ( XmlNode cXmlNode in nodeState.ChildNodes )
            {
                foreach ( TreeNode cTreeNode in treeNodes )
                {
                    // Must clean names exactly as SaveTreeState does. For example, "My Folder!"
                    // loses every run of characters that are neither word characters nor hyphens
                    // and becomes "MyFolder", and EncodeLocalName then escapes any character not
                    // allowed in an XML name.
                    string name = XmlConvert.EncodeLocalName( Regex.Replace( cTreeNode.Text, "[^\\w-]+", string.Empty ) );

                    if ( cXmlNode.Name != name )
                        continue;

                    if ( cXmlNode.HasChildNodes )
                    {
                        cTreeNode.Expand();

                        ExpandTree( cXmlNode, cTreeNode.Nodes );
                    }
                    // Stops at the first match, so siblings whose cleaned names collide are
                    // restored only through the first one.
                    break;
                }
            }
        }

        private void ExpandTree( IList treeNodes )
        {
            treeView.BeginUpdate();
            ExpandTree( nodeState.DocumentElement, treeNodes );
            treeView.EndUpdate();
        }

        /// <summary>
        /// Refreshes every bank in a folder from disk, except banks that are checked out, so local
        /// edits in those are kept.
        /// </summary>
        private void GetLatestFolder( TemplateFolderNode folderNode )
        {
            string path = Configuration.ObjectXmlPath + folderNode.Path;
            DirectoryInfo folderInfo = new DirectoryInfo( path );

            List<TemplateBankNode> currentBanks = folderNode.GetBankNodes();
            // Checked-out banks are taken out of the list and never unloaded.
            List<TemplateBankNode> toRemove = currentBanks.Where( tbn => tbn.Bank.IsCheckedOut ).ToList();

            foreach ( TemplateBankNode remove in toRemove )
            {
                currentBanks.Remove( remove );
            }

            foreach ( TemplateBankNode bankNode in currentBanks )
            {
                bankManager.RemoveBank( bankNode.Bank );
                bankNode.Remove();

                // Frees each unloaded template's name in this type's lookup table so the reloaded
                // banks can register the same names again.
                foreach ( ITemplate template in bankNode.Bank.Templates )
                    Template.TemplateLookupTables[ type ].Remove( template.Name );
            }

            // Reloads banks of this type from the folder's directory and then recomputes
            // references across all banks before the tree is rebuilt.
            bankManager.LoadBanks( folderInfo, string.Empty, type, BankTypes.TemplateBank );
            bankManager.ComputeReferences();

            RefreshTree();
        }

        /// <summary>
        /// Depth-first search that compares templates by reference. A match is returned at the
        /// highest level where it is found, and null is returned when no node in the subtree holds
        /// the template.
        /// </summary>
        private static TemplateNode FindNodeWithTemplate( ITemplate template, TreeNodeCollection nodes )
        {
            foreach ( TreeNode node in nodes )
            {
                TemplateNode tnode = node as TemplateNode;

                if ( tnode != null && tnode.Template == template )
                {
                    return tnode;
                }

                tnode = FindNodeWithTemplate( template, node.Nodes );

                if ( tnode != null && tnode.Template == template )
                {
                    return tnode;
                }
            }

            return null;
        }

        /// <summary>
        /// Handler for double-clicks in the referencing-objects window; anything that is not an
        /// object instance is ignored.
        /// </summary>
        private void Output_OnSelectObject( object obj )
        {
            IObjectInstance instance = obj as IObjectInstance;

            if ( null != instance )
            {
                OnFindObject( instance );
            }
        }

        private void SaveTreeState( TreeNodeCollection treeNodes )
        {
            // Clears the previous snapshot first, so only the current expansion state is kept.
            nodeState.DocumentElement.RemoveAll();
            SaveTreeState( nodeState.DocumentElement, treeNodes );
        }

        /// <summary>
        /// Records every node at each level, but recurses only into expanded nodes. For example, an
        /// expanded TEMPLATES folder holding a collapsed CARS bank gives State/TEMPLATES/CARS with
        /// CARS having no children.
        /// </summary>
        private static void SaveTreeState( XmlNode parentNode, IEnumerable treeNodes )
        {
            foreach ( TreeNode cNode in treeNodes )
            {
                string name = XmlConvert.EncodeLocalName( Regex.Replace( cNode.Text, "[^\\w-]+", string.Empty ) );
                XmlNode node = parentNode.OwnerDocument.CreateElement( name );
                parentNode.AppendChild( node );
                if ( cNode.IsExpanded )
                    SaveTreeState( node, cNode.Nodes );
            }
        }

        private void TreeView_DoubleClick( object sender, EventArgs e )
        {
            TemplateNode currentNode = treeView.LastSelectedNode as TemplateNode;

            if ( currentNode != null )
            {
                OnTemplateSelected( currentNode.Template );
            }
        }

        /// <summary>
        /// Accepts whatever effect the source allows, and moves LastSelectedNode to the node under
        /// the cursor. The drop handler takes its target from that node, and it is null over empty
        /// space.
        /// </summary>
        private void TreeView_DragOver( object sender, DragEventArgs e )
        {
            e.Effect = e.AllowedEffect;
            // Drag coordinates are in screen space and must be converted before the hit test.
            Point hitTestPoint = treeView.PointToClient( new Point( e.X, e.Y ) );
            treeView.LastSelectedNode = treeView.GetNodeAt( hitTestPoint.X, hitTestPoint.Y );
        }

        private static void Treeview_DragEnter( object sender, DragEventArgs e )
        {
            e.Effect = e.AllowedEffect;
        }

        private void Treeview_DragDrop( object sender, DragEventArgs e )
        {
            IObjectInstance instance = null;

            #region override the object drop data with the selected instance
            // Three payload shapes are accepted: arrays of sound or object nodes, where only the
            // first element is used, or a single object node. Any other payload leaves instance
            // null.
            if ( e.Data.GetDataPresent( typeof( SoundNode[] ) ) )
            {
                // if more than one thing gets dropped, we're only interested in the first one.  
                // this used to be an object, but has been changed to support dragging multiple sounds.
                SoundNode soundNode = ( ( SoundNode[] )e.Data.GetData( typeof( SoundNode[] ) ) )[ 0 ];
                instance = soundNode.ObjectInstance;
            }
            else if ( e.Data.GetDataPresent( typeof( ObjectNode[] ) ) )
            {
                ObjectNode objectNode = ( ( ObjectNode[] )e.Data.GetData( typeof( ObjectNode[] ) ) )[ 0 ];
                instance = objectNode.ObjectInstance;
            }
            else if ( e.Data.GetDataPresent( typeof( ObjectNode ) ) )
            {
                ObjectNode objectNode = ( ObjectNode )e.Data.GetData( typeof( ObjectNode ) );
                instance = objectNode.ObjectInstance;
            }
            #endregion

            // The exact-type check means only bank nodes, and no folder, template or derived node
            // type, can receive a drop.
            if ( instance != null && treeView.LastSelectedNode != null && treeView.LastSelectedNode.GetType() == typeof( TemplateBankNode ) )
            {
                TemplateBankNode node = treeView.LastSelectedNode as TemplateBankNode;

                if ( null == node )
                {
                    ErrorManager.HandleError( "Failed to get bank node", false );
                    return;
                }

                // The bank must be checked out before a template can be added. On failure, the
                // file status is queried to tell the user whether someone else holds the lock.
                if ( !node.Bank.TryToCheckout() )
                {
                    var fs = RaveInstance.AssetManager.GetFileStatus( RaveInstance.AssetManager.GetLocalPath( node.Bank.FilePath ) );

                    if ( fs.IsLocked && !fs.IsLockedByMe )
                    {
                        ErrorManager.HandleInfo( "Template bank " + node.Bank.Name + " is currently locked by " + fs.Owner, false );
                    }
                    else
                    {
                        ErrorManager.HandleInfo( "Failed to check out template bank " + node.Bank.Name, false );
                    }

                    return;
                }

                // An object of another type passes the check-out but creates nothing.
                if ( instance.Type.ToUpper() == type.ToUpper() )
                {
                    frmSimpleInput.InputResult input = frmSimpleInput.GetInput( "Template name" );

                    if ( input.HasBeenCancelled )
                        return;

                    string name = input.data;

                    // Re-prompts until the name is unused in this type's lookup table; cancelling
                    // at any prompt ends the drop without raising ChangeListModified.
                    while ( Template.TemplateLookupTables[ type ].ContainsKey( name ) )
                    {
                        input = frmSimpleInput.GetInput( ParentForm, "Please enter a valid and unique template name", name );

                        if ( input.HasBeenCancelled )
                            return;

                        name = input.data;
                    }

                    try
                    {
                        ITypedObjectInstance typedInstance = instance as ITypedObjectInstance;

                        if ( null == typedInstance )
                        {
                            throw new Exception( "New template instance requires original object of type ITypedObjectInstance" );
                        }

                        IDictionary<string, ITemplate> templateLookupTable = Template.TemplateLookupTables[ node.Bank.Type ];

                        // The new template is built from the dropped typed instance and is
                        // registered against the lookup table of the bank's type.
                        Template newItem = new Template( name, node.Bank, type, typedInstance, typeDefs, templateLookupTable );

                        newItem.ComputeReferences( false );

                        // The order matters: the template joins the bank and the tree, then the
                        // bank is marked dirty so the Save item becomes enabled.
                        node.Bank.AddTemplate( newItem );
                        TemplateNode newTemplateNode = new TemplateNode( newItem );
                        node.Nodes.Add( newTemplateNode );
                        newTemplateNode.EnsureVisible();
                        node.Bank.MarkAsDirty();
                    }
                    catch ( Exception ex )
                    {
                        ErrorManager.HandleError( "Failed to create new template: " + ex.Message, false );
                        return;
                    }
                }
            }
            else
            {
                ErrorManager.HandleInfo( "Object for templates can only be dropped onto a template bank", false );
            }

            // Reached after a successful add, after a type mismatch, and after the rejected-target
            // message.
            OnChangeListModified();
        }

        #endregion

        #region Event Handlers (Menu)

        private void mnuCheckOut_Click( object sender, EventArgs e )
        {
            // The menu item is visible only when Opening has seen a selected bank node, so
            // LastSelectedNode is non-null here when reached from the menu.
            if ( treeView.LastSelectedNode.GetType() == typeof( TemplateBankNode ) )
            {
                TemplateBankNode node = treeView.LastSelectedNode as TemplateBankNode;

                if ( null != node )
                {
                    if ( node.Bank.Checkout( false ) )
                    {
                        // The expansion state is read before Update and reapplied afterwards, so
                        // the refreshed bank stays open if it was open.
                        bool prevState = node.IsExpanded;
                        node.Update();

                        if ( prevState )
                            node.Expand();

                        OnChangeListModified();
                    }
                }
            }
        }

        private void mnuRevert_Click( object sender, EventArgs e )
        {
            if ( treeView.LastSelectedNode.GetType() == typeof( TemplateBankNode ) )
            {
                TemplateBankNode node = treeView.LastSelectedNode as TemplateBankNode;

                if ( null != node )
                {
                    // Same refresh-and-reopen sequence as check-out, applied after a successful
                    // revert.
                    if ( node.Bank.Revert() )
                    {
                        bool prevState = node.IsExpanded;
                        node.Update();

                        if ( prevState )
                            node.Expand();

                        OnChangeListModified();
                    }
                }
            }
        }

        private void mnuDelete_Click( object sender, EventArgs e )
        {
            if ( treeView.LastSelectedNode.GetType() == typeof( TemplateBankNode ) )
            {
                TemplateBankNode node = treeView.LastSelectedNode as TemplateBankNode;

                bool isOKToDelete = true;

                // A bank may be deleted only when none of its templates has referencers; otherwise
                // every referencer from every template is gathered into one list for display.
                List<IReferencable> referencers = new List<IReferencable>();

                foreach ( TemplateNode tNode in node.Nodes )
                {
                    if ( tNode.Template.Referencers.Count > 0 )
                    {
                        referencers.AddRange( tNode.Template.Referencers );
                        isOKToDelete = false;
                    }
                }

                if ( !isOKToDelete )
                {
                    frmSimpleOutput frmReferencing = new frmSimpleOutput( "Referencing Objects" );
                    frmReferencing.DisplayInfo( "Cannot delete template bank as one or more of the templates are referenced by objects. Double click to view object in browser" );
                    // Double-clicking an entry in the window is passed on through
                    // Output_OnSelectObject to the FindObject event.
                    frmReferencing.OnSelectObject += new Action<object>( Output_OnSelectObject );

                    foreach ( IReferencable obj in referencers )
                    {
                        frmReferencing.AddObject( obj );
                    }

                    frmReferencing.Show( RaveInstance.ActiveWindow );
                }
                else if ( ErrorManager.HandleQuestion( "This action cannot be undone. Do you wish to continue?", MessageBoxButtons.OKCancel, DialogResult.OK ) == DialogResult.OK )
                {
                    // Deletion is confirmed first; if it fails, the node stays in the tree and no
                    // change is reported.
                    if ( !node.Bank.Delete( true ) )
                    {
                        ErrorManager.HandleInfo( "Failed to delete template bank: " + node.Bank.Name, false );
                        return;
                    }
                    node.Nodes.Clear();
                    node.Remove();

                    OnChangeListModified();
                }
            }
            else if ( treeView.LastSelectedNode.GetType() == typeof( TemplateNode ) )
            {
                TemplateNode node = treeView.LastSelectedNode as TemplateNode;

                if ( null == node )
                    return;

                // A template is deleted only when its parent is a bank node; otherwise the command
                // does nothing.
                TemplateBankNode parent = node.Parent as TemplateBankNode;

                if ( null != parent )
                {
                    ITemplate template = node.Template;

                    if ( template.Referencers.Count > 0 )
                    {
                        frmSimpleOutput frmReferencing = new frmSimpleOutput( "Referencing Objects" );
                        frmReferencing.DisplayInfo( "Cannot delete template as it is referenced by objects. Double click to view object in browser" );
                        frmReferencing.OnSelectObject += new Action<object>( Output_OnSelectObject );

                        foreach ( var obj in template.Referencers )
                        {
                            frmReferencing.AddObject( obj );
                        }

                        frmReferencing.Show( RaveInstance.ActiveWindow );
                    }
                    else
                    {
                        // The node is removed from the tree only after Template.Delete reports
                        // success.
                        if ( template.Delete() )
                        {
                            parent.Nodes.Remove( node );

                            OnTemplateDeleted( template );
                        }
                        else
                        {
                            ErrorManager.HandleInfo( "Failed to delete template: " + template.Name, false );
                        }
                    }
                }
            }
        }

        private void mnuGetLatest_Click( object sender, EventArgs e )
        {
            // The snapshot must be taken before the refresh, because GetLatestFolder rebuilds the
            // whole tree and clears all expansion.
            SaveTreeState( treeView.Nodes );

            if ( treeView.LastSelectedNode.GetType() == typeof( TemplateBankNode ) )
            {
                TemplateBankNode node = treeView.LastSelectedNode as TemplateBankNode;

                RaveInstance.AssetManager.GetLatest( node.Bank.FilePath, false );
                // A single bank is reloaded in place after syncing its file, so its node is not
                // rebuilt.
                node.Bank.Reload();
            }
            else if ( treeView.LastSelectedNode.GetType() == typeof( TemplateFolderNode ) )
            {
                GetLatestFolder( treeView.LastSelectedNode as TemplateFolderNode );
            }

            // Reopens the branches recorded above, using the node names they had before the
            // refresh.
            ExpandTree( treeView.Nodes );
        }

        private void mnuNewBank_Click( object sender, EventArgs e )
        {
            if ( string.IsNullOrEmpty( templatePath ) )
            {
                // Without a configured template path there is nowhere to place new banks, so only
                // guidance is shown.
                ErrorManager.HandleInfo( "Please specify a <TemplatePath> under the <MetadataType> in the project settings.\r\nThe path should be relative to the object xml path", false );
            }
            else
            {
                frmSimpleInput.InputResult input = frmSimpleInput.GetInput( ParentForm, "Template store name");

                if ( input.HasBeenCancelled )
                    return;

                // Store names are upper-cased to match the upper-cased path parts that
                // AddNodesForBank compares node texts against.
                string storeName = input.data.ToUpper();

                ITemplateBank newBank;
                try
                {
                    // Every failure in CreateNewBank, such as a duplicate file or missing
                    // settings, is shown as an information message rather than an error.
                    newBank = CreateNewBank( storeName );
                }
                catch ( Exception ex )
                {
                    ErrorManager.HandleInfo( ex.Message, false );
                    return;
                }

                // The new bank is checked out straight away so templates can be dropped into it;
                // the result of the check-out is not examined.
                newBank.Checkout( false );
            }
        }

        private void mnuNewFolder_Click( object sender, EventArgs e )
        {
            if ( treeView.LastSelectedNode == null )
                return;

            TreeNode node = treeView.LastSelectedNode;

            // Uniqueness is checked against the direct children of the selected node, using the
            // text as typed.
            List<string> existingFolderNames = node.Nodes.Cast<TreeNode>().Select( tn => tn.Text ).ToList();

            frmSimpleInput.InputResult input = frmSimpleInput.GetInput( ParentForm, "Folder name" );

            if( input.HasBeenCancelled)
                return;

            string inputName = input.data;

            while ( inputName != null && existingFolderNames.Contains( inputName ) )
            {
                input = frmSimpleInput.GetInput( ParentForm, string.Format( "Name {0} is invalid. Folder name", inputName) );

                if( input.HasBeenCancelled)
                    return;

                inputName = input.data;
            }

            inputName = inputName.ToUpper();

            // New folders are created with the same true flag AddNodesForBank gives to folders
            // that hold banks directly.
            TemplateFolderNode newFolderNode = new TemplateFolderNode( inputName, true );

            TreeNode selectedFolder = treeView.LastSelectedNode;

            while ( !( selectedFolder is TemplateFolderNode ) )
            {
                selectedFolder = treeView.LastSelectedNode.Parent;
            }

            selectedFolder.Nodes.Add( newFolderNode );

            // Builds the disk path from the folder's tree path; Directory.CreateDirectory creates
            // any missing parent directories and does nothing when the directory already exists.
            string path = Configuration.ObjectXmlPath + "\\" + selectedFolder.FullPath + "\\" + inputName;

            Directory.CreateDirectory( path );
        }

        private void mnuPopUp_Opening( object sender, CancelEventArgs e )
        {
            #region Hide all context menu items
            // Every item is hidden first, so each opening starts from a known state, and only the
            // items that fit the selected node type are shown again.
            mnuCheckOut.Visible = false;
            mnuRevert.Visible = false;
            mnuDelete.Visible = false;
            mnuSave.Visible = false;
            mnuNewBank.Visible = false;
            mnuGetLatest.Visible = false;
            mnuNewFolder.Visible = false;
            mnuNewFolder.Enabled = false;
            #endregion

            // With nothing selected, the only item offered is New Template Store.
            if ( treeView.LastSelectedNode == null )
            {
                //no selection, only valid option to make new bank

                mnuNewBank.Visible = true;
            }
            else
            {
                // Get Latest is offered for any selection, then hidden again for template nodes
                // below.
                mnuGetLatest.Visible = true;

                if ( treeView.LastSelectedNode.GetType() == typeof( TemplateBankNode ) )
                {
                    // For a bank node, every relevant item is first shown and enabled, and the
                    // checks that follow disable what does not apply.
                    mnuDelete.Enabled = mnuDelete.Visible = mnuSave.Enabled = mnuSave.Visible = mnuCheckOut.Enabled = mnuCheckOut.Visible = mnuNewFolder.Enabled = mnuNewFolder.Visible = true;
                    mnuRevert.Visible = true;

                    //dirty string checking on save
                    TemplateBankNode node = treeView.LastSelectedNode as TemplateBankNode;

                    // Save is enabled only when the bank has unsaved changes.
                    if ( !node.Bank.IsDirty )
                    {
                        mnuSave.Enabled = false;
                    }

                    //force check out by disabling revert option on non-checked out banks
                    if ( node.Bank.IsCheckedOut )
                    {
                        //bank is already checked out

                        mnuCheckOut.Enabled = false;
                        // A checked-out bank can be reverted but not refreshed, so Get Latest
                        // cannot overwrite local edits; a bank that is not checked out has the
                        // opposite settings.
                        mnuRevert.Enabled = true;
                        mnuGetLatest.Enabled = false;
                    }
                    else
                    {
                        mnuRevert.Enabled = false;
                        mnuGetLatest.Enabled = true;
                    }
                }
                else if ( treeView.LastSelectedNode.GetType() == typeof( TemplateNode ) )
                {
                    mnuDelete.Visible = true;
                    mnuGetLatest.Visible = false;

                    TemplateNode node = treeView.LastSelectedNode as TemplateNode;
                    // Deleting a template requires its bank to be checked out.
                    mnuDelete.Enabled = node.Template.TemplateBank.IsCheckedOut;
                }
                else if ( treeView.LastSelectedNode.GetType() == typeof( TemplateFolderNode ) )
                {
                    // New Template Store and New Folder are offered only on folders whose
                    // CanAddBank returns true.
                    if ( ( ( TemplateFolderNode )treeView.LastSelectedNode ).CanAddBank() )
                    {
                        mnuNewBank.Enabled = mnuNewBank.Visible = true;
                        mnuNewFolder.Enabled = mnuNewFolder.Visible = true;
                    }

                    mnuGetLatest.Enabled = mnuGetLatest.Visible = true;
                }
            }
        }

        private void mnuSave_Click( object sender, EventArgs e )
        {
            if ( treeView.LastSelectedNode.GetType() == typeof( TemplateBankNode ) )
            {
                TemplateBankNode node = treeView.LastSelectedNode as TemplateBankNode;

                // Visible only for a selected bank node, and enabled only when that bank is dirty.
                node.Bank.Save( false );
            }
        }
        #endregion
    }
}
