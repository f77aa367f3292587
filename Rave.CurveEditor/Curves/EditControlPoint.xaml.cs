/*
 * Code-behind for the dialog that edits one control point's coordinates from two text boxes. Each
 * keystroke recolours a box to flag text that is not a number inside the axis range. OK parses
 * both values and rejects any outside plus or minus half the axis length. It then writes X and Y
 * through the control point's setters and checks that each write took effect. Clearing the point's
 * IsEditing flag, on success or on Cancel, ends the edit.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WPFToolLib.Extensions;

namespace Rave.CurveEditor.Curves
{
    public partial class EditControlPoint : UserControl
    {   
        #region Fields
        private readonly Brush m_errorBrush;
        private readonly Brush m_normalXValueBrush;
        private readonly Brush m_normalYValueBrush;
        #endregion // Fields

        #region Constructor
        public EditControlPoint()
        {
            InitializeComponent();
            // The background brushes from the markup are saved here so the text-changed handlers
            // can restore them after showing the error brush.
            m_normalXValueBrush = this.xValue.Background;
            m_normalYValueBrush = this.yValue.Background;
            m_errorBrush = Brushes.Tomato;
        }
        #endregion // Constructor

        #region Event Handlers
        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            // Find control point instance
            ControlPoint cp = this.FindDataContext<ControlPoint>();
            if (cp == null)
                return;

            // Get x and y axis length
            double xLength = cp.Parent.Parent.Parent.XAxis.Length / 2.0;
            double yLength = cp.Parent.Parent.Parent.YAxis.Length / 2.0;

            // Coordinates values to be set
            double x;
            double y;

            // Validate values entered
            if(!Double.TryParse(this.xValue.Text, out x) || !Double.TryParse(this.yValue.Text, out y))
            {
                MessageBox.Show("Invalid coordinate value specified.", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
                return;
            }

            // Check axis ranges
            if(x < -xLength || x > xLength || y < -yLength || y > yLength)
            {
                MessageBox.Show("Coordinate outside axis range. Please change the axis range first.", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
                return;
            }            

            // Set control point coordinates
            Double oldX = cp.X;
            cp.X = x;
            // The X setter rounds to three decimals and stores nothing when the control point's
            // change check refuses, so comparing with the rounded input shows whether the move was
            // vetoed; for example 1.23456 is stored as 1.235.
            if (cp.X != Math.Round(x, 3))
            {
                MessageBox.Show("The editor was prevented from moving the control point on the X axis.", "Invalid X MousePosition", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            cp.Y = y;
            if (cp.Y != Math.Round(y, 3))
            {
                // Y was refused after X had already moved, so X is set back toward where the point
                // started.
                cp.X = oldX;
                MessageBox.Show("The editor was prevented from moving the control point on the Y axis.", "Invalid Y MousePosition", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // Edit complete
            cp.IsEditing = false;
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            ControlPoint cp = this.FindDataContext<ControlPoint>();
            if (cp == null)
                return;

            cp.IsEditing = false;
        }
        #endregion // Event Handlers

        private void OnXValueTextChanged(object sender, TextChangedEventArgs e)
        {
            // With no control point found the bound stays at Double.MaxValue, so any parseable
            // number is shown as valid; empty text is also shown as valid.
            Double xLength = Double.MaxValue;
            
            ControlPoint cp = this.FindDataContext<ControlPoint>();
            if(cp != null)
            {
                xLength = cp.Parent.Parent.Parent.XAxis.Length / 2.0;
            }

            Double x;
            if ( String.IsNullOrEmpty(this.xValue.Text) || 
                (Double.TryParse(this.xValue.Text, out x) && x >= -xLength && x <= xLength) )
            {
                this.xValue.Background = m_normalXValueBrush;
            }
            else
            {
                this.xValue.Background = m_errorBrush;
            }
        }

        private void OnYValueTextChanged(object sender, TextChangedEventArgs e)
        {
            Double yLength = Double.MaxValue;
            
            ControlPoint cp = this.FindDataContext<ControlPoint>();
            if(cp != null)
            {
                yLength = cp.Parent.Parent.Parent.YAxis.Length / 2.0;
            }

            Double y;
            if (String.IsNullOrEmpty(this.yValue.Text) ||
                (Double.TryParse(this.yValue.Text, out y) && y >= -yLength && y <= yLength))
            {
                this.yValue.Background = m_normalYValueBrush;
            }
            else
            {
                this.yValue.Background = m_errorBrush;
            }
        }
    } // EditControlPoint
} // Rave.CurveEditor.Curves
