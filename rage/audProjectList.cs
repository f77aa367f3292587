/*
 * Keeps a list of projects in an XML file and wraps each project node in an audProjectEntry. The
 * constructor creates the folder if it is missing, then either loads the file and wraps each child
 * of the root, or builds a new root holding one default project. CreateProject and
 * DuplicateProject each add a uniquely named node to both the document and the Projects list.
 * RemeberProject reorders only the XML, so the Projects list keeps its earlier order. Save writes
 * the document back to the path given to the constructor.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace rage
{
    public class audProjectList
    {
        public audProjectList(string filename)
        {
            m_Projects = new List<audProjectEntry>();

            m_Document = new XmlDocument();
            m_DocumentPath = filename;

            string path = Path.GetDirectoryName(filename);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            if (!File.Exists(filename))
            {
                m_Document.AppendChild(m_Document.CreateElement("Projects"));
                // A new file starts with a single project named "New Project". Nothing is written
                // to disk until Save is called.
                CreateProject();
            }
            else
            {
                m_Document.Load(filename);
                foreach (XmlNode node in m_Document.DocumentElement.ChildNodes)
                {
                    Projects.Add(new audProjectEntry(node));
                }
            }
        }

        public List<audProjectEntry> Projects
        {
            get { return m_Projects; }
        }

        public void RemeberProject(string name)
        {
            // With zero or one project there is nothing to reorder. Otherwise the first node whose
            // name matches, ignoring case, is moved to the front of the root, so the project
            // passed last comes first in the saved file. An unknown name leaves the document
            // unchanged.
            if (m_Document.DocumentElement.ChildNodes.Count > 1)
            {
                XmlNode foundNode = null;

                foreach (XmlNode node in m_Document.DocumentElement.ChildNodes)
                {
                    if (string.Compare(node.Attributes["name"].Value, name, true) == 0)
                    {
                        foundNode = node;
                        break;
                    }
                }

                if (foundNode != null)
                {
                    m_Document.DocumentElement.RemoveChild(foundNode);
                    m_Document.DocumentElement.InsertBefore(foundNode, m_Document.DocumentElement.ChildNodes[0]);
                }
            }
        }

        public audProjectEntry CreateProject()
        {
            XmlElement newNode = m_Document.CreateElement("Project");

            string name = "New Project";
            int projectCounter = 2;
            // For example, if "New Project" and "New Project2" exist, the loop rejects both and
            // settles on "New Project3".
            while (ProjectNameExists(name))
            {
                name = "New Project" + projectCounter;
                projectCounter++;
            }

            newNode.SetAttribute("name", name);

            m_Document.DocumentElement.AppendChild(newNode);

            audProjectEntry entry = new audProjectEntry(newNode);
            Projects.Add(entry);

            return entry;
        }

        public audProjectEntry DuplicateProject(audProjectEntry projectEntry)
        {
            XmlElement newNode = m_Document.CreateElement("Project");

            string name = "New Project";
            int projectCounter = 2;
            while (ProjectNameExists(name))
            {
                name = "New Project" + projectCounter;
                projectCounter++;
            }

            // The element created above is replaced by a deep clone of the source node, which
            // keeps its attributes and children. Only the name is then set to the unique value.
            newNode = (XmlElement)projectEntry.Node.Clone();
            newNode.SetAttribute("name", name);
                
            m_Document.DocumentElement.AppendChild(newNode);

            audProjectEntry entry = new audProjectEntry(newNode);
            // The copy starts with empty DepotRoot and ProjectSettings values.
            entry.DepotRoot = string.Empty;
            entry.ProjectSettings = string.Empty;
            Projects.Add(entry);

            return entry;
        }

        private bool ProjectNameExists(string projectName)
        {
            if (m_Document.DocumentElement.ChildNodes.Count > 0)
            {
                foreach (XmlNode childNode in m_Document.DocumentElement.ChildNodes)
                {
                    // Nodes with no name attribute never count as a match.
                    if (childNode.Attributes["name"] != null && string.Compare(childNode.Attributes["name"].Value, projectName, true) == 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public void Save()
        {
            // This writes every change made since loading, including new projects, duplicates and
            // reordering.
            m_Document.Save(m_DocumentPath);
        }

        private readonly XmlDocument m_Document;
        private readonly string m_DocumentPath;
        private readonly List<audProjectEntry> m_Projects;
    }  // class audProjectList
}  // namespace rage
