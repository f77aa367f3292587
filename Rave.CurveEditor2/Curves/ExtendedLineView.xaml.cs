/*
 * Code-behind for the extended line view; it only loads its XAML.
 */
using System.Windows.Controls;

namespace Rave.CurveEditor2.Curves
{
    public partial class ExtendedLineView : UserControl
    {
        public ExtendedLineView()
        {
            InitializeComponent();
        }
    }
}
