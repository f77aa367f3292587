/*
 * Wraps an axis model for binding. It passes length, size and label reads and writes through to
 * the model, and exposes copies of length and mark spacing multiplied by the model's Scale for
 * drawing. It relays the model's LengthChanged and LabelChanged events as PropertyChanged notices
 * for every property derived from them.
 */
namespace Rave.FluctuatorEditor.FluctuatorViewer.Axes
{
	using System.ComponentModel;
	using WPFToolLib.Extensions;

	public class AxisViewModel : IAxisViewModel, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		private readonly IAxisModel m_model;

		public AxisViewModel(IAxisModel model)
		{
			if (model == null)
			{
				throw new System.ArgumentNullException("model");
			}

			m_model = model;

			// These subscriptions keep this object attached to the model until Dispose removes
			// both handlers.
			m_model.LengthChanged += OnLengthChanged;
			m_model.LabelChanged += OnLabelChanged;
		}

		public double Length
		{
			// Gives the length in drawing units: a Length of 4 at Scale 10 gives 40, while
			// ActualLength stays 4.
			get { return m_model.Length * m_model.Scale; }
		}

		public double ActualLength
		{
			get { return m_model.Length; }
			set { m_model.Length = value; }
		}

		public double MarkFrequency
		{
			get { return m_model.MarkFrequency * m_model.Scale; }
		}

		public double ActualMarkFrequency
		{
			get { return m_model.MarkFrequency; }
		}

		public double DrawingLength
		{
			// Adds one mark spacing so that half a spacing is left free at each end, matching the
			// half offset the axis views start from.
			get { return this.Length + this.MarkFrequency; }
		}

		public double Size
		{
			get { return m_model.Size; }
			set { m_model.Size = value; }
		}

		public string Label
		{
			get { return m_model.Label; }
			set { m_model.Label = value; }
		}

		public string PositiveLabel
		{
			get { return string.Format("(+ve {0})", this.Label); }
		}

		public string NegativeLabel
		{
			get { return string.Format("(-ve {0})", this.Label); }
		}

		public void Dispose()
		{
			m_model.LengthChanged -= OnLengthChanged;
			m_model.LabelChanged -= OnLabelChanged;
		}

		private void OnLengthChanged()
		{
			this.PropertyChanged.Raise(this, "Length");
			this.PropertyChanged.Raise(this, "ActualLength");
			this.PropertyChanged.Raise(this, "MarkFrequency");
			this.PropertyChanged.Raise(this, "ActualMarkFrequency");
			this.PropertyChanged.Raise(this, "DrawingLength");
		}

		private void OnLabelChanged()
		{
			this.PropertyChanged.Raise(this, "Label");
			this.PropertyChanged.Raise(this, "PositiveLabel");
			this.PropertyChanged.Raise(this, "NegativeLabel");
		}
	}
}
