namespace Solvitra.Audio.Pipeline
{
    /// <summary>
    /// What flows between pipeline stages: properties and a list of files.
    /// </summary>
    public class Package
    {
        public Package()
        {
            Properties = new PackageProperties();
            Files = new PackageFileCollection();
        }

        public PackageProperties Properties { get; private set; }

        public PackageFileCollection Files { get; private set; }
    }
}
