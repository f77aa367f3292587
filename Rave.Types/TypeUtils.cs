using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media;
using System.Xml;
using rage;
using rage.Compiler;
using rage.ToolLib.Writer;
using Rave.Controls.WPF.UXTimer;
using Rave.Instance;
using Rave.Metadata.Infrastructure.Interfaces;
using Rave.Metadata.Infrastructure.Managers;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Delegates.Object;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Interfaces.Objects.Templates;
using Rave.Types.Infrastructure.Structs;
using Rave.Types.Objects;
using Rave.Types.Objects.Templates;
using Rave.Types.Objects.TypedObjects;
using Rave.Utils;
using Rave.Utils.Popups;
using Rave.WaveBrowser.Infrastructure.Nodes;
using rage.Enums;
using rage.ToolLib;
using WPFToolLib.Extensions;

namespace Rave.Types
{
    public partial class TypeUtils
    {
        #region CompilerInMemory
        /// <summary>
        /// Lock for ms_isCompiling
        /// </summary>
        private static readonly ReaderWriterLockSlim ms_lock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
        /// <summary>
        /// True if we are compiling
        /// </summary>
        private static bool ms_isCompiling;

        /// <summary>
        /// Compiles the given XmlBanks all of the same type, returns a memory stream of the binary file.
        /// </summary>
        /// <param name="compiler"></param>
        /// <param name="objectBanks"></param>
        /// <param name="metadataFile"></param>
        /// <param name="editMode"></param>
        /// <returns></returns>
        public static MemoryStream CompileMetadataInMemory(IXmlBankMetaDataCompiler compiler, List<IXmlBank> objectBanks, audMetadataFile metadataFile, bool editMode = false)
        {
            // An empty or missing bank list logs a warning and returns null, so callers must
            // handle a null stream as well as a possibly partial one.
            if (objectBanks == null || objectBanks.Count == 0)
            {
                UXTimer.Instance.AppendNewLine(string.Format("There are no object banks in {0}, Episode:  {1}", metadataFile.Name, metadataFile.Episode), Brushes.OrangeRed);
                return null;
            }

            // Only one in-memory compile runs at a time, because the single static flag and lock
            // track just one worker.
            lock (typeof(TypeUtils))
            {
                // The compiler is chosen by the first bank's type; all banks passed in are
                // expected to share that type.
                IMetaDataCompiler metaDataCompiler = compiler.MetadataManagers[objectBanks[0].Type].Compiler;

                var stream = new MemoryStream();
                try
                {
                    // Handlers are attached for this compile only and detached in the finally
                    // block, so repeated compiles do not stack duplicate log entries.
                    metaDataCompiler.LoggedError += HandleMetadataCompileError;
                    metaDataCompiler.LoggedException += HandleMetadataCompileWarning;

                    using (var frm = new frmBusy(false))
                    {
                        // The busy form is shown only for multi-bank compiles; a single bank
                        // compiles without it.
                        if (objectBanks.Count > 1)
                        {
                            frm.SetStatusText("Compiling game metadata");
                            frm.SetUnknownDuration(true);
                            frm.Show();
                        }

                        // The flag must be set before the thread starts, otherwise a fast worker
                        // could clear it first and the loop would then never see it set back.
                        bool isCompiling = ms_isCompiling = true;
                        // The worker runs the compile off the UI thread while this thread pumps
                        // Windows messages, so the busy form stays responsive and the UI does not
                        // freeze during long compiles.
                        var compileThread = new Thread(CompileMetadataInMemoryWorker);
                        compileThread.Start(new CompileRequest() { ObjectBanks = objectBanks, MetadataFile = metadataFile, Compiler = metaDataCompiler, Stream = stream, ProjectSettings = compiler.ProjectSettings, EditMode = editMode });

                        // Polls the flag every 50 ms under a read lock; the worker clears it in a
                        // finally block, so the loop ends even when the compile throws on the
                        // worker thread.
                        while (isCompiling)
                        {
                            Application.DoEvents();
                            Thread.Sleep(50);
                            ms_lock.TryEnterReadLock(-1);
                            isCompiling = ms_isCompiling;
                            ms_lock.ExitReadLock();
                        }
                        if (objectBanks.Count > 1)
                        {
                            frm.Close();
                        }
                    }
                }
                catch (Exception exception)
                {
                    ErrorManager.HandleException("CompileMetadataInMemory", exception);
                    UXTimer.Instance.AppendNewLine(string.Format("CompileMetadataInMemory - {0}", exception), null);
                }
                finally
                {
                    metaDataCompiler.LoggedError -= HandleMetadataCompileError;
                    metaDataCompiler.LoggedException -= HandleMetadataCompileWarning;
                }
                // The stream is returned even after an exception, so it may hold partial or no
                // data.
                return stream;
            }
        }

