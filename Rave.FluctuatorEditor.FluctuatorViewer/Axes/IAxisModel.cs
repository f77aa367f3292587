namespace Rave.FluctuatorEditor.FluctuatorViewer.Axes
{
	using System;

	/// <summary>
	/// An axis centred on 0: Length value units long, drawn Scale pixels per unit, marked every
	/// MarkFrequency units.
	/// </summary>
	public interface IAxisModel
	{
		event Action LengthChanged;

		event Action LabelChanged;

		double Length { get; set; }

		double Scale { get; }

		double MarkFrequency { get; }

		double Size { get; set; }

		string Label { get; set; }
	}
}
