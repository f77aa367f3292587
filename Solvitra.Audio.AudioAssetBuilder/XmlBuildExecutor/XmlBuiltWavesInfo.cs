using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using NLog;

namespace Solvitra.Audio.AudioAssetBuilder.XmlBuildExecutor
{
    /// <summary>
    /// Built waves held under a BuiltWaves root: Pack, BankFolder, Bank, WaveFolder, Wave and Tag
    /// elements named by their name attribute, as the wave browser shows them. updateBuiltWaves
    /// merges pending changes into them, noting which banks must be rebuilt and which deleted.
    /// </summary>
    public class XmlBuiltWavesInfo
    {
        private const string OPERATION = "operation";

        public class LogMessage
        {
            public LogMessage(LogLevel level, string message)
            {
                Level = level;
                Message = message;
            }

            public LogLevel Level { get; private set; }

            public string Message { get; private set; }
        }

        private readonly Dictionary<string, XElement> modifiedBanks = new Dictionary<string, XElement>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, XElement> deletedBanks = new Dictionary<string, XElement>(StringComparer.OrdinalIgnoreCase);

        public XmlBuiltWavesInfo(XDocument document)
        {
            Document = document;
        }

        public XDocument Document { get; protected set; }

        /// <summary>
        /// Merges a pending element (with the path of named elements above it) into the built
        /// waves. An element with operation "add" is created (or updated if it is there), "remove"
        /// takes it out and "modify" copies its attributes; elements without an operation lead to
        /// changed children. Each merged element is taken out of the pending document; a change
        /// that cannot be merged stays there and is reported.
        /// </summary>
        public List<LogMessage> updateBuiltWaves(XElement pendingElement)
        {
            List<LogMessage> messages = new List<LogMessage>();
            XElement builtParent = Document.Root;
            foreach (XElement ancestor in pendingElement.Ancestors().Reverse().Where(a => a.Attribute("name") != null))
            {
                builtParent = FindOrAdd(builtParent, ancestor);
            }
            Merge(pendingElement, builtParent, messages);
            return messages;
        }

        /// <summary>
        /// Banks to rebuild, by "pack\bank".
        /// </summary>
        public Dictionary<string, XmlBuiltBankNodeInfo> getModifiedBanks()
        {
            return modifiedBanks.Where(bank => bank.Value.Document == Document)
                .ToDictionary(bank => bank.Key, bank => new XmlBuiltBankNodeInfo(bank.Value), StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Banks removed, by "pack\bank" (their .awc lives at SFX\pack\bank.awc).
        /// </summary>
        public Dictionary<string, XmlBuiltBankNodeInfo> getDeletedBanks()
        {
            return deletedBanks.ToDictionary(bank => bank.Key, bank => new XmlBuiltBankNodeInfo(bank.Value), StringComparer.OrdinalIgnoreCase);
        }

        public XmlBuiltBankNodeInfo GetBuiltBankInfo(string bankName)
        {
            XElement bank = Document.Root.Descendants("Bank").FirstOrDefault(b => (string)b.Attribute("name") == bankName);
            return bank == null ? null : new XmlBuiltBankNodeInfo(bank);
        }

        /// <summary>
        /// Returns true when the pending element was merged in full and taken out.
        /// </summary>
        private bool Merge(XElement pending, XElement builtParent, List<LogMessage> messages)
        {
            string operation = (string)pending.Attribute(OPERATION);
            XElement built = Find(builtParent, pending);

            if (operation == "remove")
            {
                if (built != null)
                {
                    foreach (XElement bank in built.DescendantsAndSelf("Bank"))
                    {
                        deletedBanks[BankKey(bank)] = bank;
                        modifiedBanks.Remove(BankKey(bank));
                    }
                    built.Remove();
                    MarkModified(builtParent);
                }
                pending.Remove();
                return true;
            }

            if (built == null && operation == "modify")
            {
                messages.Add(new LogMessage(LogLevel.Warn, "Cannot modify " + pending.Name.LocalName + " " + (string)pending.Attribute("name") + ": it is not built"));
                return false;
            }

            if (built == null)
            {
                built = new XElement(pending.Name);
                builtParent.Add(built);
            }
            if (operation != null)
            {
                foreach (XAttribute attribute in pending.Attributes().Where(a => a.Name != OPERATION))
                    built.SetAttributeValue(attribute.Name, attribute.Value);
                MarkModified(pending.Name == "Tag" ? builtParent : built);
            }
            else if (built.Attribute("name") == null && pending.Attribute("name") != null)
            {
                built.SetAttributeValue("name", pending.Attribute("name").Value);
            }

            bool merged = true;
            foreach (XElement child in pending.Elements().ToList())
            {
                merged &= Merge(child, built, messages);
            }
            if (merged)
                pending.Remove();
            return merged;
        }

        /// <summary>
        /// A change inside a bank rebuilds that bank; a change above banks (a tag on a pack or
        /// folder) rebuilds every bank below, since their waves inherit the tag.
        /// </summary>
        private void MarkModified(XElement builtElement)
        {
            XElement bank = builtElement.AncestorsAndSelf("Bank").FirstOrDefault();
            IEnumerable<XElement> banks = bank != null ? new[] { bank } : builtElement.Descendants("Bank");
            foreach (XElement b in banks)
                modifiedBanks[BankKey(b)] = b;
        }

        private static string BankKey(XElement bank)
        {
            XElement pack = bank.Ancestors("Pack").FirstOrDefault();
            return (pack == null ? "" : (string)pack.Attribute("name") + "\\") + (string)bank.Attribute("name");
        }

        private static XElement Find(XElement builtParent, XElement pending)
        {
            string name = (string)pending.Attribute("name");
            return builtParent.Elements(pending.Name).FirstOrDefault(e => string.Equals((string)e.Attribute("name"), name, StringComparison.OrdinalIgnoreCase));
        }

        private static XElement FindOrAdd(XElement builtParent, XElement pending)
        {
            XElement built = Find(builtParent, pending);
            if (built == null)
            {
                built = new XElement(pending.Name, new XAttribute("name", pending.Attribute("name").Value));
                builtParent.Add(built);
            }
            return built;
        }
    }
}
