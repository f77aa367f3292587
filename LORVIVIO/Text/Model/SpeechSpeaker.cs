namespace LORVIVIO.Text.Model
{
    /// <summary>
    /// The speaker slots a dialogue bank maps characters to; _TOTAL is the count.
    /// </summary>
    public enum SpeechSpeaker
    {
        Speaker0,
        Speaker1,
        Speaker2,
        Speaker3,
        Speaker4,
        Speaker5,
        Speaker6,
        Speaker7,
        Speaker8,
        Speaker9,
        Unspecified,
        _TOTAL
    }
}
