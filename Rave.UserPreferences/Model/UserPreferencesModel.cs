namespace Rave.UserPreferences.Model
{
    /// <summary>
    /// The user's preferences, kept as XML in the file Helpers.GetPrefsPath names.
    /// </summary>
    public class UserPreferencesModel
    {
        public bool CategoriesCollapsed { get; set; }
    }
}