        /// <summary>
        /// Compiles the given XmlBanks all of the same type, on another thread
        /// </summary>
        /// <param name="token"></param>
        private static void CompileMetadataInMemoryWorker(object token)
        {
            try
            {
                var request = (CompileRequest)token;
                // Each bank's document is converted up front into an entry carrying its file path,
                // which the compiler uses for context.
                List<DocumentEntry> docEntries = (from bank in request.ObjectBanks select new DocumentEntry { Document = bank.Document.ToXDoc(), DocumentPath = bank.FilePath }).ToList();

                // Byte order follows the current platform from the project settings, so output
                // differs between big- and little-endian targets.
                var writer = new rage.ToolLib.Writer.BinaryWriter(request.Stream, request.ProjectSettings.GetCurrentPlatform().IsBigEndian);
                request.Compiler.Compile(docEntries, writer, request.MetadataFile, 0, EnumRuntimeMode.rmodPipelineAssets, null, request.EditMode);
            }
            catch (Exception exception)
            {
                HandleMetadataCompileWarning("CompileMetadataInMemoryWorker", exception);
            }
            finally
            {
                // Clearing the flag under the write lock pairs with the read lock in the polling
                // loop.
                ms_lock.TryEnterWriteLock(-1);
                ms_isCompiling = false;
                ms_lock.ExitWriteLock();
            }
        }

        #endregion

        /// <summary>
        /// Gets called upon a sound metadata compilation error.
        /// </summary>
        /// <param name="context">Context the error was thrown from.</param>
        /// <param name="error">Error message.</param>
        /// <param name="unused">Unused bool (always true it seems).</param>
        private static void HandleMetadataCompileError(String context, String error, Boolean unused)
        {
            ErrorManager.HandleError(context, error, true);
            UXTimer.Instance.AppendNewLine(string.Format("{0} - {1}", context, error), null);
        }

        /// <summary>
        /// Gets called upon a sound metadata compilation warning.
        /// </summary>
        /// <param name="context">Context the warning was thrown from.</param>
        /// <param name="exception">Warning message.</param>
        private static void HandleMetadataCompileWarning(String context, Exception exception)
        {
            ErrorManager.HandleException(context, exception);
            UXTimer.Instance.AppendNewLine(string.Format("{0} - {1}", context, exception.Message), null);
        }

        /// <summary>
        /// Creates a new sound that is a duplicate of any supplied sound instance.
        /// </summary>
        /// <param name="soundToCopy">The sound to replicate.</param>
        /// <param name="destBank">Bank to place the duplicated sound.</param>
        /// <param name="name">New name that the duplicated sound will be assigned.</param>
        /// <returns>An IObjInstance reference to the newly created sound.</returns>
        /// <remarks>The new sound is marked as dirty and both its name and type are unique compared to other sounds in the bank.</remarks>
        public static IObjectInstance CreateDuplicateSound(IObjectInstance soundToCopy, IObjectBank destBank, string name, IDictionary<string, IObjectInstance> objectLookupTable = null)
        {
            // Returns null without changes when the name already exists in the destination bank's
            // type and episode lookup; callers must check for null.
            if (RaveInstance.ObjectLookupTables[new ObjectLookupId(destBank.Type, destBank.Episode)].ContainsKey(name))
            {
                // name is already in use 
                return null;
            }

            // create a clone of the sound being copied
            XmlNode newNode = soundToCopy.Node.Clone();
            newNode.Attributes["name"].Value = name;
            // The clone belongs to the source document and must be imported before it can be
            // appended to the destination document.
            newNode = destBank.Document.ImportNode(newNode, true);
            destBank.Document.DocumentElement.AppendChild(newNode);

            IObjectInstance objInst;
            var template = soundToCopy as ITemplateInstance;
            // Template instances keep their template and lookup; all other objects become typed
            // objects bound to the destination lookup table.
            if (template != null)
            {
                objInst = new TemplateInstance(template.Template, newNode, destBank, destBank.Type, destBank.Episode, template.ObjectLookup, template.TypeDefinitions, false);
            }
            else
            {
                objInst = new TypedObjectInstance(newNode, destBank, destBank.Type, destBank.Episode, RaveInstance.ObjectLookupTables[new ObjectLookupId(destBank.Type, destBank.Episode)], soundToCopy.TypeDefinitions);
            }

            objInst.MarkAsDirty();

            // A caller-supplied lookup takes the new entry instead of the object's own lookup; Add
            // throws if the name is already present there.
            if (null != objectLookupTable)
            {
                objectLookupTable.Add(objInst.Name, objInst);
            }
            else
            {
                objInst.ObjectLookup.Add(objInst.Name, objInst);
            }
            destBank.ObjectInstances.Add(objInst);

            // tell object to find its references
            objInst.ComputeReferences();

            return objInst;
        }
        
