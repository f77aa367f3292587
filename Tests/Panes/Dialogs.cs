using System;
using System.Linq;
using System.Windows.Forms;

namespace Tests.Panes
{
    /// <summary>
    /// Answers the next modal dialog the code under test opens: a timer finds it and hands it to
    /// the answer (which closes it).
    /// </summary>
    public sealed class Dialogs : IDisposable
    {
        private readonly Timer m_timer = new Timer { Interval = 50 };

        public Dialogs(Action<Form> answer)
        {
            m_timer.Tick += (sender, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.Modal);
                if (dialog != null)
                {
                    m_timer.Stop();
                    answer(dialog);
                }
            };
            m_timer.Start();
        }

        /// <summary>
        /// Types the text into the dialog's text box and presses OK.
        /// </summary>
        public static Dialogs Input(string text)
        {
            return new Dialogs(dialog =>
            {
                dialog.Controls.OfType<TextBox>().Single().Text = text;
                dialog.DialogResult = DialogResult.OK;
            });
        }

        public void Dispose()
        {
            m_timer.Dispose();
        }
    }
}
