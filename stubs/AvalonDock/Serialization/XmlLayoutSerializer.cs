// Stand-in for AvalonDock's XmlLayoutSerializer (Xceed.Wpf.AvalonDock.Layout.Serialization, not served):
// writes which pane each anchorable (by ContentId) is docked in, and whether it is hidden or floating,
// and puts the anchorables of a manager back that way.
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Xceed.Wpf.AvalonDock.Layout.Serialization
{
    public class XmlLayoutSerializer
    {
        private readonly DockingManager m_manager;

        public XmlLayoutSerializer(DockingManager manager)
        {
            m_manager = manager;
        }

        /// <summary>
        /// This stub writes only pane indexes and each anchorable's ContentId, IsVisible and
        /// IsFloating; AvalonDock's serializer writes the whole layout tree.
        /// </summary>
        public void Serialize(TextWriter writer)
        {
            var root = new XElement("Layout");
            var panes = m_manager.Layout.Descendents().OfType<LayoutAnchorablePane>().ToList();
            for (int i = 0; i < panes.Count; i++)
            {
                var pane = new XElement("Pane", new XAttribute("index", i));
                foreach (LayoutAnchorable anchorable in panes[i].Children)
                {
                    pane.Add(new XElement("Anchorable",
                                          new XAttribute("ContentId", anchorable.ContentId ?? string.Empty),
                                          new XAttribute("IsVisible", anchorable.IsVisible),
                                          new XAttribute("IsFloating", anchorable.IsFloating)));
                }
                root.Add(pane);
            }
            root.Save(writer);
        }

        /// <summary>
        /// This stub moves the anchorables it finds into existing panes by index; AvalonDock's
        /// serializer builds a new layout from the XML instead.
        /// </summary>
        public void Deserialize(TextReader reader)
        {
            XElement root = XElement.Load(reader);
            var panes = m_manager.Layout.Descendents().OfType<LayoutAnchorablePane>().ToList();
            var anchorables = panes.SelectMany(p => p.Children).Concat(m_manager.Layout.Hidden).Distinct().ToList();
            foreach (XElement pane in root.Elements("Pane"))
            {
                int index = (int)pane.Attribute("index");
                if (index >= panes.Count)
                {
                    continue;
                }
                foreach (XElement element in pane.Elements("Anchorable"))
                {
                    LayoutAnchorable anchorable = anchorables.FirstOrDefault(a => a.ContentId == (string)element.Attribute("ContentId"));
                    if (anchorable == null)
                    {
                        continue;
                    }
                    panes[index].Children.Add(anchorable);
                    anchorable.IsVisible = (bool)element.Attribute("IsVisible");
                    if ((bool)element.Attribute("IsFloating"))
                    {
                        anchorable.Float();
                    }
                }
            }
        }
    }
}