        /// <summary>
        /// Creates a new object from the specified type definition 
        /// </summary>
        /// <param name="typeDef">The typedef to use to construct the object with.</param>
        /// <param name="bank">The XmlBank to insert the object into</param>
        /// <param name="objectName">Desired name of the object</param>
        /// <returns>
        /// IObjectInstance  - A new object, marked as dirty, its type and name are unique compared
        ///                    to other objects of the same type in the specified bank
        /// </returns>
        public static IObjectInstance GenerateNewObjectInstance(IObjectBank bank, string objectName, string virtualFolder, IDictionary<string, IObjectInstance> objectLookup, ITypeDefinition typeDef)
        {
            // The node is created from the document but only attached further down, after the
            // instance is added to the bank.
            var newNode = typeDef.GenerateDefaultXmlNode(bank.Document, objectName);            

            var newObject = new TypedObjectInstance(newNode, bank, bank.Type, bank.Episode, objectLookup, typeDef.TypeDefinitions);
            newObject.VirtualFolderName = virtualFolder;
            newObject.MarkAsDirty();
            bank.ObjectInstances.Add(newObject);
            bank.Document.DocumentElement.AppendChild(newNode);            
            // Add throws when the name already exists, so callers must pass a unique name, for
            // example from GetUniqueObjectName.
            newObject.ObjectLookup.Add(newObject.Name, newObject);

            newObject.ComputeReferences();

            ReportNewObjectCreated(newObject);
            return newObject;
        }


        /// <summary>
        /// Copies the the contents of the ObjectClipboard to the destObject.
        /// </summary>
        /// <param name="destObject">Object to receive the copy.</param>
        /// <param name="pasteType">Pastes the whole object if empty.  Pastes a field based on the DisplayGroup of that field if not empty.</param>
        public static void ApplyObjectClipboardToObject(IObjectInstance destObject, string pasteType)
        {
            // Nothing is pasted when the clipboard is empty, the types differ, or the destination
            // bank cannot be checked out.
            if (ObjectClipboard == null || destObject.Type != ObjectClipboard.Type || !destObject.Bank.TryToCheckout())
            {
                return;
            }

            string objName = destObject.Name;
            var bank = destObject.Bank;
            // The object is looked up again by name after checkout, since checking out may reload
            // the bank and replace its instances.
            destObject = bank.FindObjectInstance(objName);
            ITypeDefinition currentTypeDef;

            String baseName = destObject.TypeName;
            // Walks the inheritance chain up to the root type definition; only the root's fields
            // are pasted.
            do
            {
                currentTypeDef = destObject.TypeDefinitions.FindTypeDefinition(baseName);
                baseName = currentTypeDef.InheritsFrom;   
            } while (null != baseName);
           
            foreach (var field in currentTypeDef.Fields)
            {
                // An empty paste type copies every field; otherwise only fields in the matching
                // display group are copied.
                if (field.DisplayGroup != pasteType && pasteType != String.Empty)
                {
                    continue;
                }

                var nodes = FindChildXmlNodes(field.Name, ObjectClipboard.Node);

                //remove existing children from the node
                foreach (XmlElement child in destObject.Node.ChildNodes.Cast<XmlNode>().ToList())
                {
                    if (child.Name == field.Name)
                    {
                        child.ParentNode.RemoveChild(child);
                    }
                }

                foreach (XmlNode node in nodes)
                {
                    // New elements are created in the destination document because the clipboard
                    // nodes belong to another document.
                    var elem = destObject.Node.OwnerDocument.CreateElement(field.Name);
                    elem.InnerXml = node.InnerXml;
                    foreach (XmlAttribute attribNode in node.Attributes)
                    {
                        var newAttribute = (XmlAttribute)destObject.Node.OwnerDocument.ImportNode(attribNode, true);
                        elem.SetAttributeNode(newAttribute);
                    }

                    destObject.Node.AppendChild(elem);
                }
            }

            destObject.ComputeReferences();
            destObject.MarkAsDirty();
        }

