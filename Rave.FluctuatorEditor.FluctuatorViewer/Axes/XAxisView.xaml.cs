/*
 * Draws the horizontal axis ticks and number labels onto the markings canvas, and clears and
 * rebuilds all of them on any view model property change.
 */
namespace Rave.FluctuatorEditor.FluctuatorViewer.Axes
{
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Shapes;
	using System;

	public partial class XAxisView
	{
		private IAxisViewModel m_viewModel;

		public XAxisView()
		{
			this.InitializeComponent();
		}

		private void OnUserControlLoaded(object sender, RoutedEventArgs e)
		{
			m_viewModel = this.DataContext as IAxisViewModel;
			if (m_viewModel != null)
			{
				m_viewModel.PropertyChanged += this.OnViewModelPropertyChanged;
				// Draws once right away, so the axis is drawn before any change event arrives; the
				// handler never reads its null arguments.
				OnViewModelPropertyChanged(null, null);
			}
		}

		private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			markings.Children.Clear();

			var half = m_viewModel.MarkFrequency / 2;
			var pos = half;
			// Labels start at minus half the unscaled length, which centres the axis on zero. With
			// Length 4, Scale 10 and spacing 0.5, pos runs from 2.5 to 42.5 in steps of 5 while
			// the labels run from -2 to 2, giving nine marks.
			var n = -(m_viewModel.ActualLength / 2);

			while (pos <= m_viewModel.Length + half)
			{
				// Rounding to one decimal keeps accumulated floating-point error out of the text
				// and lets the zero mark be detected and skipped.
				var markText = Math.Round(n, 1);
				if (markText != 0)
				{
					var text = new TextBlock
					{
						Style = this.Resources["TextBlockStyle"] as Style,
						Text = markText.ToString()
					};
					Canvas.SetLeft(text, pos);
					Canvas.SetTop(text, 7);
					markings.Children.Add(text);

					var line = new Line
					{
						X1 = pos,
						Y1 = 0,
						X2 = pos,
						Y2 = 5,
						Style = this.Resources["AxisLineStyle"] as Style
					};
					markings.Children.Add(line);
				}

				pos += m_viewModel.MarkFrequency;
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
