/*
 * Fills a list box with metadata compiler output and ends each batch with a one-line summary. Add
 * lists every build output element and sends each compiler or translation error to ErrorManager
 * with any type, file and object context. It also counts errors and warnings in two fields, then
 * calls ShowSummary. ShowSummary takes its counts from the summary XML when one is given and falls
 * back to those fields otherwise, so it must run after the loop. Ctrl+C copies the selected lines
 * to the clipboard.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Text;
using Rave.BuildManager.Infrastructure.Types;
using Rave.BuildManager.Infrastructure.Enums;
using System.Xml.Linq;
using Rave.Utils;

namespace Rave.BuildManager.Popups
{
    /// <summary>
    /// Displays output information for the Metadata Compiler
    /// </summary>
    public partial class ctrlSoundBuilderOutput : UserControl
    {
        /// <summary>
        /// Counts from the latest Add call only; ShowSummary reads them only when it receives no
        /// summary element.
        /// </summary>
        private uint m_numErrors;
        private uint m_numWarnings;

        /// <summary>
        /// Constructor
        /// </summary>
        public ctrlSoundBuilderOutput()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Will add multiple build outputs to the list view
        /// </summary>
        /// <param name="buildOutputElements">The elements to add</param>
        /// <param name="summaryElement">Summary element containing error/warning information</param>
        public void Add(IEnumerable<BuildOutputElement> buildOutputElements, XElement summaryElement)
        {
            // Reset
            m_numErrors = 0;
            // Only the counters reset; list items are never cleared here, so output from repeated
            // calls accumulates.
            m_numWarnings = 0;

            // Iterate through the individual elements
            foreach (BuildOutputElement element in buildOutputElements)
            {
                // Add the build output element itself
                lbOutput.Items.Add(element);

                // Other element types are listed but neither counted nor reported.
                switch (element.OutputElementType)
                {
                    case ElementType.CompilerError:
                    case ElementType.TranslationError:
                        // Add the message
                        // Add additional information
                        string fileName;
                        string typeName;
                        string objectName;
                        // Any of the three context parts may come back empty, and each empty part
                        // is left out of the message.
                        element.GetFriendlyContextElements(out fileName, out typeName, out objectName);

                        // For example, message "Bad value" with only typeName "Sound" set gives
                        // "Bad value", a blank line, then "Type: Sound".
                        StringBuilder sb = new StringBuilder(element.Message);
                        sb.Append(Environment.NewLine);
                        sb.Append(Environment.NewLine);
                        if (!string.IsNullOrEmpty(typeName))
                        {
                            sb.Append(string.Format("Type: {0}", typeName));
                            sb.Append(Environment.NewLine);
                        }
                        if (!string.IsNullOrEmpty(fileName))
                        {
                            sb.Append(string.Format("File: {0}", fileName));
                            sb.Append(Environment.NewLine);
                        }
                        if (!string.IsNullOrEmpty(objectName))
                        {
                            sb.Append(string.Format("Object: {0}", objectName));
                            sb.Append(Environment.NewLine);
                        }
                    
                        // ErrorManager is called once per error, as each one is met, before the
                        // summary line is added.
                        ErrorManager.HandleError(sb.ToString(),false);

                        // Increment
                        m_numErrors++;
                        break;

                    case ElementType.CompilerWarning:
                        m_numWarnings += 1;
                        break;
                }
            }
            // Add summary
            ShowSummary(summaryElement);
        }

        /// <summary>
        /// Updates the summary element with the info
        /// </summary>
        /// <param name="summaryElement">The summary element</param>
        private void ShowSummary(XContainer summaryElement)
        {
            uint errors = 0;
            uint warnings = 0;
            uint numObjectsCompiled = 0;
            uint averageObjectSize = 0; 
            uint largestObjectSize = 0;
            string largestObjectName = string.Empty;

            // First see if we actually got summary information
            if (summaryElement != null)
            {
                // Child elements with other names are ignored; uint.Parse throws on a non-numeric
                // or negative value.
                foreach (XElement element in summaryElement.Elements())
                {
                    string elementName = element.Name.ToString();
                    switch (elementName)
                    {
                        case "ObjectsCompiled":
                            numObjectsCompiled = uint.Parse(element.Value);
                            break;
                        // Errors and Exceptions are summed, e.g. Errors 2 and Exceptions 1 report
                        // 3, while the other fields keep the last value seen.
                        case "Errors":
                        case "Exceptions":
                            errors += uint.Parse(element.Value);
                            break;
                        case "Warnings":
                            warnings = uint.Parse(element.Value);
                            break;
                        case "AverageObjectSize":
                            averageObjectSize = uint.Parse(element.Value);
                            break;
                        case "LargestObjectSize":
                            // This element needs a name attribute, since Value is read from the
                            // attribute directly.
                            largestObjectName = element.Attribute("name").Value;
                            largestObjectSize = uint.Parse(element.Value);
                            break;
                    }
                }
            }
            else
            {
                // This was probably caused by an abort, just show the last received errors
                errors = m_numErrors;
                // Without a summary only counts are known, and the largest object name stays
                // empty, so the compile details are skipped below.
                warnings = m_numWarnings;
            }

            // Build the string
            StringBuilder sb = new StringBuilder("Done - ");
            // A compile run is recognised by a non-empty largest object name, so a summary with no
            // LargestObjectSize shows only error and warning counts.
            bool IsCompileOperation = !string.IsNullOrEmpty(largestObjectName);

            if (IsCompileOperation)
            {
                sb.Append(numObjectsCompiled);
                sb.Append(" objects compiled. ");
            }
            sb.Append(errors);
            sb.Append(" error(s). ");
            sb.Append(warnings);
            sb.Append(" warning(s). ");

            if (IsCompileOperation)
            {
                sb.Append("Average Object Size = ");
                sb.Append(averageObjectSize);
                sb.Append(" bytes. Largest Object = ");
                sb.Append(largestObjectName);
                // Example: "Done - 10 objects compiled. 0 error(s). 2 warning(s). Average Object
                // Size = 512 bytes. Largest Object = X (2048 bytes)."
                sb.Append(string.Format(" ({0} bytes).", largestObjectSize));
            }

            lbOutput.Items.Add(sb.ToString());
        }

        #region Event Handlers
        /// <summary>
        /// Translate ctrl + C presses into copying to the clipboard
        /// </summary>
        private void lbOutput_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Copying only happens for Ctrl+C with at least one line selected; other keys are left
            // to the list box.
            if (e.Control && e.KeyCode == Keys.C)
            {
                if(lbOutput.SelectedItems.Count > 0)
                {
                    string clipboardString = "";

                    //Grab all of the strings from the multipleselections
                    for(int iPos = 0; iPos < lbOutput.SelectedItems.Count; iPos++)
                    {
                        // SelectedIndices gives each selected item's index in the list, and each
                        // item's ToString text is used, followed by '\n' including after the last
                        // line.
                        int idx = lbOutput.SelectedIndices[iPos];
                        clipboardString += lbOutput.Items[idx].ToString() + '\n';
                    }
                    Clipboard.SetDataObject(clipboardString);
                }
            }
        }
        #endregion
    }
}
