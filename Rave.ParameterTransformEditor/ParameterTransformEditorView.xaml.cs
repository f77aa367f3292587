using System.Windows.Controls;

namespace Rave.ParameterTransformEditor
{
    /// <summary>
    /// The parameter transforms of an object, over a ParameterTransformEditorViewModel (its DataContext).
    /// </summary>
    public partial class ParameterTransformEditorView : UserControl
    {
        public ParameterTransformEditorView()
        {
            InitializeComponent();
        }
    }
}
