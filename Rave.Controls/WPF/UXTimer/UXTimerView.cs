using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using Xceed.Wpf.AvalonDock.Layout;

namespace Rave.Controls.WPF.UXTimer
{
    /// <summary>
    /// The activity log's view: the log's lines, each in its brush, the newest kept in sight.
    /// </summary>
    public class UXTimerView : ListBox
    {
        public UXTimerView(UXTimer timer)
        {
            foreach (KeyValuePair<string, Brush> line in timer.Lines)
            {
                Add(line.Key, line.Value);
            }
            timer.LineAppended += (text, brush) => Dispatcher.BeginInvoke((Action)(() => Add(text, brush)));
        }

        /// <summary>
        /// The pane holding a view of the log.
        /// </summary>
        public static LayoutAnchorable CreatePane(UXTimer timer)
        {
            return new LayoutAnchorable { Content = new UXTimerView(timer), CanFloat = true };
        }

        private void Add(string text, Brush brush)
        {
            var item = new ListBoxItem { Content = text };
            if (brush != null)
            {
                item.Foreground = brush;
            }
            Items.Add(item);
            ScrollIntoView(item);
        }
    }
}
