using System;
using System.Collections.Generic;
using System.Windows.Media;
using Xceed.Wpf.AvalonDock.Layout;

namespace Rave.Controls.WPF.UXTimer
{
    /// <summary>
    /// The editor's activity log: timed lines, each with the brush it is shown in (null for the
    /// default). The last one made is the one written to; one is made when none exists.
    /// </summary>
    public class UXTimer
    {
        private static UXTimer ms_instance;
        private readonly List<KeyValuePair<string, Brush>> m_lines = new List<KeyValuePair<string, Brush>>();
        private object m_dockableContent;

        /// <summary>
        /// The new log goes on from the lines of the one before (those logged while the editor
        /// started, before its window made the log it shows).
        /// </summary>
        public UXTimer()
        {
            if (ms_instance != null)
            {
                m_lines.AddRange(ms_instance.Lines);
            }
            ms_instance = this;
        }

        public static UXTimer Instance
        {
            get { return ms_instance ?? new UXTimer(); }
        }

        /// <summary>
        /// Raised with each new line; it may come from any thread.
        /// </summary>
        public event Action<string, Brush> LineAppended;

        public IList<KeyValuePair<string, Brush>> Lines
        {
            get
            {
                lock (m_lines)
                {
                    return m_lines.ToArray();
                }
            }
        }

        /// <summary>
        /// The pane the main window docks as the activity log (UXTimerView); made on first use,
        /// so the log is kept without WPF.
        /// </summary>
        public LayoutAnchorable DockableContent
        {
            get { return (LayoutAnchorable)(m_dockableContent ?? (m_dockableContent = UXTimerView.CreatePane(this))); }
        }

        public void AppendNewLine(string text, Brush brush)
        {
            string line = DateTime.Now.ToString("HH:mm:ss") + "  " + text;
            lock (m_lines)
            {
                m_lines.Add(new KeyValuePair<string, Brush>(line, brush));
            }
            Action<string, Brush> handler = LineAppended;
            if (handler != null)
            {
                handler(line, brush);
            }
        }
    }
}
