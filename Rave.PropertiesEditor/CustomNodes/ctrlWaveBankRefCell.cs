/*
 * Grid link cell that shows the bank path of a wave-bank reference field. SetValue reads the path
 * from the field's XML node, which can hold it as plain text or inside a child element. With no
 * field node or no children it shows "not set". A click passes the stored bank path to
 * OnWaveBankRefClick subscribers.
 */
using Rave.PropertiesEditor.Infrastructure.Interfaces;
using Rave.PropertiesEditor.PropertiesTree.Nodes;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.TypeDefinitions.Infrastructure.Interfaces;

namespace Rave.PropertiesEditor.CustomNodes
{
    class ctrlWaveBankRefCell : ctrlWaveBaseRefCell, IFieldCell
    {
	    #region IFieldCell

	    public CellType Type { get { return CellType.BANKREF; } }

	    #endregion

	    #region IWaveRef

	    public override void SetValue()
	    {
		    if (m_fieldNode != null && m_fieldNode.HasChildNodes)
		    {
				// With BankRef units the node's own text is the path; otherwise the first child's
				// name decides which child holds it.
				if (m_fieldInstance.Units == "BankRef")
				{
					m_bankPath = m_fieldNode.InnerText;
				}
				else if (m_fieldNode.ChildNodes[0].Name == "WaveName")
				{
					// The first child is WaveName, so the bank path is the second child, the
					// layout Drop writes.
					m_bankPath = m_fieldNode.ChildNodes[1].InnerText;
				}
				else if (m_fieldNode.ChildNodes[0].Name == "BankName")
				{
					m_bankPath = m_fieldNode.ChildNodes[0].InnerText;
				}
				Value = m_bankPath;
			}
			else
		    {
		        Value = "not set";
		    }
	    }

	    #endregion

	    #region Public Interface
		public event System.Action<string> OnWaveBankRefClick;
	    #endregion

		#region Overrides
		protected override void OnClick(System.Windows.Forms.DataGridViewCellEventArgs e)
		{
			base.OnClick(e);
			// The stored path, which may still be null, is passed on.
			if (OnWaveBankRefClick != null)
			{
				OnWaveBankRefClick(m_bankPath);
			}
		}
		#endregion
	}
}
