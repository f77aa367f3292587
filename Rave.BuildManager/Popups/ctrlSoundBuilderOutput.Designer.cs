namespace Rave.BuildManager.Popups
{
    partial class ctrlSoundBuilderOutput
    {
        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lbOutput = new System.Windows.Forms.ListBox();
            this.lblStatus = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lbOutput
            // 
            this.lbOutput.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lbOutput.Location = new System.Drawing.Point(0, 16);
            this.lbOutput.Name = "lbOutput";
            this.lbOutput.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.lbOutput.Size = new System.Drawing.Size(512, 134);
            this.lbOutput.TabIndex = 0;
            this.lbOutput.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lbOutput_KeyDown);
            // 
            // lblStatus
            // 
            this.lblStatus.BackColor = System.Drawing.SystemColors.Control;
            this.lblStatus.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblStatus.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblStatus.ForeColor = System.Drawing.Color.Black;
            this.lblStatus.Location = new System.Drawing.Point(0, 0);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(512, 16);
            this.lblStatus.TabIndex = 2;
            this.lblStatus.Text = "Metadata Compiler Output";
            this.lblStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // ctrlSoundBuilderOutput
            // 
            this.Controls.Add(this.lbOutput);
            this.Controls.Add(this.lblStatus);
            this.Name = "ctrlSoundBuilderOutput";
            this.Size = new System.Drawing.Size(512, 150);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ListBox lbOutput;
        private System.Windows.Forms.Label lblStatus;    }
}