        /// <summary>
        /// Finds xml nodes with a given name that is a child of a node
        /// </summary>
        /// <param name="name"></param>
        /// <param name="parent"></param>
        /// <returns></returns>
        public static IEnumerable<XmlNode> FindChildXmlNodes(String name, XmlNode parent)
        {
            return parent.ChildNodes.Cast<XmlNode>().Where(n => n.Name == name);          
        }

        /// <summary>
        /// Returns a string name that is unique compared to all other objects in the specified lookup.
        /// </summary>
        /// <param name="baseName">Name that the returned string will be based upon.</param>
        /// <param name="objectLookup">Lookup of the existing objects the name must not clash with.</param>
        /// <returns>A unique string identical to baseName with an optional extension appended to ensure uniqueness.</returns>
        public static string GetUniqueObjectName(string baseName, IDictionary<string, IObjectInstance> objectLookup)
        {
            string extension = String.Empty;
            int extNum = 1;

            // append a "_#" for increasing numbers to make theName unique
            while (objectLookup.ContainsKey(baseName + extension))
            {
                extension = "_" + (extNum++);
            }

            return baseName + extension;
        }

        /// <summary>
        /// Makes the specified object reference local (not used anywhere else)
        /// </summary>
        /// <param name="refToMakeLocal"></param>
        /// <param name="parentObject"></param>
        /// <returns></returns>
        public static IObjectInstance MakeReferenceLocal(ObjectRef refToMakeLocal, IObjectInstance parentObject, String name, String virtualFolderName)
        {
            IObjectInstance objToMakeLocal = refToMakeLocal.ObjectInstance;           

            IObjectInstance objDup = CreateDuplicateSound(objToMakeLocal, parentObject.Bank, name);
            objDup.VirtualFolderName = virtualFolderName;
            ReportNewObjectCreated(objDup);

            XmlNode nodeToFixUp = refToMakeLocal.Node;

            // save off the index of the object ref in this node's reference list
            int refListIndex = parentObject.FindReferenceListIndex(refToMakeLocal.ObjectInstance, refToMakeLocal.Node);

            // remove the reference to the (soon to be) old object
            parentObject.RemoveReference(refToMakeLocal.ObjectInstance, refToMakeLocal.Node);
            refToMakeLocal.ObjectInstance.RemoveReferencer(parentObject);

            // set the reference name to the duplicate sounds name and readd it
            objDup.AddReferencer(parentObject);
            // The node text is switched to the duplicate's name so the XML points at the local
            // copy.
            nodeToFixUp.InnerText = objDup.Name;
            // Int32.MaxValue means no index was found, and -1 is passed in its place.
            if (refListIndex != Int32.MaxValue)
            {
                parentObject.AddReference(objDup, nodeToFixUp, refListIndex);
            }
            else
            {
                parentObject.AddReference(objDup, nodeToFixUp, -1);
            }

            // update the new object to have proper references on its references
            objDup.ComputeReferences();

            objDup.MarkAsDirty();
            // no need to compute references on refToMakeLocal.ObjectInstance, since it's a part of 
            // the parent object, its references should already be fix by that call above

            return objDup;
        }

