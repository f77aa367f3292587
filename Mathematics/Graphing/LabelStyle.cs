/*
 * Holds the settings for graph labels as WPF dependency properties: which of the four sides show
 * labels, a format string for label text, and a pixel margin for each side. Each CLR property only
 * forwards to GetValue and SetValue, so values set by bindings, styles or animation are what the
 * getters return. When nothing has been set, each getter returns the default given in that
 * property's registered metadata.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Mathematics.Graphing
{
    /// <summary>
    /// GetValue and SetValue are called on this instance, so the GraphStyle chain must supply the
    /// dependency property store. Each registration names LabelStyle as owner, so these properties
    /// belong to this type.
    /// </summary>
    public class LabelStyle : GraphStyle
    { 
        /// <summary>
        /// Whether labels should appear at the top.
        /// </summary>
        public static DependencyProperty IsVisibleOnTopProperty = DependencyProperty.Register("IsVisibleOnTop", typeof(bool), typeof(LabelStyle), new PropertyMetadata(true));
        /// <summary>
        /// With nothing set, labels show only on the top and the right, because only those two
        /// registrations default to true; bottom and left default to false.
        /// </summary>
        public bool IsVisibleOnTop
        {
            // The cast to bool holds because the property was registered with type bool, and the
            // property system refuses values of another type.
            get { return (bool)GetValue(IsVisibleOnTopProperty); }
            // This stores a local value that takes precedence over the registered default.
            set { SetValue(IsVisibleOnTopProperty, value); }
        }

        /// <summary>
        /// Whether labels should appear at the bottom.
        /// </summary>
        public static DependencyProperty IsVisibleOnBottomProperty = DependencyProperty.Register("IsVisibleOnBottom", typeof(bool), typeof(LabelStyle), new PropertyMetadata(false));
        public bool IsVisibleOnBottom
        {
            get { return (bool)GetValue(IsVisibleOnBottomProperty); }
            set { SetValue(IsVisibleOnBottomProperty, value); }
        }

        /// <summary>
        /// Whether labels should appear on the left.
        /// </summary>
        public static DependencyProperty IsVisibleOnLeftProperty = DependencyProperty.Register("IsVisibleOnLeft", typeof(bool), typeof(LabelStyle), new PropertyMetadata(false));
        public bool IsVisibleOnLeft
        {
            get { return (bool)GetValue(IsVisibleOnLeftProperty); }
            set { SetValue(IsVisibleOnLeftProperty, value); }
        }

        /// <summary>
        /// Whether labels should appear on the right.
        /// </summary>
        public static DependencyProperty IsVisibleOnRightProperty = DependencyProperty.Register("IsVisibleOnRight", typeof(bool), typeof(LabelStyle), new PropertyMetadata(true));
        public bool IsVisibleOnRight
        {
            get { return (bool)GetValue(IsVisibleOnRightProperty); }
            set { SetValue(IsVisibleOnRightProperty, value); }
        }

        /// <summary>
        /// Format for label text.
        /// </summary>
        public static DependencyProperty FormatProperty = DependencyProperty.Register("Format", typeof(string), typeof(LabelStyle), new PropertyMetadata(""));
        /// <summary>
        /// Format defaults to an empty string rather than null, so a reader gets a string unless
        /// null is set explicitly.
        /// </summary>
        public string Format
        {
            get { return (string)GetValue(FormatProperty); }
            set { SetValue(FormatProperty, value); }
        }

        /// <summary>
        /// Top margin in pixels.
        /// </summary>
        public static DependencyProperty TopMarginProperty = DependencyProperty.Register("TopMargin", typeof(double), typeof(LabelStyle), new PropertyMetadata(2.0));
        /// <summary>
        /// Every margin defaults to 2.0 pixels. The default is written as a double literal because
        /// it must match the registered type double, which is also what the getter's cast expects.
        /// </summary>
        public double TopMargin
        {
            get { return (double)GetValue(TopMarginProperty); }
            set { SetValue(TopMarginProperty, value); }
        }

        /// <summary>
        /// Bottom margin in pixels.
        /// </summary>
        public static DependencyProperty BottomMarginProperty = DependencyProperty.Register("BottomMargin", typeof(double), typeof(LabelStyle), new PropertyMetadata(2.0));
        public double BottomMargin
        {
            get { return (double)GetValue(BottomMarginProperty); }
            set { SetValue(BottomMarginProperty, value); }
        }

        /// <summary>
        /// Left margin in pixels.
        /// </summary>
        public static DependencyProperty LeftMarginProperty = DependencyProperty.Register("LeftMargin", typeof(double), typeof(LabelStyle), new PropertyMetadata(2.0));
        public double LeftMargin
        {
            get { return (double)GetValue(LeftMarginProperty); }
            set { SetValue(LeftMarginProperty, value); }
        }

        /// <summary>
        /// Right margin in pixels.
        /// </summary>
        public static DependencyProperty RightMarginProperty = DependencyProperty.Register("RightMargin", typeof(double), typeof(LabelStyle), new PropertyMetadata(2.0));
        public double RightMargin
        {
            get { return (double)GetValue(RightMarginProperty); }
            set { SetValue(RightMarginProperty, value); }
        }
    }
}
