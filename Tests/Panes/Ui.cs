using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Tests.Panes
{
    /// <summary>
    /// The controls and tree nodes of a pane.
    /// </summary>
    public static class Ui
    {
        /// <summary>
        /// Every control below the parent, depth first.
        /// </summary>
        public static IEnumerable<Control> All(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(control => new[] { control }.Concat(All(control)));
        }

        public static T Find<T>(Control parent) where T : Control
        {
            return All(parent).OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Every node of the tree, depth first.
        /// </summary>
        public static IEnumerable<TreeNode> All(TreeNodeCollection nodes)
        {
            return nodes.Cast<TreeNode>().SelectMany(node => new[] { node }.Concat(All(node.Nodes)));
        }
    }

    /// <summary>
    /// Answers the modal dialogs the code under test opens, until disposed: a timer hands each
    /// shown dialog to the answer until the answer says it has answered it (and closed it).
    /// </summary>
    public sealed class Dialogs : IDisposable
    {
        private readonly Timer m_timer = new Timer { Interval = 50 };
        private readonly List<Form> m_answered = new List<Form>();

        public Dialogs(Func<Form, bool> answer)
        {
            m_timer.Tick += (sender, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(form => form.Modal && form.Visible && !m_answered.Contains(form));
                if (dialog != null && answer(dialog))
                {
                    m_answered.Add(dialog);
                }
            };
            m_timer.Start();
        }

        /// <summary>
        /// Types the texts, one a dialog, into the dialog's text box and presses OK.
        /// </summary>
        public static Dialogs Input(params string[] texts)
        {
            var next = new Queue<string>(texts);
            return new Dialogs(dialog =>
            {
                dialog.Controls.OfType<TextBox>().Single().Text = next.Dequeue();
                dialog.DialogResult = DialogResult.OK;
                return true;
            });
        }

        /// <summary>
        /// Clicks the first of these buttons on each dialog.
        /// </summary>
        public static Dialogs Click(params string[] buttons)
        {
            return new Dialogs(dialog => Click(dialog, buttons));
        }

        /// <summary>
        /// Clicks the first of these buttons the dialog shows; false while it shows none.
        /// </summary>
        public static bool Click(Form dialog, params string[] buttons)
        {
            Button button = buttons.SelectMany(text => Ui.All(dialog).OfType<Button>().Where(b => b.CanSelect && b.Text.Replace("&", string.Empty) == text)).FirstOrDefault();
            if (button != null)
            {
                button.PerformClick();
            }
            return button != null;
        }

        public void Dispose()
        {
            m_timer.Dispose();
        }
    }
}
