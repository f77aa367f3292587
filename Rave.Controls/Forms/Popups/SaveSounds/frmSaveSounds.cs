using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using rage.ToolLib.Logging;
using Rave.Metadata.Infrastructure.Interfaces;
using Rave.Types;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Utils;

namespace Rave.Controls.Forms.Popups.SaveSounds
{
    /// <summary>
    /// Lists the banks that can be saved, checked in or reverted, by metadata type. Dirty banks
    /// start ticked for saving. Banks to check in need a comment and must validate and compile
    /// before the dialog closes with OK.
    /// </summary>
    public class frmSaveSounds : Form
    {
        /// <summary>
        /// These indices must match the order the columns are added below: Type, Bank, Save, Check
        /// in, Revert.
        /// </summary>
        private const int SaveColumn = 2;
        private const int CheckInColumn = 3;
        private const int RevertColumn = 4;

        private readonly ILog m_log;
        private readonly IXmlBankMetaDataCompiler m_compiler;
        private readonly DataGridView m_grid;
        private readonly TextBox m_comment;

        public frmSaveSounds(ILog log, Dictionary<string, List<IXmlBank>> banks, IXmlBankMetaDataCompiler compiler)
        {
            m_log = log;
            m_compiler = compiler;
            BanksToSave = new List<IXmlBank>();
            BanksToCheckIn = new List<IXmlBank>();
            BanksToUndoCheckOut = new List<IXmlBank>();

            Text = "Save / Check In";
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(640, 420);

            m_grid = new DataGridView
            {
                Location = new Point(10, 10), Size = new Size(620, 290),
                Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right,
                AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
            };
            m_grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Type", ReadOnly = true });
            m_grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Bank", ReadOnly = true });
            m_grid.Columns.Add(new DataGridViewCheckBoxColumn { HeaderText = "Save" });
            m_grid.Columns.Add(new DataGridViewCheckBoxColumn { HeaderText = "Check in" });
            m_grid.Columns.Add(new DataGridViewCheckBoxColumn { HeaderText = "Revert" });
            foreach (KeyValuePair<string, List<IXmlBank>> pair in banks)
            {
                foreach (IXmlBank bank in pair.Value)
                {
                    // Save starts ticked for dirty banks; Check in and Revert always start
                    // unticked.
                    int row = m_grid.Rows.Add(pair.Key, bank.Name, bank.IsDirty, false, false);
                    // The row's Tag holds the bank so Ticked can map rows back to banks.
                    m_grid.Rows[row].Tag = bank;
                }
            }

            var commentLabel = new Label { Text = "Check in comment:", Location = new Point(10, 308), AutoSize = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Left };
            m_comment = new TextBox { Location = new Point(10, 328), Size = new Size(620, 45), Multiline = true, Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right };
            var okButton = new Button { Text = "OK", Location = new Point(470, 384), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(555, 384), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            okButton.Click += OnOk;

            Controls.Add(m_grid);
            Controls.Add(commentLabel);
            Controls.Add(m_comment);
            Controls.Add(okButton);
            Controls.Add(cancelButton);
            CancelButton = cancelButton;
        }

        public List<IXmlBank> BanksToSave { get; private set; }
        public List<IXmlBank> BanksToCheckIn { get; private set; }
        public List<IXmlBank> BanksToUndoCheckOut { get; private set; }

        public string Comment
        {
            get { return m_comment.Text; }
        }

        private void OnOk(object sender, EventArgs e)
        {
            // Commits a checkbox still in edit, or its last click might be missing from the cell
            // value.
            m_grid.EndEdit();
            // The lists are filled before the checks; when a check fails they stay filled but the
            // dialog doesn't close with OK.
            BanksToSave = Ticked(SaveColumn);
            BanksToCheckIn = Ticked(CheckInColumn);
            BanksToUndoCheckOut = Ticked(RevertColumn);

            // A comment is needed only when something is checked in, and whitespace alone counts
            // as none.
            if (BanksToCheckIn.Count > 0 && string.IsNullOrWhiteSpace(Comment))
            {
                MessageBox.Show(this, "Please enter a comment for the check in.", Text);
                return;
            }
            // The same bank ticked for both check in and revert is refused.
            if (BanksToCheckIn.Intersect(BanksToUndoCheckOut).Any())
            {
                MessageBox.Show(this, "A bank can't be both checked in and reverted.", Text);
                return;
            }
            // Checking stops at the first bank that fails; the failure is logged.
            if (!CheckBanks(BanksToCheckIn))
            {
                return;
            }

            // This is the only path that closes with OK. Banks only being saved are never
            // validated or compiled.
            DialogResult = DialogResult.OK;
        }

        private List<IXmlBank> Ticked(int column)
        {
            // true.Equals treats an unedited null cell the same as false, with no cast.
            return m_grid.Rows.Cast<DataGridViewRow>().Where(row => true.Equals(row.Cells[column].Value)).Select(row => (IXmlBank)row.Tag).ToList();
        }

        /// <summary>
        /// Each object or template bank must validate; object banks must also compile.
        /// </summary>
        private bool CheckBanks(IEnumerable<IXmlBank> banks)
        {
            foreach (IXmlBank bank in banks)
            {
                m_log.Information("Checking " + bank.FilePath);
                var objectBank = bank as IObjectBank;
                var templateBank = bank as ITemplateBank;
                // A bank that is neither an object nor a template bank skips validation.
                if ((objectBank != null && !objectBank.Validate()) || (templateBank != null && !templateBank.Validate()))
                {
                    m_log.Error(bank.Name + " is not valid");
                    return false;
                }
                // Only object banks with a metadata file and a manager for their type are
                // compiled; others pass on validation alone.
                if (objectBank != null && bank.MetadataFile != null && m_compiler.MetadataManagers.ContainsKey(bank.Type))
                {
                    // Compile errors are reported through the error manager as they happen.
                    int errorCount = ErrorManager.NumErrors;
                    TypeUtils.CompileMetadataInMemory(m_compiler, new List<IXmlBank> { bank }, bank.MetadataFile);
                    // Success is judged by the error count, so any error raised during the compile
                    // fails this bank.
                    if (ErrorManager.NumErrors != errorCount)
                    {
                        m_log.Error(bank.Name + " did not compile");
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
