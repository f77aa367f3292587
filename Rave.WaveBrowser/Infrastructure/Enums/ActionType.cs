namespace Rave.WaveBrowser.Infrastructure.Enums
{
    /// <summary>
    /// The user actions IWaveBrowser.CreateAction makes, each named after its action class
    /// (AddBank makes an AddBankAction, Bulk a BulkAction of the parameters' actions, ...).
    /// </summary>
    public enum ActionType
    {
        AddBank,
        AddBankFolder,
        AddPack,
        AddPreset,
        AddTag,
        AddWave,
        AddWaveFolder,
        Bulk,
        ChangeWave,
        ChangeWaveFile,
        DeleteBank,
        DeleteBankFolder,
        DeletePack,
        DeleteTag,
        DeleteWave,
        Dummy,
        ModifyTag,
        MoveWave
    }
}
