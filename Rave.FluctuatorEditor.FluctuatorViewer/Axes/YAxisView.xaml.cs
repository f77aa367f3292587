/*
 * Draws the vertical axis ticks and labels on the markings canvas and rebuilds them on every view
 * model property change, like the horizontal axis but from the bottom up.
 */
namespace Rave.FluctuatorEditor.FluctuatorViewer.Axes
{
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Shapes;
	using System;

	public partial class YAxisView
	{
		private IAxisViewModel m_viewModel;

		public YAxisView()
		{
			this.InitializeComponent();
		}

		private void OnUserControlLoaded(object sender, RoutedEventArgs e)
		{
			m_viewModel = this.DataContext as IAxisViewModel;
			if (m_viewModel != null)
			{
				m_viewModel.PropertyChanged += this.OnViewModelPropertyChanged;
				OnViewModelPropertyChanged(null, null);
			}
		}

		private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			markings.Children.Clear();

			var half = m_viewModel.MarkFrequency / 2;
			// Starts at the bottom, at Length plus half a spacing, with the most negative label,
			// and moves up. With the horizontal axis example numbers, pos runs from 42.5 down to
			// 2.5 while the labels run from -2 to 2.
			var pos = m_viewModel.Length + half;
			var n = -(m_viewModel.ActualLength / 2);

			while (pos >= half)
			{
				var markText = Math.Round(n, 1);
				if (markText != 0)
				{
					var text = new TextBlock {
						Style = this.Resources["TextBlockStyle"] as Style,
						Text = markText.ToString()
					};
					Canvas.SetRight(text, 7);
					Canvas.SetTop(text, pos);
					markings.Children.Add(text);

					// Ticks extend five units to the left of the axis line, and labels sit seven
					// units in from the canvas's right edge.
					var line = new Line
					{
						X1 = 0,
						Y1 = pos,
						X2 = -5,
						Y2 = pos,
						Style = this.Resources["AxisLineStyle"] as Style
					};
					markings.Children.Add(line);
				}

				pos -= m_viewModel.MarkFrequency;
				n += m_viewModel.ActualMarkFrequency;
			}
		}

		private void OnUserControlUnloaded(object sender, RoutedEventArgs e)
		{
			if (m_viewModel != null)
			{
				m_viewModel.PropertyChanged -= this.OnViewModelPropertyChanged;
				m_viewModel = null;
			}
		}
	}
}
