/*
 * Lays out a NumericUpDown 120 wide at the left and a units label at x 124, inside a 180 by 22
 * control. Its anchors stretch the number box and keep the label on the right when the control is
 * resized. Both controls are protected fields, reachable from derived editors.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Rave.PropertiesEditor.CustomNodes
{
    /// <summary>
    /// A number box with the field's units beside it.
    /// </summary>
    [DesignerCategory("code")]
    public class NumericEditor : UserControl
    {
        protected NumericUpDown m_numeric;
        protected Label m_units;

        public NumericEditor()
        {
            m_numeric = new NumericUpDown { Location = new Point(0, 0), Width = 120, Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top };
            m_units = new Label { AutoSize = true, Location = new Point(124, 3), Anchor = AnchorStyles.Right | AnchorStyles.Top };
            Controls.Add(m_numeric);
            Controls.Add(m_units);
            Size = new Size(180, 22);
        }
    }
}
