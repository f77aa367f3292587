using System.IO;

namespace Rave.EnvelopeSoundEditor.Helpers {
    public class ResourceHelper {

      
        /// <summary>
        /// Return the text of a file by providing the name of a file in the Resources dir.
        /// </summary>
        public static string GetResourceTextFile(object self, string filename) {

            string result = null;
            // The resource is looked up in the assembly of self's runtime type, under the fixed
            // namespace prefix. The name must match exactly, including the extension. The method
            // returns null when no such resource exists.
            using (Stream stream = self.GetType().Assembly.GetManifestResourceStream("Rave.EnvelopeSoundEditor.Resources." + filename)) {
                if (stream != null) {
                    using (var sr = new StreamReader(stream)) {
                        result = sr.ReadToEnd();
                    }
                }
            }
            return result;
        }
    }
}
