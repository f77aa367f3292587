namespace Rave.Types.Infrastructure.Structs
{
    /// <summary>
    /// Key of an object lookup table: the metadata type and episode of the banks sharing it, both
    /// upper case so that "base" and "BASE" name the same table.
    /// </summary>
    public struct ObjectLookupId
    {
        public ObjectLookupId(string type, string episode)
        {
            Type = type.ToUpper();
            Episode = episode.ToUpper();
        }

        public string Type { get; private set; }
        public string Episode { get; private set; }

        public override string ToString()
        {
            return Type + "/" + Episode;
        }
    }
}
