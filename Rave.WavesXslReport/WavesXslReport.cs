/*
 * Builds a report by merging pending-wave XML data, running it through an XSL stylesheet, writing
 * the result to a temp file and opening that file with the shell. Init copies the child elements
 * of the plugin settings into fields, then Validate decides whether the plugin is usable;
 * DisplayResults depends on those fields being set. The input data comes from exactly one
 * configured source: either a combiner run over a built waves pack list file, or every .xml file
 * in a pending waves directory merged under a new PendingWaves root. An optional chosen pack and
 * the configured platform are passed to the stylesheet as parameters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Xsl;
using rage.ToolLib;
using rage.ToolLib.CmdLine;
using rage.ToolLib.WavesFiles;
using Rave.Instance;
using Rave.ObjectBrowser.Infrastructure.Interfaces;
using Rave.Plugins.Infrastructure.Interfaces;
using Rave.Utils;
using Rave.WaveBrowser.Infrastructure.Interfaces;

namespace Rave.WavesXslReport
{
    public class WavesXslReport : IRAVEReportPlugin
    {
        #region Consts
        /// <summary>
        /// Element names accepted in the settings node; if parsing a child's name throws, Init
        /// reports it and fails.
        /// </summary>
        private enum ParseTokens
        {
            Name,
            BuiltWavesPackListFile,
            PendingWavesDirectory,
            XslPath,
            Platform,
            OutputType,
            PromptForPack,
        }

        /// <summary>
        /// Member names are written verbatim as the output file's extension.
        /// </summary>
        private enum OutputType
        {
            html,
            xml,
            csv,
            txt,
        }
        #endregion Consts

        #region Variables
        private string m_builtWavesPackListFile;
        private string m_name;
        private OutputType m_outputType;
        private string m_pendingWavesDirectory;
        private string m_platform;
        private bool m_promptForPack;
        private string m_xslPath;
        #endregion Variables

        #region IRAVEPlugin Methods
        public string GetName()
        {
            return m_name;
        }

        public bool Init(XmlNode settings)
        {
            // Used when no OutputType setting is present.
            m_outputType = OutputType.txt;

            foreach (XmlNode setting in settings.ChildNodes)
            {
                try
                {
                    switch (Enum<ParseTokens>.Parse(setting.Name))
                    {
                        case ParseTokens.Name:
                            m_name = setting.InnerText;
                            break;
                        case ParseTokens.BuiltWavesPackListFile:
                            m_builtWavesPackListFile = setting.InnerText;
                            break;
                        case ParseTokens.PendingWavesDirectory:
                            m_pendingWavesDirectory = setting.InnerText;
                            break;
                        case ParseTokens.XslPath:
                            m_xslPath = setting.InnerText;
                            break;
                        case ParseTokens.Platform:
                            m_platform = setting.InnerText;
                            break;
                        case ParseTokens.OutputType:
                            // html is passed as the fallback here, which differs from the txt
                            // default used when the setting is absent.
                            m_outputType = Enum<OutputType>.TryParse(setting.InnerText, true, OutputType.html);
                            break;
                        case ParseTokens.PromptForPack:
                            // bool.Parse throws on text other than true or false, so a bad value
                            // lands in the catch and is reported as an unrecognised setting.
                            m_promptForPack = bool.Parse(setting.InnerText);
                            break;
                    }
                }
                catch
                {
                    // Any exception in the switch ends up here, and the first bad setting stops
                    // parsing of the rest.
                    ErrorManager.HandleError(String.Format("Unrecognised setting: \"{0}\" encountered in Rave.WavesXslReport plugin settings", setting.Name), false);
                    return false;
                }
            }
            // Only reached when every setting parsed.
            return Validate();
        }

        public void DisplayResults(IWaveBrowser waveBrowser, Dictionary<string, IObjectBrowser> browsers)
        {
            string tempPath = Path.GetTempPath();
            string pendingWavesFile;
            if (!string.IsNullOrEmpty(m_builtWavesPackListFile))
            {
                WavesFileCombiner combiner = new WavesFileCombiner();
                // The file path returned by the combiner becomes the transform input.
                pendingWavesFile = combiner.Run(m_builtWavesPackListFile, tempPath, null);
            }
            else
            {
                // The merged data is written to a fixed temp path, so each run overwrites the
                // previous one.
                pendingWavesFile = Path.Combine(tempPath, "PendingWaves.xml");
                // GetFiles is not recursive, and the extension test ignores case, so "A.XML" is
                // included.
                List<String> pendingWavesFiles = Directory.GetFiles(m_pendingWavesDirectory).Where(file => file.EndsWith(".xml", StringComparison.OrdinalIgnoreCase)).ToList();
                XElement newDataSrc = new XElement("PendingWaves");
                foreach (string file in pendingWavesFiles)
                {
                    XDocument pwDoc = XDocument.Load(file);
                    // Sometimes the document load yields a null root element; rather than breaking
                    // the report, simply skip merging in any bogus document
                    if (pwDoc.Root != null && pwDoc.Root.Name == "PendingWaves")
                    {
                        foreach (XElement elem in pwDoc.Root.Elements())
                        {
                            // Children are appended in the order GetFiles returns the files.
                            newDataSrc.Add(elem);
                        }
                    }
                }
                XDocument pwData = new XDocument(
                  newDataSrc);
                pwData.Save(pendingWavesFile);
            }

            XslCompiledTransform transform = new XslCompiledTransform();
            transform.Load(m_xslPath);

            // Stays null unless prompting is enabled.
            string packToDisplay = null;
            if (m_promptForPack)
            {
                using (SelectPack userWindow = new SelectPack(waveBrowser.GetPendingWaveLists()))
                {
                    userWindow.ShowDialog(RaveInstance.ActiveWindow);
                    packToDisplay = userWindow.SelectedPack;
                }
            }

            bool platformOnly = !string.IsNullOrEmpty(m_platform);
            // For example, platform "Next Gen" with html output gives
            // "Rave_NextGen_WavesXslReport.html". An empty platform with the txt default gives
            // "Rave__WavesXslReport.txt".
            string outputPath = Path.Combine(tempPath, string.Format("Rave_{0}_WavesXslReport.{1}", m_platform, m_outputType).Replace(" ", String.Empty));
            using (FileStream outputFile = File.Open(outputPath, FileMode.Create, FileAccess.Write))
            {
                // Cloned so that setting Indent does not alter the stylesheet's own settings.
                // CloseOutput is false so that disposing the writer leaves the stream open for the
                // flush below and for the outer using.
                XmlWriterSettings settings = transform.OutputSettings.Clone();
                settings.Indent = true;
                settings.CloseOutput = false;
                using (XmlWriter writer = XmlWriter.Create(outputFile, settings))
                {
                    // The parameters go in the empty namespace as "pack" and "platform". The
                    // stylesheet must declare them to use them.
                    if (packToDisplay != null || platformOnly)
                    {
                        XsltArgumentList argList = new XsltArgumentList();
                        if (packToDisplay != null)
                        {
                            argList.AddParam("pack", string.Empty, packToDisplay);
                        }
                        if (platformOnly)
                        {
                            argList.AddParam("platform", string.Empty, m_platform);
                        }
                        transform.Transform(pendingWavesFile, argList, writer);
                    }
                    else
                    {
                        transform.Transform(pendingWavesFile, writer);
                    }

                    writer.Flush();
                }
                outputFile.Flush();
            }

            NoOutputCommandExecutor cmdLine = new NoOutputCommandExecutor();
            // The empty quoted title stops start from treating the quoted path as a window title,
            // so the file opens in its associated application.
            cmdLine.Execute("cmd", "/c start \"\" \"" + outputPath + "\"");
        }

        /// <summary>
        /// Requires a name and an existing XSL file, plus exactly one data source that exists. For
        /// example, a directory that exists together with a pack list file is still rejected.
        /// </summary>
        private bool Validate()
        {
            if (string.IsNullOrEmpty(m_name) || string.IsNullOrEmpty(m_xslPath) || !File.Exists(m_xslPath))
            {
                return false;
            }

            if (string.IsNullOrEmpty(m_pendingWavesDirectory) && string.IsNullOrEmpty(m_builtWavesPackListFile))
            {
                return false;
            }

            if (!string.IsNullOrEmpty(m_builtWavesPackListFile) && !File.Exists(m_builtWavesPackListFile))
            {
                return false;
            }

            if (!string.IsNullOrEmpty(m_pendingWavesDirectory) && !Directory.Exists(m_pendingWavesDirectory))
            {
                return false;
            }

            // Having both sources set is rejected even when both exist.
            if (!string.IsNullOrEmpty(m_pendingWavesDirectory) &&
                !string.IsNullOrEmpty(m_builtWavesPackListFile))
            {
                return false;
            }

            return true;
        }
        #endregion IRAVEPlugin Methods

        #region Object Overrides
        /// <summary>
        /// Returns the configured name, the same value as GetName.
        /// </summary>
        public override string ToString()
        {
            return m_name;
        }
        #endregion Object Overrides
    }
}
