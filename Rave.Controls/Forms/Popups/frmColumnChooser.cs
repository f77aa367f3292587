using System.Drawing;
using System.Windows.Forms;

namespace Rave.Controls.Forms.Popups
{
    /// <summary>
    /// Ticks which columns of a grid are shown.
    /// </summary>
    public class frmColumnChooser : Form
    {
        public frmColumnChooser(DataGridViewColumnCollection columns)
        {
            Text = "Columns";
            ClientSize = new Size(250, 350);
            var list = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
            foreach (DataGridViewColumn column in columns)
            {
                list.Items.Add(column.HeaderText, column.Visible);
            }
            // ItemCheck fires before the tick changes, so the new state comes from e.NewValue.
            // Item indexes match column indexes because items were added in collection order.
            list.ItemCheck += (sender, e) => columns[e.Index].Visible = e.NewValue == CheckState.Checked;
            Controls.Add(list);
        }
    }
}
