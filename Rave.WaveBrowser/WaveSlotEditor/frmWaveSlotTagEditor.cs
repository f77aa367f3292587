/*
 * Dialog that creates or edits one wave-slot tag (a platform, a tag name and a numeric value)
 * under a tree node. The constructor fills both combo boxes from Configuration and preselects the
 * values of the node being edited. OK validates, then either adds a new WaveSlotTagNode to the
 * parent's children or updates the existing node in place; Cancel closes without changes.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Rave.Utils;
using Rave.WaveBrowser.Infrastructure.Nodes.WaveSlot;

namespace Rave.WaveBrowser.WaveSlotEditor
{
    public partial class frmWaveSlotTagEditor : Form
    {
        /// <summary>
        /// This node receives any newly created tag, and its children are checked for duplicates.
        /// </summary>
        private readonly TreeNode parent;

        private WaveSlotTagNode m_node;

        /// <summary>
        /// Initializes a new instance of the <see cref="frmWaveSlotTagEditor" /> class.
        /// </summary>
        /// <param name="node">The node to edit. Null if user is to create a new node.</param>
        /// <param name="parent">The parent.</param>
        public frmWaveSlotTagEditor(WaveSlotTagNode node, TreeNode parent)
        {
            InitializeComponent();

            Node = node;
            this.parent = parent;

            Init();
        }

        /// <summary>
        /// This is null for a new tag until a successful Save, after which it holds the node that
        /// was added.
        /// </summary>
        public WaveSlotTagNode Node { get { return m_node; } private set { m_node = value; } }

        private void Init()
        {
            // init parameters combo box
            foreach (
                rage.PlatformSetting setting in Configuration.ActivePlatformSettings)
            {
                // finds the combo box index for the associated platform tag value
                int index = cbPlatform.Items.Add(setting.PlatformTag);

                // If the node's platform is not among the active settings, nothing is selected,
                // and validation then asks the user to choose one.
                if ((null != Node) && (setting.PlatformTag == Node.Platform))
                {
                    // set combo box value to value index
                    cbPlatform.SelectedIndex = index;
                }
            }

            foreach (string s in Configuration.WaveSlotAttributes)
            {
                 int index = cbTagName.Items.Add(s);
                
                 if ((null != Node) && (s == Node.Key))
                {
                    cbTagName.SelectedIndex = index;
                }
            }

            if (null != Node)
            {
                // An unknown key is reported, and the value box stays empty.
                if (!Configuration.WaveSlotAttributes.Contains(Node.Key))
                {
                    ErrorManager.HandleError(String.Format("Failed to find key in wave slot attributes list: {0}", Node.Key), false);
                }
                else
                    tbValue.Text = Node.Value;
            }
        }

        private bool Save()
        {
            // Validation runs first, which guarantees both SelectedItem values below are non-null.
            if (!IsValidTag())
            {
                return false;
            }

            // The text is stored as typed, not as the parsed number, so " 42" keeps its space.
            string newValue = tbValue.Text;
            string newKey = cbTagName.SelectedItem.ToString();
            string newPlatform = cbPlatform.SelectedItem.ToString();

            if (null == Node)
            {
                Node = new WaveSlotTagNode(newKey, newValue, newPlatform);

                // add new node
                parent.Nodes.Add(Node);
            }
            else
            {
                // The node is updated in place, so the tree already holds the new values.
                Node.Key = newKey;
                Node.Platform = newPlatform;
                Node.Value = newValue;
            }

            return true;
        }
         
        private bool IsValidTag()
        {
            string tagValue = tbValue.Text;
            
            if (null == cbPlatform.SelectedItem ||
                String.IsNullOrEmpty(cbPlatform.SelectedItem.ToString()))
            {
                ErrorManager.HandleInfo("Platform required.", false);
                return false;
            }

            if (null == cbTagName.SelectedItem ||
                String.IsNullOrEmpty(cbTagName.SelectedItem.ToString()))
            {
                ErrorManager.HandleInfo("Tag name required.", false);
                return false;
            }
            if (String.IsNullOrEmpty(tagValue))
            {
                ErrorManager.HandleInfo("Value required.", false);
                return false;
            }
            uint parsedValue;
            // "42" passes, while "-1", "1.5" and anything above 4294967295 fail.
            if (!UInt32.TryParse(tagValue, out parsedValue))
            {
                ErrorManager.HandleInfo("Value must be a positive integer.", false);
                return false;
            }

            string selectedPlatform = cbPlatform.SelectedItem.ToString();
            string selectedKey = cbTagName.SelectedItem.ToString();

            // Only siblings are compared. The reference check skips the node being edited, so
            // saving it unchanged is not a duplicate.
            foreach (TreeNode n in parent.Nodes)
            {
                var tagNode = n as WaveSlotTagNode;
                if (null != tagNode)
                {
                    // don't check against the node we're editing
                    if ((tagNode != Node) &&
                        tagNode.Key == selectedKey && tagNode.Platform == selectedPlatform)
                    {
                        ErrorManager.HandleInfo(String.Format("Wave slot already has tag '{0}' for platform '{1}' - edit existing node instead.", selectedKey, selectedPlatform), false);
                        return false;
                    }
                }
            }

            return true;
        }

        #region Event Handlers
       
        private void btnOk_Click(object sender, EventArgs e)
        {
            // When Save returns false the dialog stays open so the input can be corrected.
            if (Save())
            {
                Close();
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // No node is created or changed on this path.
            Close();
        }

        #endregion
   }
}
