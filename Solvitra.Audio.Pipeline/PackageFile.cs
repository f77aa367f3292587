using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Solvitra.Audio.Pipeline
{
    /// <summary>
    /// One file of a package: an object (a wave, a chunk, a container) named by object name and
    /// type, with its own properties.
    /// </summary>
    public class PackageFile
    {
        public const string HASH = "Hash";

        public PackageFile()
        {
            Properties = new PackageProperties();
        }

        public string ObjectName { get; set; }

        public string ObjectType { get; set; }

        /// <summary>
        /// The object name with the type as extension, e.g. "BANK.awc".
        /// </summary>
        public string FileName
        {
            get { return ObjectName + "." + ObjectType; }
        }

        public IPackageObject Object { get; set; }

        public PackageProperties Properties { get; private set; }

        /// <summary>
        /// "X:\waves\shot_01.wav" gives object name "shot_01" and type "wav".
        /// </summary>
        public void SetObjectNameAndTypeFromFileName(string fileName)
        {
            ObjectName = Path.GetFileNameWithoutExtension(fileName);
            ObjectType = Path.GetExtension(fileName).TrimStart('.');
        }

        /// <summary>
        /// Reads an object that is still only a path on disk.
        /// </summary>
        public void LoadObject()
        {
            PackageGenericObject generic = Object as PackageGenericObject;
            if (generic != null)
                generic.Load();
        }

        public void SaveObject(Stream stream, bool isBigEndian)
        {
            LoadObject();
            Object.SerializeToStream(stream, isBigEndian);
        }

        /// <summary>
        /// Stores in the Hash property an MD5 of the object's bytes and the file's other properties,
        /// so the cache can tell sources apart.
        /// </summary>
        public void CalculateHash()
        {
            Properties[HASH] = ComputeHash();
        }

        internal string ComputeHash()
        {
            LoadObject();
            using (MemoryStream stream = new MemoryStream())
            using (MD5 md5 = MD5.Create())
            {
                if (Object != null)
                    Object.SerializeToStream(stream, false);
                foreach (var property in Properties.Where(p => p.Key != HASH).OrderBy(p => p.Key))
                {
                    byte[] text = Encoding.UTF8.GetBytes(property.Key + "=" + property.Value + "\n");
                    stream.Write(text, 0, text.Length);
                }
                return string.Concat(md5.ComputeHash(stream.ToArray()).Select(b => b.ToString("x2")));
            }
        }
    }
}
