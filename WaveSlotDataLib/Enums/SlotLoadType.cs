/*
 * BANK is 0, and WAVE and STREAM follow as 1 and 2.
 */
namespace WaveSlotDataLib.Enums
{
    public enum SlotLoadType
    {
        BANK = 0,
        WAVE,
        STREAM
    }
}
