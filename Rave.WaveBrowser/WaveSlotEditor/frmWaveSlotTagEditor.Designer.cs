using System.Windows.Forms;

namespace Rave.WaveBrowser.WaveSlotEditor
{
    partial class frmWaveSlotTagEditor
    {
        #region Fields

        private Button btnCancel;
        private Button btnOk;
        private ComboBox cbTagName;
        private Label lblName;
        private Label lblValue;
        private ComboBox cbPlatform;
        private Label lblPlatform;
        private TextBox tbValue;

        #endregion

        #region Designer

        /// <summary>
        /// Creates and lays out the form's controls.
        /// </summary>
        private void InitializeComponent()
        {
            btnCancel = new Button();
            btnOk = new Button();
            cbTagName = new ComboBox();
            lblName = new Label();
            lblValue = new Label();
            tbValue = new TextBox();
            cbPlatform = new ComboBox();
            lblPlatform = new Label();
            SuspendLayout();
            // 
            // btnCancel
            // 
            btnCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnCancel.Location = new System.Drawing.Point(273, 110);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(75, 23);
            btnCancel.TabIndex = 0;
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += new System.EventHandler(btnCancel_Click);
            // 
            // btnOk
            // 
            btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnOk.Location = new System.Drawing.Point(192, 110);
            btnOk.Name = "btnOk";
            btnOk.Size = new System.Drawing.Size(75, 23);
            btnOk.TabIndex = 1;
            btnOk.Text = "OK";
            btnOk.UseVisualStyleBackColor = true;
            btnOk.Click += new System.EventHandler(btnOk_Click);
            // 
            // cbTagName
            // 
            cbTagName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            cbTagName.DropDownStyle = ComboBoxStyle.DropDownList;
            cbTagName.Location = new System.Drawing.Point(92, 47);
            cbTagName.Name = "cbTagName";
            cbTagName.Size = new System.Drawing.Size(256, 21);
            cbTagName.TabIndex = 9;
            // 
            // lblName
            // 
            lblName.Location = new System.Drawing.Point(12, 47);
            lblName.Name = "lblName";
            lblName.Size = new System.Drawing.Size(40, 16);
            lblName.TabIndex = 10;
            lblName.Text = "Name:";
            // 
            // lblValue
            // 
            lblValue.AutoSize = true;
            lblValue.Location = new System.Drawing.Point(12, 81);
            lblValue.Name = "lblValue";
            lblValue.Size = new System.Drawing.Size(37, 13);
            lblValue.TabIndex = 11;
            lblValue.Text = "Value:";
            // 
            // tbValue
            // 
            tbValue.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            tbValue.Location = new System.Drawing.Point(92, 74);
            tbValue.Name = "tbValue";
            tbValue.Size = new System.Drawing.Size(256, 20);
            tbValue.TabIndex = 12;
            // 
            // cbPlatform
            // 
            cbPlatform.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            cbPlatform.DropDownStyle = ComboBoxStyle.DropDownList;
            cbPlatform.Location = new System.Drawing.Point(92, 20);
            cbPlatform.Name = "cbPlatform";
            cbPlatform.Size = new System.Drawing.Size(256, 21);
            cbPlatform.TabIndex = 14;
            // 
            // lblPlatform
            // 
            lblPlatform.Location = new System.Drawing.Point(12, 20);
            lblPlatform.Name = "lblPlatform";
            lblPlatform.Size = new System.Drawing.Size(55, 21);
            lblPlatform.TabIndex = 15;
            lblPlatform.Text = "Platform:";
            // 
            // frmWaveSlotTagEditor
            // 
            AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            BackColor = System.Drawing.SystemColors.Control;
            ClientSize = new System.Drawing.Size(360, 145);
            ControlBox = false;
            Controls.Add(cbPlatform);
            Controls.Add(lblPlatform);
            Controls.Add(tbValue);
            Controls.Add(lblValue);
            Controls.Add(cbTagName);
            Controls.Add(lblName);
            Controls.Add(btnOk);
            Controls.Add(btnCancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Name = "frmWaveSlotTagEditor";
            ShowInTaskbar = false;
            SizeGripStyle = SizeGripStyle.Hide;
            Text = "Wave Slot Tag Editor";
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
