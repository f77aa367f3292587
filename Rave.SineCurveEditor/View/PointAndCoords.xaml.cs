using System.Windows;
using System.Windows.Controls;

namespace Rave.SineCurveEditor.View
{
    /// <summary>
    /// The point shown on the sine curve under the mouse, with its coordinates beside it (to its right,
    /// or to its left once ChangeAltCoorsPosition has moved them there).
    /// </summary>
    public partial class PointAndCoords : UserControl
    {
        private const double GAP = 8;

        private bool m_isLeft;

        public PointAndCoords()
        {
            InitializeComponent();
        }

        public string Text
        {
            get { return coordsText.Text; }
            set { coordsText.Text = value; }
        }

        /// <summary>
        /// The coordinates label.
        /// </summary>
        public FrameworkElement Coords
        {
            get { return coords; }
        }

        /// <summary>
        /// Moves the coordinates to the other side of the point (when the plotter clips them).
        /// </summary>
        public void ChangeAltCoorsPosition()
        {
            m_isLeft = !m_isLeft;
            Canvas.SetLeft(coords, m_isLeft ? -GAP - coords.ActualWidth : GAP);
        }
    }
}
