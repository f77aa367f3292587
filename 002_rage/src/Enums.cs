namespace rage.Enums
{
    /// <summary>
    /// What the compiled metadata is for.
    /// </summary>
    public enum EnumRuntimeMode
    {
        rmodPipelineAssets
    }
}
