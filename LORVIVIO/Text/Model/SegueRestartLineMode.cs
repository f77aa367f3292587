namespace LORVIVIO.Text.Model
{
    // Static; do not change values.
    public enum SegueRestartLineMode
    {
        /// <summary>
        /// These numbers are fixed per the note above; give new modes new values and never renumber
        /// these.
        /// </summary>
        Previous   = 0,
        Current    = 1,
        Next       = 2
    }
}
