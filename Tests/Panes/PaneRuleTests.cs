using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Rave.Controls.Forms;
using Rave.Instance;
using Rave.ObjectBrowser.Infrastructure.Nodes;
using Rave.PropertiesEditor.Infrastructure.Interfaces;
using Rave.PropertiesEditor.PropertiesTree;
using Rave.TemplateBrowser;
using Rave.TemplateBrowser.Infrastructure.Nodes;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Tests.Core;
using Xunit;

namespace Tests.Panes
{
    [Collection("Core")]
    public class PaneRuleTests
    {
        /// <summary>
        /// An object of a bank that is not checked out is shown read-only: its value cells can't
        /// be edited and sounds dropped on its reference cells are ignored.
        /// </summary>
        [Fact]
        public void ObjectsOfBanksNotCheckedOutAreReadOnly()
        {
            using (var project = new CoreProject())
            using (var form = new Form())
            {
                project.Open();
                var editor = new Rave.PropertiesEditor.PropertiesEditor { Dock = DockStyle.Fill };
                form.Controls.Add(editor);
                form.Show();
                IObjectInstance multitrack = project.Find("SHOT_AND_RELOAD");
                editor.EditObject(multitrack);

                PropertiesTree tree = PaneJobTests.Find<PropertiesTree>(editor);
                DataGridViewRow[] values = tree.Rows.Cast<DataGridViewRow>().Where(row => row.Cells[1] is IObjectRef).ToArray();
                Assert.All(values, row => Assert.True(row.Cells[1].ReadOnly));
                ((IObjectRef)values[1].Cells[1]).Drop(new SoundNode(project.Find("SHOT"), null));
                Assert.Equal(new[] { "SHOT", "RELOAD" }, multitrack.References.Select(r => r.ObjectInstance.Name));
                Assert.False(multitrack.Bank.IsDirty);
            }
        }

        /// <summary>
        /// A template's name must be new: the template browser asks again while it is taken.
        /// </summary>
        [Fact]
        public void TemplateNamesMustBeUnique()
        {
            using (var project = new CoreProject())
            using (var form = new Form())
            {
                project.Open();
                IXmlBankManager templates = RaveInstance.AllBankManagers["SOUNDS_TEMPLATE"];
                Assert.True(templates.Banks.Single().Checkout(false));
                var browser = new ctrlTemplateBrowser { Dock = DockStyle.Fill };
                form.Controls.Add(browser);
                form.Show();
                browser.Init(templates, "Templates\\Sounds\\", "SOUNDS", RaveInstance.AllTypeDefinitions["SOUNDS"]);
                ScrollableTreeView tree = PaneJobTests.Find<ScrollableTreeView>(browser);
                TemplateBankNode bankNode = PaneJobTests.All(tree.Nodes).OfType<TemplateBankNode>().Single();
                tree.LastSelectedNode = bankNode;

                var prompts = new System.Collections.Generic.List<string>();
                var names = new System.Collections.Generic.Queue<string>(new[] { "GUN", "GUN_2" });
                using (var timer = new Timer { Interval = 50 })
                {
                    timer.Tick += (sender, e) =>
                    {
                        Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible);
                        if (dialog != null && names.Count > 0 && dialog.Tag == null)
                        {
                            dialog.Tag = this;
                            prompts.Add(dialog.Controls.OfType<Label>().Single().Text);
                            dialog.Controls.OfType<TextBox>().Single().Text = names.Dequeue();
                            dialog.DialogResult = DialogResult.OK;
                        }
                    };
                    timer.Start();
                    var dropped = new DataObject(typeof(SoundNode[]).FullName, new[] { new SoundNode(project.Find("SHOT"), null) });
                    typeof(Control).GetMethod("OnDragDrop", BindingFlags.NonPublic | BindingFlags.Instance)
                                   .Invoke(tree, new object[] { new DragEventArgs(dropped, 0, 0, 0, DragDropEffects.All, DragDropEffects.Copy) });
                }

                Assert.Equal(new[] { "Template name", "Please enter a valid and unique template name" }, prompts);
                Assert.Equal(new[] { "GUN", "GUN_2" }, bankNode.Nodes.OfType<TemplateNode>().Select(node => node.Template.Name).OrderBy(n => n));
            }
        }
    }
}
