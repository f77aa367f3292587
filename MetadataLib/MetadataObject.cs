namespace MetadataLib
{
    /// <summary>
    /// One object of a compiled metadata file: its name, its type's name and its compiled bytes.
    /// </summary>
    public class MetadataObject
    {
        public MetadataObject(string name, string typeName, byte[] data)
        {
            Name = name;
            TypeName = typeName;
            Data = data;
        }

        public string Name { get; private set; }

        public string TypeName { get; private set; }

        public byte[] Data { get; private set; }
    }
}
