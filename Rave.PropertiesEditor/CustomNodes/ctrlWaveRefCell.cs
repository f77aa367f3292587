using System;
using System.Windows.Forms;

namespace Rave.PropertiesEditor.CustomNodes
{
    /// <summary>
    /// Link cell of a wave reference field (a WaveName and BankName pair), or of a bank reference
    /// when the field's units are BankRef; clicking it asks to show the wave (or bank).
    /// </summary>
    class ctrlWaveRefCell : ctrlWaveBaseRefCell, IFieldCell
    {
        public CellType Type
        {
            get { return m_fieldInstance != null && m_fieldInstance.Units == "BankRef" ? CellType.BANKREF : CellType.WAVEREF; }
        }

        public event Action<string, string> OnWaveRefClick;

        public override void SetValue()
        {
            m_waveName = null;
            m_bankPath = null;
            if (m_fieldNode == null || !m_fieldNode.HasChildNodes)
            {
                Value = "not set";
                return;
            }
            if (m_fieldInstance.Units == "BankRef")
            {
                m_bankPath = m_fieldNode.InnerText;
                Value = m_bankPath;
                return;
            }
            foreach (System.Xml.XmlNode child in m_fieldNode.ChildNodes)
            {
                if (child.Name == "WaveName")
                {
                    m_waveName = child.InnerText;
                }
                else if (child.Name == "BankName")
                {
                    m_bankPath = child.InnerText;
                }
            }
            Value = m_bankPath + "\\" + m_waveName;
            ToolTipText = Value.ToString();
        }

        protected override void OnClick(DataGridViewCellEventArgs e)
        {
            base.OnClick(e);
            if (OnWaveRefClick != null && m_bankPath != null)
            {
                OnWaveRefClick(m_bankPath, m_waveName);
            }
        }
    }
}
