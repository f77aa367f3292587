/*
 * Moves a wave from one bank to another by pairing an add action on the destination with a delete
 * action on the source, and running commit, action, apply and undo on both as one unit. Commit,
 * action and apply run the add before the delete, and in doCommit and doAction a failed delete
 * rolls the add back. Once both halves succeed, doAction passes the old bank path (recorded by the
 * constructor) and the new one (recorded after the add) to UpdateObjectsReferencingWave. That
 * method rewrites bank references inside object XML and moves entries in the shared
 * WaveManager.WaveRefs map, and doUndo runs it in the opposite direction.
 */
namespace Rave.WaveBrowser.UserActions
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using System.Xml;

    using Rave.TypeDefinitions.Infrastructure.Interfaces;
    using Rave.Types.Infrastructure.Interfaces.Objects;
    using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
    using Rave.Types.Waves;
    using Rave.Utils;
    using Rave.WaveBrowser.Infrastructure.Interfaces;
    using Rave.WaveBrowser.Infrastructure.Nodes;

    /// <summary>
    /// Action for moving waves between wave banks.
    /// </summary>
    public class MoveWaveAction : UserAction
    {
        #region Fields

        /// <summary>
        /// The source bank, source wave path and wave name are read from the delete action's node
        /// in the constructor, before anything is moved, so they still describe the original
        /// location during undo.
        /// </summary>
        private readonly string m_oldBankPath;
        private readonly string m_oldWavePath;
        private readonly string m_waveName;
        /// <summary>
        /// The destination paths are only known after the add action has run, so doAction fills
        /// them in; until then they are null.
        /// </summary>
        private string m_newBankPath;
        private string m_newWavePath;

        #endregion // Fields

        #region Constructor

        /// <summary>
        /// Both actions are required, and the delete action's node must be a WaveNode or the casts
        /// below throw InvalidCastException.
        /// </summary>
        public MoveWaveAction(AddWaveAction addWaveAction, DeleteWaveAction deleteWaveAction)
        {
            // Client errors
            if (addWaveAction == null)
            {
                throw new ArgumentNullException("addWaveAction");
            }

            if (deleteWaveAction == null)
            {
                throw new ArgumentNullException("deleteWaveAction");
            }

            m_oldBankPath = ((WaveNode)deleteWaveAction.ActionParameters.Node).GetBankPath();
            m_oldWavePath = ((WaveNode)deleteWaveAction.ActionParameters.Node).GetObjectPath();
            m_waveName = (((WaveNode)deleteWaveAction.ActionParameters.Node)).GetWaveName();
            this.AddWaveAction = addWaveAction;
            this.DeleteWaveAction = deleteWaveAction;
        }

        #endregion // Constructor

        #region Properties

        /// <summary>
        /// The wave node at the destination, as held by the add action.
        /// </summary>
        public EditorTreeNode Node
        {
            get
            {
                return this.AddWaveAction.Node;
            }
        }

        public IActionParams ActionParameters { get; private set; }

        public AddWaveAction AddWaveAction { get; private set; }

        public DeleteWaveAction DeleteWaveAction { get; private set; }

        #endregion // Properties

        #region Action Implementation

        /// <summary>
        /// Commits the add first; if the delete commit then fails, the add is undone so the move is
        /// not left half committed. Returns true only when both commits succeed.
        /// </summary>
        protected override bool doCommit()
        {
            // our pair have to commit both actions
            bool addState = this.AddWaveAction.Commit();

            if (addState)
            {
                bool deleteState = this.DeleteWaveAction.Commit();

                if (!deleteState)
                {
                    // we need to roll back the added command
                    AddWaveAction.Undo();
                }
                else
                {
                    return true;
                }
            }

            return false;
        }

        protected override bool doAction()
        {
            try
            {
                // A move is refused while either the destination or the source asset already has a
                // pending entry in its action log, so the two halves are not mixed with
                // uncommitted edits.
                if (this.AddWaveAction.ActionParameters.ActionLog != null)
                {
                    if (this.AddWaveAction.ActionParameters.ActionLog.SearchForAction(this.AddWaveAction.GetAssetPath()) != null)
                    {
                        ErrorManager.HandleInfo("There are pending actions on " + this.AddWaveAction.GetAssetPath() + " - you must commit your changes before you move this wave.", false);

                        return false;
                    }
                }

                if (this.DeleteWaveAction.ActionParameters.ActionLog != null)
                {
                    if (this.DeleteWaveAction.ActionParameters.ActionLog.SearchForAction(this.DeleteWaveAction.GetAssetPath()) != null)
                    {
                        ErrorManager.HandleInfo("There are pending actions on " + this.DeleteWaveAction.GetAssetPath() + " - you must commit your changes before you move this wave.", false);

                        return false;
                    }
                }

                // The wave is added to the destination before it is removed from the source, so a
                // failed delete can be undone by undoing the add alone.
                bool addState = this.AddWaveAction.Action();

                if (addState)
                {
                    bool deleteState = this.DeleteWaveAction.Action();

                    if (!deleteState)
                    {
                        this.AddWaveAction.Undo();
                        return false;
                    }

                    // Read after the add, because only then does the add action's node carry the
                    // destination bank and path.
                    m_newBankPath = ((WaveNode)this.AddWaveAction.Node).GetBankPath();
                    m_newWavePath = this.AddWaveAction.Node.GetObjectPath();
                    // If the references cannot be repointed, both halves are undone in reverse
                    // order so the wave returns to its source bank.
                    if (!UpdateObjectsReferencingWave(m_oldBankPath, m_newBankPath, m_waveName))
                    {
                        this.DeleteWaveAction.Undo();
                        this.AddWaveAction.Undo();
                        return false;
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are reported without being rethrown, and the action then reports
                // failure.
                ErrorManager.HandleError(ex, false);
            }

            return false;
        }

        protected override bool doUndo()
        {
            try
            {
                // Points the references back from the new bank to the old one, then undoes in
                // reverse order.
                if (!UpdateObjectsReferencingWave(m_newBankPath, m_oldBankPath, m_waveName))
                {
                    return false;
                }

                this.DeleteWaveAction.Undo();
                this.AddWaveAction.Undo();
            }
            catch (Exception ex)
            {
                ErrorManager.HandleError(ex, false);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Applies to the temporary pending list, add before delete, and returns true only when
        /// both apply; nothing is rolled back here when the delete fails.
        /// </summary>
        protected override bool doApply(IPendingWaveList temporaryWaveList, string platform)
        {
            bool addState = this.AddWaveAction.Apply(temporaryWaveList, platform);

            if (addState)
            {
                bool deleteState = this.DeleteWaveAction.Apply(temporaryWaveList, platform);

                if (deleteState)
                {
                    return true;
                }
            }
            
            return false;
        }

        /// <summary>
        /// Uses the paths captured in the constructor and doAction, so the destination part is
        /// empty until the action has run.
        /// </summary>
        public override string GetSummary()
        {
            return string.Format("Move wave from {0} to {1}", m_oldWavePath, m_newWavePath);
        }

        #endregion // Action Implementation

        #region Private Methods

        /// <summary>
        /// Repoints every object that references waveName in oldBankPath to newBankPath, and moves
        /// those objects in WaveManager.WaveRefs from the old key to the new one. For example,
        /// oldBankPath "A\B" and waveName "X" give the key "A\B\X". Returns true when the paths are
        /// equal or the wave has no references, and false only when an object bank cannot be
        /// checked out.
        /// </summary>
        private static bool UpdateObjectsReferencingWave(string oldBankPath, string newBankPath, string waveName)
        {
            if (!oldBankPath.Equals(newBankPath))
            {
                string oldWavePath = oldBankPath + "\\" + waveName;
                if (WaveManager.WaveRefs.ContainsKey(oldWavePath))
                {
                    // Only banks that are not already checked out need a checkout, and Distinct
                    // collapses several referencing objects in one bank into a single checkout.
                    List<IObjectBank> objectBanks = WaveManager.WaveRefs[oldWavePath].Where(o => !((IXmlBank)o.Bank).IsCheckedOut).Select(o => o.Bank).Distinct().ToList();
                    if (objectBanks.Count > 0)
                    {
                        // Check out all object banks. Fail if any can't be checked out.
                        foreach (IObjectBank objectBank in objectBanks)
                        {
                            // Every bank is checked out before any XML changes, so a checkout
                            // failure returns false before any reference has been rewritten.
                            if (!((IXmlBank)objectBank).Checkout(false))
                            {
                                string errorMessage = string.Format("Failed to check out object bank \"{0}\". Can't update objects referencing wave \"{1}\".",
                                    ((IXmlBank)objectBank).Name,
                                    waveName);
                                MessageBox.Show(Rave.Instance.RaveInstance.ActiveWindow, errorMessage, "Checkout Failed", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return false;
                            }
                        }
                    }

                    string newWavePath = newBankPath + "\\" + waveName;

                    // Another wave may already be recorded at the destination key; in that case
                    // its list is reused and extended.
                    if (!WaveManager.WaveRefs.ContainsKey(newWavePath))
                    {
                        WaveManager.WaveRefs.Add(newWavePath, new List<IObjectInstance>());
                    }

                    List<IObjectInstance> newWaveRefList = WaveManager.WaveRefs[newWavePath];
                    List<IObjectInstance> oldWaveRefList = WaveManager.WaveRefs[oldWavePath];

                    // Only objects in which FindReference locates a reference field are rewritten,
                    // marked dirty so they get saved, and carried to the new key; the rest are
                    // dropped when the old key is removed below.
                    foreach (IObjectInstance objectInstance in oldWaveRefList)
                    {
                        KeyValuePair<IFieldDefinition, XmlNode>? reference = FindReference(objectInstance);

                        if (reference.HasValue)
                        {
                            UpdateReference(reference.Value, newBankPath);
                            newWaveRefList.Add(objectInstance);
                            objectInstance.MarkAsDirty();
                        }
                    }

                    WaveManager.WaveRefs.Remove(oldWavePath);
                }
            }

            return true;
        }

        /// <summary>
        /// For a BankRef field the node's text is the bank path itself. For a WaveRef field the
        /// bank path sits in a BankName child node, which is replaced while the other children are
        /// left as they are. Fields with any other units are unchanged.
        /// </summary>
        private static void UpdateReference(KeyValuePair<IFieldDefinition, XmlNode> reference, string bankPath)
        {
            switch (reference.Key.Units)
            {
                case "BankRef":
                    reference.Value.InnerText = bankPath;
                    break;

                case "WaveRef":
                    XmlNode waveRef = reference.Value;

                    if (!waveRef.HasChildNodes)
                    {
                        break;
                    }

                    foreach (XmlNode node in waveRef.ChildNodes)
                    {
                        switch (node.Name)
                        {
                            case "BankName":
                                node.InnerText = bankPath;
                                break;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Looks up the object's type definition by its type name, then searches its XML using only
        /// the fields that can hold a reference: BankRef and WaveRef fields, plus composite fields
        /// that may contain them.
        /// </summary>
        private static KeyValuePair<IFieldDefinition, XmlNode>? FindReference(IObjectInstance objectReferencingWave)
        {
            ITypeDefinition typeDefinition = objectReferencingWave.TypeDefinitions.FindTypeDefinition(objectReferencingWave.TypeName);
            return FindReference(
                objectReferencingWave.Node,
                typeDefinition.Fields.Where(fd => fd.Units == "BankRef" || fd.Units == "WaveRef" || fd is ICompositeFieldDefinition));
        }

        /// <summary>
        /// Searches depth first over child nodes in document order, matching each node to a field
        /// definition by name. The first BankRef or WaveRef match is returned, and composite fields
        /// are searched with their own filtered fields, so only one reference per object is found.
        /// Returns null when nothing matches.
        /// </summary>
        private static KeyValuePair<IFieldDefinition, XmlNode>? FindReference(XmlNode parentNode, IEnumerable<IFieldDefinition> fieldDefinitions)
        {
            foreach (XmlNode node in parentNode.ChildNodes)
            {
                foreach (IFieldDefinition fd in fieldDefinitions)
                {
                    if (fd.Name == node.Name)
                    {
                        if (fd.Units == "BankRef" || fd.Units == "WaveRef")
                        {
                            return new KeyValuePair<IFieldDefinition, XmlNode>(fd, node);
                        }
                        else if (fd is ICompositeFieldDefinition)
                        {
                            ICompositeFieldDefinition compositeFieldDefinition = fd as ICompositeFieldDefinition;
                            KeyValuePair<IFieldDefinition, XmlNode>? reference = FindReference(
                                node,
                                compositeFieldDefinition.Fields.Where(f => f.Units == "BankRef" || f.Units == "WaveRef" || f is ICompositeFieldDefinition));
                            if (reference.HasValue)
                            {
                                return reference;
                            }
                        }
                    }
                }
            }

            return null;
        }

        #endregion // Private Methods

        #region Overrides

        /// <summary>
        /// Returns null; the pending-action checks in doAction use the asset paths of the wrapped
        /// add and delete actions instead.
        /// </summary>
        public override string GetAssetPath()
        {
            return null;
        }

        #endregion // Overrides
    }
}
