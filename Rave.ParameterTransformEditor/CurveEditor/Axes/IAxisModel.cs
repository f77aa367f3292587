using System;
using ParameterDestinations = Rave.CurveEditor2.ParameterDestinations;

namespace Rave.ParameterTransformEditor.CurveEditor.Axes
{
    /// <summary>
    /// An axis of the curve editor: values run from 0 to Length, drawn Scale pixels per unit with a mark
    /// every MarkFrequency units; Min and Max are what its two ends stand for.
    /// </summary>
    public interface IAxisModel
    {
        event Action LengthChanged;

        event Action LabelChanged;

        event Action MinMaxChanged;

        double Min { get; set; }

        double Max { get; set; }

        double Length { get; }

        double Scale { get; }

        double MarkFrequency { get; }

        string Label { get; set; }

        ParameterDestinations? Destination { get; set; }
    }
}
