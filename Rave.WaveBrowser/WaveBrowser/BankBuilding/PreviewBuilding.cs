/*
 * Empties the configured preview folder while keeping the folder itself: it deletes each file
 * after clearing its read-only flag, then deletes each subfolder recursively. It does nothing when
 * no folder is configured.
 */
using System.IO;
using Rave.Utils;

namespace Rave.WaveBrowser.WaveBrowser.BankBuilding
{
    public class PreviewBuilding
    {
        public static void DeletePreviewFolderContent()
        {
            if (string.IsNullOrEmpty(Configuration.PreviewFolder))
                return;

            DirectoryInfo di = new DirectoryInfo(Configuration.PreviewFolder);
            // Any exception, such as a missing folder or a locked file, is swallowed and stops the
            // remaining deletions.
            try
            {
                FileInfo[] fileInfos = di.GetFiles();
                foreach (FileInfo fi in fileInfos)
                {
                    fi.IsReadOnly = false;
                    fi.Delete();
                }

                DirectoryInfo[] directories = di.GetDirectories();
                foreach (DirectoryInfo directory in directories)
                {
                    directory.Delete(true);
                }
            }
            catch
            { }
        }
    }
}
