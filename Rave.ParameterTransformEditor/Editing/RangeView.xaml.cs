/*
 * Lets the user edit a Range found in the data context through a min and a max text box. While
 * typing, each box is tinted with error colors whenever its non-empty text does not parse as a
 * float. OK applies both values only if both parse and a Range is found, then clears the boxes and
 * collapses the expander; otherwise it shows an error box. Reset restores the Range through its
 * own Reset and clears the boxes, which are also cleared whenever the data context changes. Title
 * is a bindable dependency property for the caption.
 */
using System.Windows.Controls;
using WPFToolLib.Extensions;
using System.Windows;
using System.Windows.Media;

namespace Rave.ParameterTransformEditor.Editing
{
    /// <summary>
    /// Interaction logic for RangeView.xaml
    /// </summary>
    public partial class RangeView : UserControl
    {
        /// <summary>
        /// Registered without metadata, so Title defaults to null.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(object), typeof(RangeView));

        public RangeView()
        {
            this.InitializeComponent();
            // The brushes from the XAML exist only after InitializeComponent. Capturing them here
            // lets the handlers restore each box's original look once its text becomes valid
            // again.
            m_minForegroundBrush = this.min.Foreground;
            m_minBackgroundBrush = this.min.Background;
            m_maxForegroundBrush = this.max.Foreground;
            m_maxBackgroundBrush = this.max.Background;
            m_errorForegroundBrush = Brushes.Wheat;
            m_errorBackgroundBrush = Brushes.Tomato;
        }

        public object Title
        {
            get
            {
                return this.GetValue(TitleProperty);
            }
            set
            {
                this.SetValue(TitleProperty, value);
            }
        }

        /// <summary>
        /// Monitor changes to the min text box and update 
        /// background and colors as required.
        /// </summary>
        private void OnMinTextChanged(object sender, TextChangedEventArgs e)
        {
            float val;
            // Empty text keeps the normal colors even though OK rejects it, because TryParse fails
            // on empty text. For example, "1.5" looks normal and "abc" turns wheat on tomato.
            // Parsing follows the current culture.
            if (string.IsNullOrEmpty(this.min.Text) || 
                float.TryParse(min.Text, out val))
            {
                this.min.Foreground = m_minForegroundBrush;
                this.min.Background = m_minBackgroundBrush;
            }
            else
            {
                this.min.Foreground = m_errorForegroundBrush;
                this.min.Background = m_errorBackgroundBrush;
            }
        }

        /// <summary>
        /// Monitor changes to the max text box and update 
        /// background and colors as required.
        /// </summary>
        private void OnMaxTextChanged(object sender, TextChangedEventArgs e)
        {
            float val;
            // Same rule as for the min box, checked only against max's own text, so each box is
            // tinted on its own.
            if (string.IsNullOrEmpty(this.max.Text) || 
                float.TryParse(max.Text, out val))
            {
                this.max.Foreground = m_maxForegroundBrush;
                this.max.Background = m_maxBackgroundBrush;
            }
            else
            {
                this.max.Foreground = m_errorForegroundBrush;
                this.max.Background = m_errorBackgroundBrush;
            }
        }

        /// <summary>
        /// Confirm clicked.
        /// </summary>
        private void OnOkClicked(object sender, RoutedEventArgs e)
        {
            float newMin;
            // Both values are parsed before the Range lookup. The same numeric error message also
            // appears when no Range is found in the data context.
            bool isMinValid = float.TryParse(this.min.Text, out newMin);
            float newMax;
            bool isMaxValid = float.TryParse(this.max.Text, out newMax);
            var range = this.FindDataContext<Range>();
            if (range != null && isMinValid && isMaxValid)
            {
                // Values are passed exactly as entered, and min is not compared with max here.
                range.SetMinAndMax(newMin, newMax);
                // Reset
                this.min.Text = null;
                this.max.Text = null;
                this.modifyExpander.IsExpanded = false;
            }
            else
            {
                System.Windows.MessageBox.Show("Please enter valid numeric values",
                                                               "Error",
                                                               System.Windows.MessageBoxButton.OK,
                                                               System.Windows.MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Handle reset clicked.
        /// </summary>
        private void OnResetClicked(object sender, RoutedEventArgs e)
        {
            var range = this.FindDataContext<Range>();
            if (range != null)
            {
                // The text boxes are cleared only when a Range was found. Otherwise the click does
                // nothing.
                range.Reset();
                this.min.Text = null;
                this.max.Text = null;
            }
        }

        /// <summary>
        /// Clear the text boxes when the data context changes.
        /// </summary>
        private void OnUserControlDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Clearing stops half-typed values from carrying over to a different Range.
            this.min.Text = null;
            this.max.Text = null;
        }

        #region Members

        /// <summary>
        /// The error brushes are shared by both boxes, while each box keeps its own pair of
        /// original brushes to restore.
        /// </summary>
        private readonly System.Windows.Media.Brush m_errorForegroundBrush;
        private readonly System.Windows.Media.Brush m_errorBackgroundBrush;
        private readonly System.Windows.Media.Brush m_minForegroundBrush;
        private readonly System.Windows.Media.Brush m_minBackgroundBrush;
        private readonly System.Windows.Media.Brush m_maxForegroundBrush;
        private readonly System.Windows.Media.Brush m_maxBackgroundBrush;

        #endregion Members
    }
}
