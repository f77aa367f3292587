using System.Windows.Controls;

namespace Rave.ObjectSetEditor.View
{
    /// <summary>
    /// The entries of an object set, over an ObjectSetEditorViewModel (its DataContext).
    /// </summary>
    public partial class ObjectSetEditorView : UserControl
    {
        public ObjectSetEditorView()
        {
            InitializeComponent();
        }
    }
}
