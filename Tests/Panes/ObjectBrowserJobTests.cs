/*
 * Runs the object browser pane through a bank node's menu: Get Latest, Check Out, New and Delete.
 * A second Perforce workspace acts as another user submitting a change. Click drives each item as
 * a user would: it selects the node, opens the tree's context menu and walks down its sub-menus.
 * Dialogs helpers answer the prompts the items raise.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Rave.Controls.Forms;
using Rave.Instance;
using Rave.ObjectBrowser;
using Rave.ObjectBrowser.Infrastructure.Nodes;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Solvitra.AssetManager.Infrastructure.Enums;
using Solvitra.AssetManager.Interfaces;
using Solvitra.AssetManager.Main;
using Tests.Core;
using Xunit;

namespace Tests.Panes
{
    public class ObjectBrowserJobTests
    {
        /// <summary>
        /// In the object browser a bank's Get Latest shows an object another user submitted;
        /// the bank is checked out from its menu, an object is created in it and deleted again; an
        /// object other objects refer to is not deleted: the user is told to remove the references first.
        /// </summary>
        [Fact]
        public void ObjectBrowserCreatesAndDeletesAnObjectInACheckedOutBank()
        {
            using (var project = new CoreProject())
            using (var form = new Form())
            {
                project.Open();
                var browser = new ctrlObjectBrowser { Dock = DockStyle.Fill };
                form.Controls.Add(browser);
                form.Show();
                // The browser is set up for SOUNDS objects under the Sounds\ folder, with that
                // type's bank manager and type definitions.
                browser.Init("SOUNDS", "Sounds\\", RaveInstance.AllBankManagers["SOUNDS"], RaveInstance.AllTypeDefinitions["SOUNDS"]);
                var deleted = new List<IObjectInstance>();
                // Every object the browser reports deleted is collected here, to check that Delete
                // raises the event once.
                browser.DeleteObject += deleted.Add;
                var tree = (ScrollableTreeView)browser.GetTreeView();
                SoundBankNode bankNode = Ui.All(tree.Nodes).OfType<SoundBankNode>().Single(node => node.ObjectBank.Name == "WEAPONS");

                // A second asset manager on the same depot, with user "other" and its own
                // workspace (the workspace path plus "-other"), plays the other user.
                IAssetManager other = AssetManagerFactory.GetInstance(AssetManagerType.Perforce, null, project.Depot, "audio", "other", string.Empty, project.Workspace + "-other");
                other.GetLatest("//depot/...", true);
                IChangeList change = other.CreateChangeList("theirs");
                string weapons = other.GetLocalPath("//depot/audio/Objects/Sounds/WEAPONS.XML");
                change.CheckoutAsset(weapons, false);
                // THEIRS is added just before the closing tag of WEAPONS.XML in the other
                // workspace and submitted.
                File.WriteAllText(weapons, File.ReadAllText(weapons).Replace("</Objects>", "<SimpleSound name='THEIRS' /></Objects>"));
                Assert.True(change.Submit());
                Click(tree, bankNode, "Get Latest");
                Assert.Contains(Ui.All(bankNode.Nodes).OfType<SoundNode>(), node => node.ObjectInstance.Name == "THEIRS");

                Click(tree, bankNode, "Check Out");
                IObjectBank bank = bankNode.ObjectBank;
                Assert.True(bank.IsCheckedOut);
                // Dialogs.Input answers the name prompt with NEW_SHOT while New > SimpleSound
                // runs.
                using (Dialogs.Input("NEW_SHOT"))
                {
                    Click(tree, bankNode, "New", "SimpleSound");
                }
                SoundNode created = Ui.All(bankNode.Nodes).OfType<SoundNode>().Single(node => node.ObjectInstance.Name == "NEW_SHOT");
                Assert.Equal("SimpleSound", created.ObjectInstance.TypeName);
                Assert.True(bank.Save());
                Assert.Contains("NEW_SHOT", File.ReadAllText(bank.FilePath));

                Click(tree, created, "Delete");
                // Delete raised DeleteObject once, for NEW_SHOT. The object is gone from the tree
                // and the project, and the next save drops it from the file.
                Assert.Equal(new[] { "NEW_SHOT" }, deleted.Select(o => o.Name));
                Assert.DoesNotContain(Ui.All(bankNode.Nodes).OfType<SoundNode>(), node => node.ObjectInstance.Name == "NEW_SHOT");
                Assert.Null(project.Find("NEW_SHOT"));
                Assert.True(bank.Save());
                Assert.DoesNotContain("NEW_SHOT", File.ReadAllText(bank.FilePath));

                string told = null;
                // The handler records the caption of the dialog and closes it. SHOT is referenced
                // by SHOT_AND_RELOAD, so the delete ends at an Information dialog and SHOT stays.
                using (new Dialogs(dialog => { told = dialog.Text; dialog.Close(); return true; }))
                {
                    Click(tree, Ui.All(bankNode.Nodes).OfType<SoundNode>().Single(node => node.ObjectInstance.Name == "SHOT"), "Delete");
                }
                Assert.Equal("Information", told);
                Assert.NotNull(bank.FindObjectInstance("SHOT"));
            }
        }

        /// <summary>
        /// Selects the node and clicks the item of its menu (through the sub-menus named).
        /// </summary>
        private static void Click(ScrollableTreeView tree, TreeNode node, params string[] path)
        {
            tree.LastSelectedNode = node;
            ContextMenuStrip menu = tree.ContextMenuStrip;
            menu.Show(tree, 0, 0);
            // Items are matched by exact Text with Single, so a missing or repeated item name
            // throws.
            ToolStripMenuItem item = menu.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == path[0]);
            foreach (string name in path.Skip(1))
            {
                item = item.DropDownItems.OfType<ToolStripMenuItem>().Single(i => i.Text == name);
            }
            menu.Close();
            item.PerformClick();
        }
    }
}
