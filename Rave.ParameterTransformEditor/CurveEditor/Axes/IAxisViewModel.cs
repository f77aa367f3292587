using System;
using System.ComponentModel;
using ParameterDestinations = Rave.CurveEditor2.ParameterDestinations;

namespace Rave.ParameterTransformEditor.CurveEditor.Axes
{
    /// <summary>
    /// An axis as the views draw it: lengths in pixels, and the actual lengths in value units.
    /// </summary>
    public interface IAxisViewModel : INotifyPropertyChanged, IDisposable
    {
        double Min { get; set; }

        double Max { get; set; }

        double Length { get; }

        double ActualLength { get; }

        double MarkFrequency { get; }

        double ActualMarkFrequency { get; }

        double DrawingLength { get; }

        string Label { get; set; }

        ParameterDestinations? Destination { get; set; }
    }
}
