using Rave.UserPreferences.ViewModel;

namespace Rave.UserPreferences
{
    /// <summary>
    /// Shows the user preferences; each change is saved at once by the view model.
    /// </summary>
    public partial class UserPreferencesWindow
    {
        public UserPreferencesWindow()
        {
            InitializeComponent();
            DataContext = new UserPreferencesViewModel();
        }
    }
}
