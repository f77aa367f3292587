/*
 * Builds a small fixed busy window in code that has no close button, and lets worker threads drive
 * it through the IBusy methods. Every update goes through OnUiThread. When called from another
 * thread, it marshals the work onto the form's thread with a blocking Invoke; otherwise it runs
 * the work inline. Callers on any thread can therefore set text, progress or bar style, and show,
 * hide or close the window.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Rave.Utils.Infrastructure.Interfaces;

namespace Rave.Utils.Popups
{
    /// <summary>
    /// A small window with a status line and a progress bar, shown while work runs.
    /// </summary>
    public class frmBusy : Form, IBusy
    {
        private readonly Label m_status;
        private readonly ProgressBar m_progress;

        /// <summary>
        /// topMost decides whether the window stays above other windows. ControlBox set to false
        /// removes the close button, so the user cannot dismiss the window.
        /// </summary>
        public frmBusy(bool topMost)
        {
            Text = "Please wait";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            TopMost = topMost;
            ClientSize = new Size(400, 70);

            // AutoEllipsis cuts long status text with an ellipsis instead of letting it overflow
            // the 20-pixel line.
            m_status = new Label { Location = new Point(10, 10), Size = new Size(380, 20), AutoEllipsis = true };
            m_progress = new ProgressBar { Location = new Point(10, 38), Size = new Size(380, 20), Minimum = 0, Maximum = 100 };
            Controls.Add(m_status);
            Controls.Add(m_progress);
        }

        public void SetStatusText(string text)
        {
            OnUiThread(() =>
            {
                m_status.Text = text;
                // Refresh repaints the label at once, so the new text shows even while the UI
                // thread is kept busy.
                m_status.Refresh();
            });
        }

        /// <summary>
        /// A percentage; out of range values (such as -1) leave the bar empty.
        /// </summary>
        public void SetProgress(int percent)
        {
            // ProgressBar.Value throws outside Minimum..Maximum, so such values become 0: -1 or
            // 150 both empty the bar, while 42 shows 42.
            OnUiThread(() => m_progress.Value = percent < 0 || percent > 100 ? 0 : percent);
        }

        /// <summary>
        /// An unknown duration shows a moving bar instead of a percentage.
        /// </summary>
        public void SetUnknownDuration(bool unknownDuration)
        {
            OnUiThread(() => m_progress.Style = unknownDuration ? ProgressBarStyle.Marquee : ProgressBarStyle.Continuous);
        }

        public void FinishedWorking()
        {
            OnUiThread(() =>
            {
                // The style goes back to Continuous first, because a marquee bar does not show a
                // Value of 100.
                m_progress.Style = ProgressBarStyle.Continuous;
                m_progress.Value = 100;
                m_status.Text = "Done";
            });
        }

        /// <summary>
        /// These are explicit implementations, so IBusy callers go through OnUiThread while Form's
        /// own Close, Hide and Show stay unchanged for direct callers.
        /// </summary>
        void IBusy.Close()
        {
            OnUiThread(Close);
        }

        void IBusy.Hide()
        {
            OnUiThread(Hide);
        }

        void IBusy.Show()
        {
            OnUiThread(Show);
        }

        private void OnUiThread(Action action)
        {
            if (InvokeRequired)
            {
                // Invoke waits until the UI thread has run the action, so the caller resumes only
                // after the change is made.
                Invoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
