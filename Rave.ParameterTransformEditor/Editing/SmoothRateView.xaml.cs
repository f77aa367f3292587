/*
 * Code-behind for a WPF user control whose constructor only loads its XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace Rave.ParameterTransformEditor.Editing
{
    /// <summary>
    /// Interaction logic for SmoothRateView.xaml
    /// </summary>
    public partial class SmoothRateView : UserControl
    {
        public SmoothRateView()
        {
            // Builds the elements declared in XAML; without this call the control shows nothing.
            InitializeComponent();
        }
    }
}
