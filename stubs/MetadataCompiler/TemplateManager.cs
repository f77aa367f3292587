// Stand-in for the template processing of the maker's metadata compiler library
// (rage.Templates): Load gathers the Template elements of template bank documents, Process
// replaces each TemplateInstance element of an object document by the objects its template
// makes: the first proxy takes the instance's name, each other proxy "<instance>_<proxy>";
// fields marked ExposeAs take the instance's value of that name, and fields naming a proxy are
// pointed at the object made from it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace rage.Templates
{
    public interface ITemplateManager
    {
        void Load(XDocument document);
        void Process(XDocument document);
    }

    public class TemplateManager : ITemplateManager
    {
        private const int MaxDepth = 16;
        private readonly Dictionary<string, XElement> m_templates = new Dictionary<string, XElement>();

        public void Load(XDocument document)
        {
            foreach (XElement template in document.Root.Elements("Template"))
            {
                m_templates[(string)template.Attribute("name")] = template;
            }
        }

        public void Process(XDocument document)
        {
            // Templates may hold template instances (sub-templates), expanded on the next pass.
            for (int depth = 0; depth < MaxDepth; depth++)
            {
                List<XElement> instances = document.Root.Elements("TemplateInstance").ToList();
                if (instances.Count == 0)
                {
                    return;
                }
                foreach (XElement instance in instances)
                {
                    instance.ReplaceWith(Expand(instance));
                }
            }
            throw new Exception("Template instances nest deeper than " + MaxDepth);
        }

        private IEnumerable<XElement> Expand(XElement instance)
        {
            string instanceName = (string)instance.Attribute("name");
            string templateName = (string)instance.Attribute("template");
            XElement template;
            if (!m_templates.TryGetValue(templateName ?? string.Empty, out template))
            {
                throw new Exception("Unknown template " + templateName + " of template instance " + instanceName);
            }

            List<XElement> proxies = template.Elements().ToList();
            var names = new Dictionary<string, string>();
            for (int i = 0; i < proxies.Count; i++)
            {
                string proxyName = (string)proxies[i].Attribute("name");
                names[proxyName] = i == 0 ? instanceName : instanceName + "_" + proxyName;
            }

            var objects = new List<XElement>();
            foreach (XElement proxy in proxies)
            {
                var made = new XElement(proxy);
                made.SetAttributeValue("name", names[(string)proxy.Attribute("name")]);
                foreach (XElement field in made.Descendants().ToList())
                {
                    XAttribute exposeAs = field.Attribute("ExposeAs");
                    if (exposeAs != null)
                    {
                        exposeAs.Remove();
                        XElement value = instance.Element(exposeAs.Value);
                        if (value != null)
                        {
                            field.ReplaceNodes(value.Nodes());
                        }
                    }
                    string mapped;
                    if (!field.HasElements && names.TryGetValue(field.Value, out mapped))
                    {
                        field.Value = mapped;
                    }
                }
                objects.Add(made);
            }
            return objects;
        }
    }
}
