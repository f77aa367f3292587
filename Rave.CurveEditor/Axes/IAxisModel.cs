namespace Rave.CurveEditor.Axes
{
    /// <summary>
    /// An axis centred on 0: Length value units long, drawn Scale pixels per unit, marked every MarkFrequency units.
    /// </summary>
    public interface IAxisModel
    {
        double Length { get; }

        double Scale { get; }

        double MarkFrequency { get; }
    }
}
