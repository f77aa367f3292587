namespace Mathematics.BaseClasses
{
    /// <summary>
    /// A closed parametric curve: one cycle runs from CycleStart to CycleEnd.
    /// </summary>
    public abstract class CyclicCurveBase : CurveBase
    {
        public abstract double CycleStart { get; }

        public abstract double CycleEnd { get; }
    }
}
