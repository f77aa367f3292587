namespace Rave.FluctuatorEditor.FluctuatorViewer.Axes
{
	using System;
	using System.ComponentModel;

	/// <summary>
	/// An axis as the views draw it: lengths in pixels, and the actual lengths in value units.
	/// </summary>
	public interface IAxisViewModel : INotifyPropertyChanged, IDisposable
	{
		double Length { get; }

		double ActualLength { get; set; }

		double MarkFrequency { get; }

		double ActualMarkFrequency { get; }
	}
}
