/*
 * Holds one curve control point in axis units and converts it to and from canvas drawing positions
 * using the owning editor's axis models. X and Y are rounded to three decimals. Each raises change
 * notices for itself and its drawing position only when the rounded value changes. XPos and YPos
 * are recomputed from the axis Length, MarkFrequency and Scale on every read.
 */
namespace Rave.FluctuatorEditor.FluctuatorViewer.Curves
{
	using Rave.FluctuatorEditor.FluctuatorViewer.Axes;
	using System;
	using System.Windows;
	using System.ComponentModel;
	using WPFToolLib.Extensions;

	public class ControlPoint : INotifyPropertyChanged
	{
		private const int SIZE = 8;
		private const int HALF_SIZE = SIZE / 2;

		private double m_x;
		private double m_y;

		public event PropertyChangedEventHandler PropertyChanged;

		public ControlPoint(ICurve parent)
		{
			if (parent == null)
			{
				throw new ArgumentNullException("parent");
			}

			this.Parent = parent;

			// double.MinValue marks a point that has not been placed, so the first assignment of
			// any ordinary value raises a change.
			m_x = double.MinValue;
			m_y = double.MinValue;
		}

		public ICurve Parent { get; private set; }

		public double X
		{
			get { return m_x; }
			set
			{
				var newValue = Math.Round(value, 3);
				if (newValue != m_x)
				{
					m_x = newValue;
					this.PropertyChanged.Raise(this, "X");
					this.PropertyChanged.Raise(this, "XPos");
				}
			}
		}

		public double XPos
		{
			get
			{
				IAxisModel axisModel = this.Parent.Parent.Parent.XAxis;

				var cx = this.X * axisModel.Scale;
				var len = axisModel.Length / 2 * axisModel.Scale;
				var mark = axisModel.MarkFrequency / 2 * axisModel.Scale;

				// Matches where the X axis view puts the tick for this value. With X at 1, Length
				// 4, spacing 0.5 and Scale 10, this gives 10 + 20 + 2.5 = 32.5, the position of
				// the tick labelled 1.
				return cx + len + mark;
			}
			set
			{
				IAxisModel axisModel = this.Parent.Parent.Parent.XAxis;

				var len = axisModel.Length / 2 * axisModel.Scale;
				var mark = axisModel.MarkFrequency / 2 * axisModel.Scale;

				// Inverts the getter, so 32.5 gives back 1; the X setter then rounds and notifies.
				X = (value - len - mark) / axisModel.Scale;
			}
		}

		public double Y
		{
			get { return m_y; }
			set
			{
				var newValue = Math.Round(value, 3);
				if (newValue != m_y)
				{
					m_y = newValue;
					this.PropertyChanged.Raise(this, "Y");
					this.PropertyChanged.Raise(this, "YPos");
				}
			}
		}

		public double YPos
		{
			get
			{
				IAxisModel axisModel = this.Parent.Parent.Parent.YAxis;

				var cy = this.Y * axisModel.Scale;
				var len = axisModel.Length / 2 * axisModel.Scale;
				var mark = axisModel.MarkFrequency / 2 * axisModel.Scale;

				return cy + len + mark;
			}
			set
			{
				IAxisModel axisModel = this.Parent.Parent.Parent.YAxis;

				var len = axisModel.Length / 2 * axisModel.Scale;
				var mark = axisModel.MarkFrequency / 2 * axisModel.Scale;

				Y = (value - len - mark) / axisModel.Scale;
			}
		}

		public static double Size
		{
			get { return SIZE; }
		}

		public static double HalfSize
		{
			get { return HALF_SIZE; }
		}

		public static double NegHalfSize
		{
			get { return -HALF_SIZE; }
		}
	}
}
