namespace Rave.BuildManager.Infrastructure.Enums
{
    /// <summary>
    /// What a metadata build makes: the game code for the types, or the data. The main window
    /// names the code build CodeGen.
    /// </summary>
    public enum MetadataBuildType
    {
        Code,
        Data,
        CodeGen = Code
    }
}
