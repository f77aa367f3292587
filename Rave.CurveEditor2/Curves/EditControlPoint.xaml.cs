/*
 * Backs a small editor for one control point's coordinates. On load it fills two text boxes with
 * the point's display values rounded to five decimal places. While the user types, it recolors
 * each box, and on OK it writes both values back. A value is valid when it parses as a double and
 * lies within the inclusive Min..Max of the axis reached through the point's Parent.Parent.Parent
 * chain. The typing check only changes colors. OK repeats the check and, on failure, shows a
 * message and leaves the point unchanged. OK and Cancel both end editing by clearing IsEditing on
 * the point.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using WPFToolLib.Extensions;

namespace Rave.CurveEditor2.Curves
{
    public partial class EditControlPoint : UserControl
    {
        /// <summary>
        /// The error colors are fixed and shared by both boxes, while the per-box fields below keep
        /// each box's own colors so they can be restored.
        /// </summary>
        private readonly Brush m_errorForegroundBrush;
        private readonly Brush m_errorBackgroundBrush;

        private readonly Brush m_xValueForegroundBrush;
        private readonly Brush m_xValueBackgroundBrush;

        private readonly Brush m_yValueForegroundBrush;
        private readonly Brush m_yValueBackgroundBrush;

        public EditControlPoint()
        {
            this.InitializeComponent();
            
            // These are read after InitializeComponent, so they hold the colors set in XAML, which
            // are restored when the text becomes valid again.
            this.m_xValueForegroundBrush = this.xValue.Foreground;
            this.m_xValueBackgroundBrush = this.xValue.Background;

            this.m_yValueForegroundBrush = this.yValue.Foreground;
            this.m_yValueBackgroundBrush = this.yValue.Background;

            this.m_errorForegroundBrush = Brushes.Wheat;
            this.m_errorBackgroundBrush = Brushes.Tomato;
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            var dataContext = this.FindDataContext<ControlPoint>();
            var xAxis = dataContext.Parent.Parent.Parent.XAxis;
            var yAxis = dataContext.Parent.Parent.Parent.YAxis;

            double xValue;
            double yValue;
            if (double.TryParse(this.xValue.Text, out xValue) && double.TryParse(this.yValue.Text, out yValue))
            {
                // Both values must be in range, and if either fails, neither is written. For
                // example, with an X axis of 0..10, 10 is accepted and 10.5 is rejected.
                if (xValue >= xAxis.Min && xValue <= xAxis.Max && yValue >= yAxis.Min && yValue <= yAxis.Max)
                {
                    dataContext.XDisplay = xValue;
                    dataContext.YDisplay = yValue;
                    // This is reached only once both coordinates are stored; on any error the
                    // control stays in edit mode.
                    dataContext.IsEditing = false;
                }
                else
                {
                    MessageBox.Show("Coordinate value is outside permitted range", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
            else
            {
                MessageBox.Show("Invalid coordinate value", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            var dataContext = this.FindDataContext<ControlPoint>();
            if (null != dataContext)
            {
                dataContext.IsEditing = false;
            }
        }

        private void OnXValueTextChanged(object sender, TextChangedEventArgs e)
        {
            var dataContext = this.FindDataContext<ControlPoint>();
            var xAxis = dataContext.Parent.Parent.Parent.XAxis;

            double value;
            // Empty text keeps the normal colors, so a cleared box is not flagged while typing,
            // although OK still rejects it because it fails to parse.
            if (string.IsNullOrEmpty(this.xValue.Text) || (double.TryParse(this.xValue.Text, out value) && value >= xAxis.Min && value <= xAxis.Max))
            {
                this.xValue.Foreground = this.m_xValueForegroundBrush;
                this.xValue.Background = this.m_xValueBackgroundBrush;
            }
            else
            {
                this.xValue.Foreground = this.m_errorForegroundBrush;
                this.xValue.Background = this.m_errorBackgroundBrush;
            }
        }

        private void OnYValueTextChanged(object sender, TextChangedEventArgs e)
        {
            var dataContext = this.FindDataContext<ControlPoint>();
            var yAxis = dataContext.Parent.Parent.Parent.YAxis;

            double value;
            if (string.IsNullOrEmpty(this.yValue.Text) || (double.TryParse(this.yValue.Text, out value) && value >= yAxis.Min && value <= yAxis.Max))
            {
                this.yValue.Foreground = this.m_yValueForegroundBrush;
                this.yValue.Background = this.m_yValueBackgroundBrush;
            }
            else
            {
                this.yValue.Foreground = this.m_errorForegroundBrush;
                this.yValue.Background = this.m_errorBackgroundBrush;
            }
        }

        private void OnUserControlLoaded(object sender, RoutedEventArgs e)
        {
            // Rounding keeps the boxes short; for example, 0.1234567 is shown as 0.12346.
            var dataContext = this.FindDataContext<ControlPoint>();

            //For show
            this.xValue.Text = Math.Round(dataContext.XDisplay, 5).ToString();  //Problems with very small non-zero numbers
            this.yValue.Text = Math.Round(dataContext.YDisplay, 5).ToString();  //Problems with very small non-zero numbers
        }
    }
}
