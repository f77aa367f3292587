/*
 * Exposes a user-preferences model to bindings and keeps it saved as XML at the path from
 * Helpers.GetPrefsPath(). The constructor loads the file, writing defaults first if none exists,
 * and only then subscribes its own handler, so each later PropertyChanged rewrites the whole file.
 */
using WPFToolLib.Extensions;

namespace Rave.UserPreferences.ViewModel
{
    public class UserPreferencesViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        private Model.UserPreferencesModel _model;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public bool CategoriesCollapsed
        {
            get => _model.CategoriesCollapsed;
            set
            {
                _model.CategoriesCollapsed = value;
                // Raised even when the value is unchanged, so every assignment causes a save.
                EventExtensions.Raise(PropertyChanged, this, "CategoriesCollapsed");
            }
        }

        public UserPreferencesViewModel()
        {
            _model = new Model.UserPreferencesModel();

            LoadUserPrefs();

            // Subscribed after loading so the refresh raised inside LoadUserPrefs does not write
            // the just-read file back.
            PropertyChanged += OnPropertyChanged;
        }

        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            SaveUserPrefs();
        }

        private void SaveUserPrefs()
        {
            using (var stream = new System.IO.StreamWriter(Helpers.GetPrefsPath()))
            {
                System.Xml.Serialization.XmlSerializer writer = new System.Xml.Serialization.XmlSerializer(typeof(Model.UserPreferencesModel));
                writer.Serialize(stream, _model);
            }
        }

        private void LoadUserPrefs()
        {
            if (!System.IO.File.Exists(Helpers.GetPrefsPath()))
            {
                // Writes the freshly constructed default model so the read below has a file to
                // parse.
                SaveUserPrefs();
            }

            using (var prefsFileReader = new System.IO.StreamReader(Helpers.GetPrefsPath()))
            {
                System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(Model.UserPreferencesModel));
                _model = (Model.UserPreferencesModel)serializer.Deserialize(prefsFileReader);
            }

            EventExtensions.Raise(PropertyChanged, this, string.Empty); // updates all bindings
        }
    }
}
