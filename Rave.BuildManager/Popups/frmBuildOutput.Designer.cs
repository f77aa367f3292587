using Rave.BuildManager.Infrastructure.Types;
namespace Rave.BuildManager.Popups
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.ComponentModel;
    using System.Windows.Forms;
    using System.Xml.Linq;


    public class frmBuildOutput : Form
    {
        public frmBuildOutput( String name )
        {
            InitializeComponent( );
            Text += " - " + name;
            ms_instances.Add( this );
        }

        public static void CloseAllBuildWindows( )
        {
            foreach ( frmBuildOutput instance in ms_instances )
                instance.Close( );
            ms_instances.Clear( );
        }

        /// <param name="outputs"></param>
        /// <param name="summaryElement"></param>
        public void Add( IEnumerable<BuildOutputElement> outputs, XElement summaryElement )
        {
            m_buildOutput.Add( outputs, summaryElement );
        }
        
        /// <param name="disposing"></param>
        protected override void Dispose( Boolean disposing )
        {
            if ( disposing )
                m_buildOutput.Dispose( );
            base.Dispose( disposing );
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmBuildOutput));
            this.m_buildOutput = new ctrlSoundBuilderOutput();
            this.SuspendLayout();
            // 
            // m_buildOutput
            // 
            this.m_buildOutput.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_buildOutput.Location = new System.Drawing.Point(0, 0);
            this.m_buildOutput.Name = "m_buildOutput";
            this.m_buildOutput.Size = new System.Drawing.Size(544, 246);
            this.m_buildOutput.TabIndex = 0;
            // 
            // frmBuildOutput
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(544, 246);
            this.Controls.Add(this.m_buildOutput);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "frmBuildOutput";
            this.Text = "Build Output";
            this.ResumeLayout(false);

        }

        #region Private Fields
        private ctrlSoundBuilderOutput m_buildOutput;
        private static readonly List<frmBuildOutput> ms_instances = new List<frmBuildOutput>( );
        #endregion
    }
}
