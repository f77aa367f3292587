/*
 * Checks the wave names in selected packs against a list of allowed base names and writes any
 * problems to a text report. Init reads the report name, the folder of name lists and the pack
 * names from the settings. DisplayResults loads every line of every file in that folder as an
 * allowed base name, then finds the banks under each matching pack. For each bank it calls
 * CheckName on every wave and then CheckMissingVariations. m_namesUsed is rebuilt for each bank
 * and filled by CheckName before CheckMissingVariations reads it, so that order is required.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using System.Runtime.InteropServices;
using System.Collections;
using System.Text;

using Rave.Plugins.Infrastructure.Interfaces;
using Rave.ObjectBrowser.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Nodes;

namespace Rave.NameValidation
{
    public class MarkerValidator : IRAVEReportPlugin
    {
        string m_dir;
        string m_name;
        /// <summary>
        /// Pack names are stored upper-cased, and List.Contains compares exactly, so a pack matches
        /// only if GetObjectName returns the same upper-case text.
        /// </summary>
        List<string> m_packs;
        /// <summary>
        /// Maps each base name to the variation numbers seen in the current bank; repeated numbers
        /// are kept, which affects the count used by CheckMissingVariations.
        /// </summary>
        Dictionary<string, List<int>> m_namesUsed;
        List<string> m_validNames;

        #region IRAVEReportPlugin Members
        public string GetName()
        {
            return m_name;
        }

        /// <summary>
        /// Elements other than Name, Dir and Pack are ignored, and a repeated Name or Dir
        /// overwrites the earlier one. With no Pack elements, m_packs stays empty and no pack is
        /// checked.
        /// </summary>
        public bool Init(System.Xml.XmlNode settings)
        {
            m_packs = new List<string>();

            foreach (XmlNode node in settings)
            {
                switch (node.Name)
                {
                    case "Name":
                        m_name = node.InnerText;
                        break;
                    case "Dir":
                        m_dir = node.InnerText;
                        break;
                    case "Pack":
                        m_packs.Add(node.InnerText.ToUpper());
                        break;
                }

            }

            if (string.IsNullOrEmpty(m_name) || string.IsNullOrEmpty(m_dir))
            {
                return false;
            }

            return true;
        }

        public void DisplayResults(IWaveBrowser waveBrowser, Dictionary<string, IObjectBrowser> browsers)
        {
            StringBuilder sb = new StringBuilder();

            DirectoryInfo directory = new DirectoryInfo(m_dir);

            // The list is rebuilt on every run, so edits to the name files take effect without
            // calling Init again.
            m_validNames = new List<string>();

            // Reads only the folder's top-level files, whatever their extension.
            FileInfo[] files = directory.GetFiles();

            // Get List of Valid Names from files in 'validnames' directory
            foreach (FileInfo file in files)
            {
                FileStream filestream = new FileStream(file.FullName, FileMode.Open);
                StreamReader streamreader = new StreamReader(filestream);

                while (!streamreader.EndOfStream)
                {
                    String name = streamreader.ReadLine();
                    // Lines are compared exactly, spaces included, and a name repeated across
                    // files is stored once.
                    if (!m_validNames.Contains(name))
                    {
                        m_validNames.Add(name);
                    }
                }
                streamreader.Close();
                filestream.Close();
            }

            foreach (EditorTreeNode etn in waveBrowser.GetEditorTreeView().GetNodes())
            {
                PackNode pn = etn as PackNode; ;
                if (pn != null && m_packs.Contains(pn.GetObjectName()))
                {
                    ArrayList banks = new ArrayList();
                    foreach (EditorTreeNode treeNode in pn.Nodes)
                    {
                        // Collects banks at any depth, stopping at the first bank on each branch.
                        GetBanks(treeNode, ref banks);
                    }

                    foreach (BankNode bank in banks)
                    {
                        ArrayList waveNodes = bank.GetChildWaveNodes();

                        if (waveNodes.Count != 0)
                        {
                            // Initialize Dictionary of Names used
                            m_namesUsed = new Dictionary<string, List<int>>();

                            foreach (WaveNode waveNode in waveNodes)
                            {
                                CheckName(waveNode, sb);

                            }

                            // Must follow the CheckName loop, because it reads what those calls
                            // recorded for this bank.
                            CheckMissingVariations(sb, bank);
                        }
                    }

                }
            }
            // Write output
            string tempFileName = System.IO.Path.GetTempPath() + "output.txt";

            // FileMode.Create overwrites the previous run's output.txt in the temp folder.
            FileStream outStream = new FileStream(tempFileName, FileMode.Create);
            StreamWriter streamWriter = new StreamWriter(outStream);

            streamWriter.Write(sb.ToString());

            streamWriter.Close();
            outStream.Close();

            // Open output
            Rave.Controls.Forms.Popups.frmReport frmRep = new Rave.Controls.Forms.Popups.frmReport(m_name + " Report");
            frmRep.SetURL(tempFileName);
            frmRep.Show();
        }

        public void Shutdown()
        {

        }
        #endregion

        /// <summary>
        /// Recurses through child nodes, adding a bank without looking inside it for further banks.
        /// </summary>
        private static void GetBanks(EditorTreeNode etn, ref ArrayList banks)
        {
            BankNode node = etn as BankNode;

            if (node != null)
            {
                banks.Add(node);
            }
            else
            {
                foreach (EditorTreeNode treeNode in etn.Nodes)
                {
                    GetBanks(treeNode, ref banks);
                }
            }
        }

        /// <summary>
        /// A base name with n recorded variations is expected to have each of 1 to n. For example,
        /// 01 and 03 give n = 2, so 2 is reported missing, but 3 is not flagged. A duplicated 01,
        /// 01 also gives n = 2 and reports 2 missing.
        /// </summary>
        private void CheckMissingVariations(StringBuilder sb, BankNode bank)
        {
            foreach (KeyValuePair<string, List<int>> pair in m_namesUsed)
            {
                for (int i = 1; i <= pair.Value.Count; i++)
                {
                    if (!pair.Value.Contains(i))
                    {
                        sb.AppendLine("Missing varaition " + pair.Key + "_" + i + "in " + bank.FullPath);
                    }
                }
            }
        }

        /// <summary>
        /// Expects names of at least four characters and removes the last four as the extension.
        /// </summary>
        private void CheckName(WaveNode wn, StringBuilder sb) 
        {
            String name = wn.GetObjectName();
            // Remove .WAV
            name = name.Substring(0, name.Length - 4);

            // With no underscore, the whole name is the base name.
            int baseEnd = name.LastIndexOf("_");
            String baseName = baseEnd >= 0 ? name.Substring(0, baseEnd) : name;
            // The checks run in order (length, then base name, then suffix), and only the first
            // one that fails is reported.
            if (name.Length > 63)
            {
                sb.AppendLine("Name longer than 63 characters: " + wn.FullPath);
            }
            else if (!m_validNames.Contains(baseName))
            {
                sb.AppendLine("Base name not found: " + wn.FullPath);
            }
            // Get the position of the last underscore
            else
            {
                int lastUnderscore = name.LastIndexOf("_");

                // The part after the last underscore must be exactly two characters. For example,
                // DOOR_OPEN_03 gives base DOOR_OPEN and suffix 03.
                if ((name.Length - (lastUnderscore + 1)) != 2)
                {
                    sb.AppendLine("Invalid name format: " + wn.FullPath);
                }
                else
                {
                    String variationString = name.Substring(name.Length - 2);
                    int variation;
                    try
                    {
                        // A suffix such as AB fails to parse and is reported. A suffix of 00
                        // becomes 0, which counts toward n but is never matched by the check that
                        // starts at 1.
                        variation = Int32.Parse(variationString);
                    }
                    catch
                    {
                        sb.AppendLine("Invalid variation number: " + wn.FullPath);
                        return;
                    }

                    // If name used already then add to list of variations
                    if (m_namesUsed.ContainsKey(baseName))
                    {
                        m_namesUsed[baseName].Add(variation);
                    }
                    // If name is new then create new list
                    else
                    {
                        List<int> newList = new List<int>();
                        newList.Add(variation);
                        m_namesUsed.Add(baseName, newList);
                    }
                }
            }
        }
    }
}
