namespace rage.Enums
{
    /// <summary>
    /// What the compiled metadata is for: the game's development or release runtime, or the tools'
    /// own pipeline.
    /// </summary>
    public enum EnumRuntimeMode
    {
        rmodDev,
        rmodRelease,
        rmodPipelineAssets
    }
}