        public static IObjectInstance CreateSoundWrapperObject(IObjectInstance soundToWrap, IObjectBank bank)
        {
            // the wrapper's name always defaults to the name of the object we're wrapping
            // plus _WRAPPER, to avoid uniqueness accidents if we just use the sound's current
            // name with a number.
            string name = GetUniqueObjectName(soundToWrap.Name + "_WRAPPER", soundToWrap.ObjectLookup);

            ITypeDefinition wrapperTypeDef =
                RaveInstance.AllTypeDefinitions["SOUNDS"].FindTypeDefinition(Configuration.SoundWrapperSoundType);
            Debug.Assert(wrapperTypeDef != null);
            Debug.Assert(wrapperTypeDef.ContainsObjectRef);

            var root = wrapperTypeDef.GenerateDefaultXmlNode(bank.Document, name);

            // insert the reference to our soundToWrap into the generated XmlNode
            bool replacedNode = false;
            // Only the first object reference field of the wrapper type receives the wrapped
            // sound's name.
            var objRefNodeName = wrapperTypeDef.FindObjectRefFields()[0].Name;
            foreach (XmlNode child in root.ChildNodes)
            {
                if (child.Name == objRefNodeName)
                {
                    child.InnerText = soundToWrap.Name;
                    replacedNode = true;
                    break;
                }
            }

            // if we didn't find the reference node, create one and insert it now
            if (!replacedNode)
            {
                var objRefNode = bank.Document.CreateElement(objRefNodeName);
                objRefNode.InnerText = soundToWrap.Name;
                root.AppendChild(objRefNode);
            }

            bank.Document.DocumentElement.AppendChild(root);
            var newWrapper = new TypedObjectInstance(root, bank, bank.Type, bank.Episode, soundToWrap.ObjectLookup, RaveInstance.AllTypeDefinitions["SOUNDS"]);
            newWrapper.MarkAsDirty();
            newWrapper.ObjectLookup.Add(newWrapper.Name, newWrapper);
            bank.ObjectInstances.Add(newWrapper);
            newWrapper.ComputeReferences();

            return newWrapper;
        }

        public static IObjectInstance CreateWrapperSound(IObjectBank bank, string soundType, WaveNode wave)
        {
            ITypeDefinition wrapperTypeDef = RaveInstance.AllTypeDefinitions["SOUNDS"].FindTypeDefinition(soundType);
            ObjectLookupId lookupId = new ObjectLookupId(bank.Type, bank.Episode);
            string name =
                GetUniqueObjectName((wave.GetBankPath() + "\\" + wave.GetWaveName()).Replace("\\", "_"),
                                    RaveInstance.ObjectLookupTables[lookupId]);
            Debug.WriteLine(string.Format("Created new wrapper sound: {0}\n", name));

            XmlNode root = wrapperTypeDef.GenerateDefaultXmlNode(bank.Document, name);

            XmlNode node;
            foreach (XmlNode child in root.ChildNodes)
            {
                // Only the first wave reference child is filled in; its default content is
                // replaced by the wave and bank names.
                if (RaveUtils.IsWaveReference(child))
                {
                    child.RemoveAll();
                    node = child.OwnerDocument.CreateElement("WaveName");
                    node.InnerText = wave.GetWaveName();
                    child.AppendChild(node);

                    node = child.OwnerDocument.CreateElement("BankName");
                    node.InnerText = wave.GetBankPath();
                    child.AppendChild(node);
                    break;
                }
            }

            bank.Document.DocumentElement.AppendChild(root);
            var newObject = new TypedObjectInstance(root, bank, bank.Type, bank.Episode, RaveInstance.ObjectLookupTables[lookupId], RaveInstance.AllTypeDefinitions["SOUNDS"]);
            newObject.MarkAsDirty();
            newObject.ObjectLookup.Add(newObject.Name, newObject);
            bank.ObjectInstances.Add(newObject);
            newObject.ComputeReferences();

            return newObject;
        }

