using System.ComponentModel;
using System.Windows.Forms;

namespace Rave.PropertiesEditor.CustomNodes
{
    /// <summary>
    /// The slider of a SliderEditor. One that is only drawn into a cell (not edited) takes no focus.
    /// </summary>
    [DesignerCategory("code")]
    public class CustomSlider : TrackBar
    {
        public void Setup(bool draw)
        {
            SetStyle(ControlStyles.Selectable, !draw);
        }
    }
}
