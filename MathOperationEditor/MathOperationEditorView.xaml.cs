using System.Windows.Controls;

namespace MathOperationEditor
{
    /// <summary>
    /// The math operations of an object, over a MathOperationEditorViewModel (its DataContext).
    /// </summary>
    public partial class MathOperationEditorView : UserControl
    {
        public MathOperationEditorView()
        {
            InitializeComponent();
        }
    }
}
