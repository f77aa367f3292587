/*
 * Holds the drawing settings that GraphDisplay applies to the shapes it adds: Radius, stroke
 * Thickness, the Stroke brush and the Fill brush, each stored as a dependency property with a
 * default.
 */
using System.Windows;
using System.Windows.Media;

namespace Mathematics.Graphing {
    public class GraphStyle : DependencyObject {
        /// <summary>
        /// Defaults to 2.0. GraphDisplay uses it as a point's radius and as half the length of a
        /// tick.
        /// </summary>
        public static DependencyProperty RadiusProperty =
            DependencyProperty.Register("Radius", typeof(double), typeof(GraphStyle), new PropertyMetadata(2.0));

        public double Radius {
            get { return (double)GetValue(RadiusProperty); }
            set { SetValue(RadiusProperty, value); }
        }

        public static DependencyProperty ThicknessProperty =
            DependencyProperty.Register("Thickness", typeof(double), typeof(GraphStyle), new PropertyMetadata(1.0));

        public double Thickness {
            get { return (double)GetValue(ThicknessProperty); }
            set { SetValue(ThicknessProperty, value); }
        }

        /// <summary>
        /// Defaults to a mid-grey brush, and that single brush instance is the default for every
        /// GraphStyle.
        /// </summary>
        public static DependencyProperty StrokeProperty =
            DependencyProperty.Register("Stroke", typeof(Brush), typeof(GraphStyle), new PropertyMetadata(new SolidColorBrush(Color.FromRgb(128, 128, 128))));

        public Brush Stroke {
            get { return (Brush)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }

        /// <summary>
        /// No default value is given, so Fill is null until it is set, and shapes drawn with it are
        /// left unfilled.
        /// </summary>
        public static DependencyProperty FillProperty =
            DependencyProperty.Register("Fill", typeof(Brush), typeof(GraphStyle), new PropertyMetadata());

        public Brush Fill {
            get { return (Brush)GetValue(FillProperty); }
            set { SetValue(FillProperty, value); }
        }
    }
}
