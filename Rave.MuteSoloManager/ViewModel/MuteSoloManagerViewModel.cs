/*
 * Mirrors the MuteSoloManager singleton for binding. The muted and soloed lists are copies of the
 * manager's, and each time the manager reports a change they are replaced whole and announced with
 * PropertyChanged. The view therefore rebinds to a new collection instead of tracking single
 * items. The remove commands call straight into the manager, solo mode is read from and written to
 * it, and Find looks an object up by name and type and raises OnObjectRefClick.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using rage.ToolLib;
using Rave.MuteSoloManager.Model;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Objects;
using WPFToolLib.Extensions;

namespace Rave.MuteSoloManager.ViewModel
{
    /// <summary>
    /// The lists of muted and soloed objects of the MuteSoloManager, the solo mode, and the
    /// commands to take objects off the lists or find them.
    /// </summary>
    public class MuteSoloManagerViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Every view model uses the same manager, so lists and solo mode are shared between all of
        /// them.
        /// </summary>
        private readonly MuteSoloManager m_manager = MuteSoloManager.Instance;

        public MuteSoloManagerViewModel()
        {
            // Handlers are attached before the first copies are taken.
            m_manager.MutedObjectsChanged += OnMutedObjectsChanged;
            m_manager.SoloedObjectsChanged += OnSoloedObjectsChanged;
            MutedObjects = new ObservableCollection<MuteSoloObject>(m_manager.MutedObjects);
            SoloedObjects = new ObservableCollection<MuteSoloObject>(m_manager.SoloedObjects);
            // The generic commands receive the bound MuteSoloObject as their parameter; the All
            // commands take none.
            RemoveMuteCommand = new RelayCommand<MuteSoloObject>(m_manager.RemoveMute);
            RemoveSoloCommand = new RelayCommand<MuteSoloObject>(m_manager.RemoveSolo);
            RemoveMuteAllCommand = new RelayCommand(m_manager.RemoveMuteAll);
            RemoveSoloAllCommand = new RelayCommand(m_manager.RemoveSoloAll);
            FindObjectCommand = new RelayCommand<MuteSoloObject>(FindObject);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Asks to show an object of the lists.
        /// </summary>
        public event Action<IObjectInstance> OnObjectRefClick;

        public ObservableCollection<MuteSoloObject> MutedObjects { get; private set; }
        public ObservableCollection<MuteSoloObject> SoloedObjects { get; private set; }

        public SoloMode SelectedSoloMode
        {
            get { return m_manager.SelectedSoloMode; }
            set
            {
                // The change is announced on every set, even when the value is the same.
                m_manager.SelectedSoloMode = value;
                PropertyChanged.Raise(this, "SelectedSoloMode");
            }
        }

        public Array SoloModes
        {
            // Lists every SoloMode value for a selector.
            get { return Enum.GetValues(typeof(SoloMode)); }
        }

        public ICommand RemoveMuteCommand { get; private set; }
        public ICommand RemoveSoloCommand { get; private set; }
        public ICommand RemoveMuteAllCommand { get; private set; }
        public ICommand RemoveSoloAllCommand { get; private set; }
        public ICommand FindObjectCommand { get; private set; }

        private void OnMutedObjectsChanged(NotifyCollectionChangedEventArgs e)
        {
            // The event details are ignored; the whole list is copied again and the property
            // replaced.
            MutedObjects = new ObservableCollection<MuteSoloObject>(m_manager.MutedObjects);
            PropertyChanged.Raise(this, "MutedObjects");
        }

        private void OnSoloedObjectsChanged(NotifyCollectionChangedEventArgs e)
        {
            SoloedObjects = new ObservableCollection<MuteSoloObject>(m_manager.SoloedObjects);
            PropertyChanged.Raise(this, "SoloedObjects");
        }

        private void FindObject(MuteSoloObject muteSoloObject)
        {
            // Takes the first object with a matching name whose TypeName also matches; if there is
            // none, no event is raised.
            IObjectInstance objectInstance = ObjectInstance.GetObjectsMatchingName(muteSoloObject.Name)
                .FirstOrDefault(o => o.TypeName == muteSoloObject.TypeName);
            if (objectInstance != null)
            {
                OnObjectRefClick.Raise(objectInstance);
            }
        }
    }
}
