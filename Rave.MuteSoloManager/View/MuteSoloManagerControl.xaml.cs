using System.Windows.Controls;

namespace Rave.MuteSoloManager.View
{
    /// <summary>
    /// The muted and soloed objects and the solo mode.
    /// </summary>
    public partial class MuteSoloManagerControl : UserControl
    {
        public MuteSoloManagerControl()
        {
            InitializeComponent();
        }
    }
}
