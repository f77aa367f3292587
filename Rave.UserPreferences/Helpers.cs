using System;
using System.IO;

namespace Rave.UserPreferences
{
    public static class Helpers
    {
        /// <summary>
        /// The user preferences file, Rave\UserPreferences.xml under the local application data folder; the
        /// folder is created when missing.
        /// </summary>
        public static string GetPrefsPath()
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Rave");
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, "UserPreferences.xml");
        }
    }
}
