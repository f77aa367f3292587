using System;
using System.IO;
using System.Text;

namespace Rave
{
    /// <summary>
    /// Where the main window keeps its saved layouts and the name of the one it opens with
    /// (moved out of MainWindow so that it can be used without WPF).
    /// </summary>
    internal static class LayoutStore
    {
        /// <summary>
        /// Returns the string representation of the default layout file, setting it to null if doesn't exist
        /// </summary>
        /// <returns></returns>
        public static string GetDefaultLayout()
        {
            string path = GetLayoutStorePath() + @"\default.txt";
            if (!System.IO.File.Exists(path))
            {
                return null;
            }
            var streamReader = new StreamReader(path);
            var text = streamReader.ReadToEnd();
            streamReader.Close();
            return text;
        }

        /// <summary>
        /// Gets the local file path of the layout store - creates if not present
        /// </summary>
        /// <returns></returns>
        public static string GetLayoutStorePath()
        {
            var sb = new StringBuilder();
            sb.Append(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
            // Layouts live under the local application data folder, in Rave\AvLayouts2.0, which is
            // created on first use. Only *.xml files there count as layouts, so default.txt never
            // appears in the menu or under a shortcut.
            sb.Append(@"\Rave\AvLayouts2.0");
            var path = sb.ToString();
            if (!System.IO.Directory.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
            }
            return path;
        }

        /// <summary>
        /// Serializes the current layout to the default file - bool return whether operation succeeded
        /// </summary>
        /// <param name="layout"></param>
        /// <returns></returns>
        public static bool SaveDefaultLayout(string layout)
        {
            try
            {
                // This overwrites default.txt. Any exception becomes a false return instead of
                // propagating.
                string path = GetLayoutStorePath() + @"\default.txt";
                var fileStream = new StreamWriter(path, false);
                fileStream.Write(layout);
                fileStream.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
