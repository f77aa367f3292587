using System.Windows.Controls;
using WPFToolLib.Extensions;

namespace Rave.ParameterTransformEditor.Editing
{
    /// <summary>
    /// View for a parameter transform output and its output variable.
    /// </summary>
    public partial class OutputView : UserControl
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public OutputView()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Respond to output variable selection changes.  Update view model 
        /// appropriately.
        /// </summary>
        private void OutputVariableSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A change that only deselects has no added items, so the current output variable is
            // kept.
            if (e.AddedItems.Count > 0)
            {
                var output = this.FindDataContext<ParameterTransformOutput>();
                if (output != null)
                {
                    // An item that is not a string sets the output variable to null.
                    output.OutputVariable = e.AddedItems[0] as string;
                }
            }
        }
    }
}