        /// <summary>
        /// Moves the specified object from its current bank to a new bank.
        /// </summary>
        /// <param name="objInstance">Object to be moved.</param>
        /// <param name="targetBank">Target bank.</param>
        /// <returns>True if object was moved.</returns>
        public static bool MoveObjectToBank(IObjectInstance objInstance, IObjectBank targetBank, String virtualFolderName)
        {
            ObjectLookupId lookupId = new ObjectLookupId(targetBank.Type, targetBank.Episode);
            // The name clash check runs only across episodes; within the same episode the name is
            // already the object's own.
            if (objInstance.Episode != targetBank.Episode && RaveInstance.ObjectLookupTables[lookupId].ContainsKey(objInstance.Name))
            {
                // sound name is already in use 
                ErrorManager.HandleInfo("The destination bank already contains an object with the same name - " + objInstance.Name);               
                return false;
            }

            var sourceBank = objInstance.Bank;
            var nameOfSound = objInstance.Name;
            
            if (sourceBank.TryToCheckout() == false)
                return false;

            if (targetBank.TryToCheckout() == false)
                return false;

            // The object is looked up again after both checkouts, which may reload the banks.
            objInstance = sourceBank.FindObjectInstance(nameOfSound);

            // remove sound from current bank
            sourceBank.ObjectInstances.Remove(objInstance);

            // The name is removed from the old lookup before being added to the target table,
            // since both may be the same table.
            objInstance.ObjectLookup.Remove(nameOfSound);

            sourceBank.MarkAsDirty();
            
            // insert into new bank
            objInstance.VirtualFolderName = virtualFolderName;
            objInstance.Bank = targetBank;
            objInstance.Episode = targetBank.Episode;
            objInstance.Type = targetBank.Type.ToUpper();
            targetBank.ObjectInstances.Add(objInstance);
            RaveInstance.ObjectLookupTables[lookupId].Add(nameOfSound, objInstance);
            
            targetBank.MarkAsDirty();

            // rewrite this objects node to the new banks document
            objInstance.Node.ParentNode.RemoveChild(objInstance.Node);
            objInstance.Node = targetBank.Document.ImportNode(objInstance.Node, true);
            targetBank.Document.DocumentElement.AppendChild(objInstance.Node);
                        
            // make sure this objects refs are correct
            objInstance.ComputeReferences(true);

            return true;
        }


        /// <summary>
        /// Copies the specified object to a new bank.
        /// </summary>
        /// <param name="Object">Object to be copied.</param>
        /// <param name="targetBank">Target bank.</param>
        /// <param name="newName">New name the duplicated object will have.</param>
        /// <returns>True if the duplicated object was created.</returns>
        public static bool CopyObjectToBank(IObjectInstance Object, IObjectBank targetBank, String newName, String virtualFolderName)
        {
            ObjectLookupId lookupId = new ObjectLookupId(targetBank.Type, targetBank.Episode);
            if (RaveInstance.ObjectLookupTables[lookupId].ContainsKey(newName))
            {
                // sound name is already in use 
                ErrorManager.HandleInfo("The destination bank already contains a sound with the same name - " + newName);
                return false;
            }

            var sourceBank = Object.Bank;
            var nameOfSound = Object.Name;

            // Recorded so a checkout made here can be undone at the end.
            bool sourceWasCheckedOut = sourceBank.IsCheckedOut;

            if (sourceBank.Checkout(true) == false)
                return false;

            if (targetBank.TryToCheckout() == false)
                return false;

            Object = sourceBank.FindObjectInstance(nameOfSound);

            var copyObj = CreateDuplicateSound(Object, targetBank, newName, targetBank.ObjectLookup);
            if (null == copyObj)
            {
                // The duplicate fails only on a name clash, which is reported as an exception
                // here.
                throw new Exception("Failed to duplicate object");
            }


            copyObj.VirtualFolderName = virtualFolderName;

            // Reverting the source bank discards the checkout made just for this copy; it is
            // skipped when the source is the target, since that would lose the copy.
            if ((sourceWasCheckedOut == false) && (sourceBank != targetBank))
            {
                // unstage any changes in source bank, it was not checked out before we
                // made any calls to it
                sourceBank.Revert();
            }

            return true;
        }

        public static event Action<IObjectInstance> NewObjectCreated;

        public static void ReportNewObjectCreated(IObjectInstance newObject)
        {
            NewObjectCreated.Raise(newObject);
        }

        static IObjectInstance ms_objectClipboard;
        /// <summary>
        /// A clipboard to copy object xml contents<para />
        /// This only copy the object, not the other objects it might reference to.
        /// </summary>
        public static IObjectInstance ObjectClipboard
        {
            get { return ms_objectClipboard; }
            set { ms_objectClipboard = value; }
        }

        static IObjectBank ms_rolloffCurves;
        /// <summary>
        /// The rolloff curve data cached from the last bank load, optionally set by the interface that's
        /// currently displaying a rolloff curve.
        /// </summary>
        public static IObjectBank RolloffCurves
        {
            get { return ms_rolloffCurves; }
            set { ms_rolloffCurves = value; }
        }
    }
}
