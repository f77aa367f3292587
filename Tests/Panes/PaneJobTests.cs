/*
 * Drives the editor's panes the way a user would, with each test on a fresh CoreProject that is
 * opened only after any extra XML has been written into its depot. The controls sit on a shown
 * Form or are created directly, child controls are reached with Ui.Find and Ui.All, and every
 * modal dialog is answered by a Dialogs callback that fills it in and returns true. Drag-and-drop
 * and menu handlers that have no public entry are invoked through reflection. Results are checked
 * in the controls, in the object model and in the bank XML that is saved or checked in to the
 * depot.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Rave.CategoryEditor;
using Rave.Controls.Forms;
using Rave.Instance;
using Rave.ObjectBrowser.Infrastructure.Nodes;
using Rave.PropertiesEditor;
using Rave.PropertiesEditor.CustomNodes;
using Rave.PropertiesEditor.Infrastructure.Interfaces;
using Rave.PropertiesEditor.PropertiesTree;
using Rave.PropertiesEditor.TemplateCustomNodes;
using Rave.TemplateBrowser;
using Rave.TemplateBrowser.Infrastructure.Nodes;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.ObjectBanks;
using Rave.Utils;
using Rave.Types.Objects.Templates;
using Rave.UIControls.TreeGridView;
using Tests.Core;
using Xunit;

namespace Tests.Panes
{
    public class PaneJobTests
    {
        /// <summary>
        /// The properties editor shows an object; while its bank is not checked out its cells
        /// are read-only and a sound dropped on one is ignored; checked out, a sound dropped on one of
        /// its object reference cells becomes the field's value in the bank's XML. A template's object
        /// shows the names its fields are exposed as, a template instance the objects it sets them to,
        /// or the template's own where it sets none.
        /// </summary>
        [Fact]
        public void PropertiesEditorChangesAFieldThroughItsCell()
        {
            using (var project = new CoreProject())
            using (var form = new Form())
            {
                // Written before Open so the banks load it. PISTOL sets the template's Fire field
                // to RELOAD and RIFLE sets nothing, which the last two checks compare.
                project.Write("audio/Objects/Sounds/GUNS.XML", "<Objects><TemplateInstance name='PISTOL' template='GUN'><Fire>RELOAD</Fire></TemplateInstance><TemplateInstance name='RIFLE' template='GUN' /></Objects>");
                project.Open();
                var editor = new Rave.PropertiesEditor.PropertiesEditor { Dock = DockStyle.Fill };
                form.Controls.Add(editor);
                // The form is shown so the editor and its tree exist as live controls before any
                // object is edited.
                form.Show();
                PropertiesTree tree = Ui.Find<PropertiesTree>(editor);
                // Shows an object and returns the value cells (column 1) of every row whose name
                // column reads SoundId, in row order.
                Func<IObjectInstance, DataGridViewCell[]> soundIds = shown =>
                {
                    editor.EditObject(shown);
                    return tree.Rows.Cast<DataGridViewRow>().Where(row => (string)row.Cells[0].Value == "SoundId").Select(row => row.Cells[1]).ToArray();
                };

                IObjectInstance multitrack = project.Find("SHOT_AND_RELOAD");
                DataGridViewCell[] cells = soundIds(multitrack);
                // The bank is not checked out, so every SoundId cell is read-only.
                Assert.All(cells, cell => Assert.True(cell.ReadOnly));
                ((IObjectRef)cells[1]).Drop(new SoundNode(project.Find("SHOT"), null));
                // The drop on the read-only cell changed nothing: the references are still SHOT
                // then RELOAD, and the bank is not dirty.
                Assert.Equal(new[] { "SHOT", "RELOAD" }, multitrack.References.Select(r => r.ObjectInstance.Name));
                Assert.False(multitrack.Bank.IsDirty);

                Assert.True(project.Bank("SOUNDS", "WEAPONS").Checkout(false));
                // The bank and the object are looked up again after the checkout, and the rest of
                // the test works on those instances.
                IObjectBank bank = project.Bank("SOUNDS", "WEAPONS");
                multitrack = bank.FindObjectInstance("SHOT_AND_RELOAD");
                cells = soundIds(multitrack);
                Assert.Equal(new object[] { "SHOT", "RELOAD" }, cells.Select(cell => cell.Value));
                ((IObjectRef)cells[1]).Drop(new SoundNode(bank.FindObjectInstance("SHOT"), null));

                // After the drop the second cell, the object's references and RELOAD's referencers
                // all agree: the object now points at SHOT twice and no longer refers to RELOAD.
                Assert.Equal("SHOT", cells[1].Value);
                Assert.Equal(new[] { "SHOT", "SHOT" }, multitrack.References.Select(r => r.ObjectInstance.Name));
                Assert.DoesNotContain(multitrack, bank.FindObjectInstance("RELOAD").Referencers);
                Assert.True(bank.Save());
                var saved = new XmlDocument();
                saved.Load(bank.FilePath);
                // The XPath index is 1-based, so SoundRef[2] is the second track, the one the drop
                // replaced.
                Assert.Equal("SHOT", saved.SelectSingleNode("//MultitrackSound/SoundRef[2]/SoundId").InnerText);

                // GUN has one proxy object; column 4 of its SoundRef row shows the name the field
                // is exposed as.
                editor.EditObject(Template.TemplateLookupTables["SOUNDS"]["GUN"].ProxyObjects.Single());
                DataGridViewRow soundRef = tree.Rows.Cast<DataGridViewRow>().Single(row => (string)row.Cells[0].Value == "SoundRef");
                Assert.Equal("Fire", soundRef.Cells[4].Value);
                // Drawn, the expose cell paints even where a wide cell's padding leaves it no height.
                var exposeCell = (ctrlExposeCell)CellPool.GetCell(CellType.EXPOSE);
                // The field definition comes from the row's TreeGridNode tag, and the cell then
                // replaces the one in column 4. A top padding equal to the row height leaves it no
                // content height, and the column is widened before the tree is painted to a
                // bitmap.
                exposeCell.Init(tree.ObjectInstance, tree.ObjectInstance.Node, (IFieldDefinitionInstance)((TreeGridNode)soundRef.Tag).Tag, true);
                soundRef.Cells[4] = exposeCell;
                exposeCell.Style.Padding = new Padding(0, soundRef.Height, 0, 0);
                form.ClientSize = new System.Drawing.Size(1600, 400);
                tree.Columns[4].Width = 600;
                tree.DrawToBitmap(new System.Drawing.Bitmap(tree.Width, tree.Height), tree.ClientRectangle);
                editor.EditObject(project.Find("PISTOL"));
                // PISTOL shows the RELOAD it sets, and RIFLE, which sets nothing, shows the
                // template's own SHOT.
                Assert.Equal("RELOAD", tree.Rows.Cast<DataGridViewRow>().Single(row => (string)row.Cells[0].Value == "SoundRef").Cells[1].Value);
                editor.EditObject(project.Find("RIFLE"));
                Assert.Equal("SHOT", tree.Rows.Cast<DataGridViewRow>().Single(row => (string)row.Cells[0].Value == "SoundRef").Cells[1].Value);
            }
        }

        /// <summary>
        /// An object dropped on a template bank in the template browser becomes a template
        /// of that bank, named as asked; a name that is taken is asked again. A new template store
        /// is checked in with the others on leaving.
        /// </summary>
        [Fact]
        public void TemplateBrowserMakesATemplateFromADroppedObject()
        {
            using (var project = new CoreProject())
            using (var form = new Form())
            {
                project.Open();
                IXmlBankManager templates = RaveInstance.AllBankManagers["SOUNDS_TEMPLATE"];
                // Single also checks there is exactly one template bank; it is checked out so that
                // templates can be added to it.
                Assert.True(templates.Banks.Single().Checkout(false));
                var browser = new ctrlTemplateBrowser { Dock = DockStyle.Fill };
                form.Controls.Add(browser);
                form.Show();
                browser.Init(templates, "Templates\\Sounds\\", "SOUNDS", RaveInstance.AllTypeDefinitions["SOUNDS"]);

                ScrollableTreeView tree = Ui.Find<ScrollableTreeView>(browser);
                TemplateBankNode bankNode = Ui.All(tree.Nodes).OfType<TemplateBankNode>().Single();
                // Made the tree's last selected node, since the drop event below carries the point
                // 0,0.
                tree.LastSelectedNode = bankNode;
                // The data is stored under the full type name of SoundNode[] and holds the one
                // multitrack sound.
                var dropped = new DataObject(typeof(SoundNode[]).FullName, new[] { new SoundNode(project.Find("SHOT_AND_RELOAD"), null) });
                // GUN is already a template, so the first answer is refused and the dialog asks
                // again, taking BURST. Each prompt's label is recorded.
                var names = new Queue<string>(new[] { "GUN", "BURST" });
                var prompts = new List<string>();
                using (new Dialogs(dialog =>
                {
                    prompts.Add(dialog.Controls.OfType<Label>().Single().Text);
                    dialog.Controls.OfType<TextBox>().Single().Text = names.Dequeue();
                    dialog.DialogResult = DialogResult.OK;
                    return true;
                }))
                {
                    // OnDragDrop is protected on Control, so it is called through reflection with
                    // a Copy effect instead of a real drag.
                    typeof(Control).GetMethod("OnDragDrop", BindingFlags.NonPublic | BindingFlags.Instance)
                                   .Invoke(tree, new object[] { new DragEventArgs(dropped, 0, 0, 0, DragDropEffects.All, DragDropEffects.Copy) });
                }

                Assert.Equal(new[] { "Template name", "Please enter a valid and unique template name" }, prompts);
                Assert.Equal(new[] { "BURST", "GUN" }, bankNode.Nodes.OfType<TemplateNode>().Select(node => node.Template.Name).OrderBy(name => name));
                // The new template's parent has the dropped object's type.
                Assert.Equal("MultitrackSound", Template.TemplateLookupTables["SOUNDS"]["BURST"].Parent.TypeName);
                Assert.True(bankNode.Bank.Save());
                var saved = new XmlDocument();
                saved.Load(bankNode.Bank.FilePath);
                // The saved store nests the dropped object, under its own name, inside the new
                // template element.
                Assert.NotNull(saved.SelectSingleNode("/Templates/Template[@name='BURST']/MultitrackSound[@name='SHOT_AND_RELOAD']"));

                // The store goes below its folder node's path, upper-cased from the local root as on
                // Windows, whose file system ignores case: the folder is made as that path names it.
                Directory.CreateDirectory((Configuration.ObjectXmlPath + bankNode.Parent.FullPath).Replace('\\', '/'));
                // Answers the new bank's name prompt with PISTOLS while the private menu handler
                // runs.
                using (Dialogs.Input("PISTOLS"))
                {
                    typeof(ctrlTemplateBrowser).GetMethod("mnuNewBank_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(browser, new object[] { null, EventArgs.Empty });
                }
                // Without compilers, the exit dialog below only validates the banks before
                // checking them in.
                RaveInstance.TempCompiler = new SaveDialogTests.NoCompilers();
                using (new Dialogs(dialog =>
                {
                    // Ticks column 3 of every listed bank, so the template bank and the new
                    // PISTOLS store are both checked in.
                    foreach (DataGridViewRow row in dialog.Controls.OfType<DataGridView>().Single().Rows)
                    {
                        row.Cells[3].Value = true;
                    }
                    dialog.Controls.OfType<TextBox>().Single().Text = "New templates";
                    return Dialogs.Click(dialog, "OK");
                }))
                {
                    Assert.True(XmlBankManager.PromptOnExit(RaveInstance.AllBankManagers));
                }
                Assert.Empty(RaveInstance.CheckedOutBanks);
                // Exactly one PISTOLS.XML reached the depot, wherever its folder lies.
                Assert.Single(Directory.GetFiles(project.Depot, "PISTOLS.XML", SearchOption.AllDirectories));
            }
        }

        /// <summary>
        /// The category editor plug-in opens on the category selected in a hierarchy
        /// browser, between its parent and its siblings; the parent shows its value of the field
        /// chosen in the edited category.
        /// </summary>
        [Fact]
        public void CategoryEditorOpensOnTheSelectedCategory()
        {
            using (var project = new CoreProject())
            {
                // Adds a MUSIC category with a Volume of -100, so its value can be told apart from
                // the parent's.
                project.Write("audio/Objects/Categories/MORE.XML", "<Objects><Category name='MUSIC'><Volume>-100</Volume></Category></Objects>");
                project.Open();
                IObjectInstance baseCategory = project.Find("BASE");
                // A CategoryRef to MUSIC is appended to BASE's XML, and ComputeReferences picks it
                // up, making MUSIC a child of BASE and so a sibling of SFX.
                var reference = baseCategory.Node.OwnerDocument.CreateElement("CategoryRef");
                reference.InnerText = "MUSIC";
                baseCategory.Node.AppendChild(reference);
                baseCategory.ComputeReferences();
                var browser = new Rave.HierarchyBrowser.HierarchyBrowser();
                browser.ShowHierarchy(baseCategory);
                TreeView tree = Ui.Find<TreeView>(browser);
                // SFX is selected in the hierarchy browser; that is the node the plug-in opens on.
                tree.SelectedNode = Ui.All(tree.Nodes).Single(node => node.Text == "SFX");
                var plugin = new CategoryEditor();
                var settings = new XmlDocument();
                settings.LoadXml("<Plugin><Name>Category Editor</Name></Plugin>");
                Assert.True(plugin.Init(settings.DocumentElement));

                // These are filled in by the dialog callback and checked only after the modal
                // editor has closed.
                string edited = null, parentValue = null;
                string[] siblings = null;
                using (new Dialogs(dialog =>
                {
                    var main = Ui.Find<ctrlMain>(dialog);
                    edited = Ui.Find<Label>(main).Text;
                    PropertiesTree fields = Ui.Find<PropertiesTree>(main);
                    // Selecting the Volume row is what makes the parent panel show its value of
                    // that field.
                    fields.CurrentCell = fields.Rows.Cast<DataGridViewRow>().Single(row => (string)row.Cells[0].Value == "Volume").Cells[0];
                    parentValue = Ui.Find<ctrlParent>(dialog).Controls.OfType<Label>().First().Text;
                    // The text of each sibling's first child control is its category name.
                    siblings = Ui.Find<ctrlNodeDisplay>(dialog).Controls.OfType<ctrlSibling>().Select(sibling => sibling.Controls[0].Text).ToArray();
                    dialog.Close();
                    return true;
                }))
                {
                    plugin.EditNodes(tree);
                }

                Assert.Equal("SFX", edited);
                // The parent shows its own Volume of 0, not MUSIC's -100.
                Assert.Equal("Volume: 0", parentValue);
                Assert.Equal(new[] { "MUSIC" }, siblings);
            }
        }
    }
}
