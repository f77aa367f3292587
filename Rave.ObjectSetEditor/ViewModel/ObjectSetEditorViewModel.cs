namespace Rave.ObjectSetEditor.ViewModel
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using GalaSoft.MvvmLight.Command;
    using ModelLib;
    using rage.ToolLib;
    using Rave.ObjectBrowser.Infrastructure.Nodes;
    using Rave.ObjectSetEditor.Models;
    using Rave.Types.Infrastructure.Interfaces.Objects;
    using Rave.Types.Objects;
    using WPFToolLib.Extensions;
    using EventExtensions = WPFToolLib.Extensions.EventExtensions;

    /// <summary>
    /// The data binding for the Sound set editor control.
    /// Implements <see cref="INotifyPropertyChanged"/> for Change Notifications.
    /// </summary>
    public class ObjectSetEditorViewModel<T> : INotifyPropertyChanged, IDisposable
        where T : IObjectSetEntryModel
    {
        #region Fields

        /// <summary>
        /// The add new <see cref="ObjectSetEntryModel"/> command.
        /// </summary>
        private RelayCommand<object> _addNewObjectCommand;

        /// <summary>
        /// The drag enter command.
        /// </summary>
        private ICommand _dragEnter;

        private ICommand _dragLeave;

        /// <summary>
        /// The droppedWav command.
        /// </summary>
        private ICommand _droppedWav;

        /// <summary>
        /// The find object command.
        /// </summary>
        private ICommand _findObjectCommand;

        /// <summary>
        /// A value indicating whether the current Window has a Drag in progress.
        /// </summary>
        private bool _isDrag;

        /// <summary>
        /// The <see cref="ObjectSetModel"/> for the current ViewModel.
        /// </summary>
        private ObjectSetModel<T> _model;

        /// <summary>
        /// The object to edit.
        /// </summary>
        private IObjectInstance _objectToEdit;

        /// <summary>
        /// The remove object command.
        /// </summary>
        private ICommand _removeObjectCommand;

        private string _setType = string.Empty;

        #endregion

        #region events

        #region Public Events

        /// <summary>
        /// Action for Object Edit Button Click.
        /// </summary>
        public event Action<IObjectInstance> OnObjectEditClick;

        /// <summary>
        /// Action for OnObjectRefClick
        /// </summary>
        public event Action<IObjectInstance> OnObjectRefClick;

        /// <summary>
        /// Action Event for OnWaveBankRefClick.
        /// </summary>
        public event Action<string> OnWaveBankRefClick;

        /// <summary>
        /// Action Event for OnWaveRefClick.
        /// </summary>
        public event Action<string, string> OnWaveRefClick;

        /// <summary>
        /// The property changed event. <see cref="INotifyPropertyChanged.PropertyChanged"/>
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #endregion

        #region ObjectParameters
        #region objectsets
      
        /// <summary>
        /// Add new Entry <see cref="ObjectSetEntryModel"/> command, will raise can execute changed.
        /// </summary>
        public RelayCommand<object> AddNewObject
        {
            get
            {
                // The command is created once and cached. Its CanExecute reads the model's
                // checkout state on every query.
                return _addNewObjectCommand ?? (_addNewObjectCommand = new RelayCommand<object>(AddNewObjectAction, o => !IsReadOnly));
            }
        }

        /// <summary>
        /// Gets a value indicating whether it can add sound set entry.
        /// </summary>
        public bool CanAddObjectSetEntry
        {
            get { return _model.CanAddObjectSetEntry; }
        }

        /// <summary>
        /// Gets the Drag enter command.
        /// </summary>
        public ICommand DragEnter
        {
            get
            {
                return _dragEnter ?? (_dragEnter = new RelayCommand(() => SetIsDrag(true), () => !IsReadOnly));
            }
        }

        /// <summary>
        /// Gets the Drag leave.
        /// </summary>
        public ICommand DragLeave
        {
            get
            {
                return _dragLeave ?? (_dragLeave = new RelayCommand(() => SetIsDrag(false), () => !IsReadOnly));
            }
        }

        /// <summary>
        /// Gets the command for the droppedWav event.
        /// </summary>
        public ICommand DroppedWav
        {
            get
            {
                return _droppedWav ??
                              (_droppedWav = new RelayCommand<object>(param => DroppedWavAction(param), param => !IsReadOnly));
            }
        }

        /// <summary>
        /// Gets the FindObjectCommand.
        /// </summary>
        public ICommand FindObjectCommand
        {
            get
            {
                // Finding an object only navigates, so it stays enabled even when the file is
                // read-only.
                return _findObjectCommand ?? (_findObjectCommand = new RelayCommand<object>(param => this.FindObjectAction(param), param => true));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether is dragging.
        /// </summary>
        public bool IsDrag
        {
            get
            {
                return this._isDrag;
            }

            set
            {
                this._isDrag = value;
                EventExtensions.Raise(this.PropertyChanged, this, "IsDrag");
            }
        }

        /// <summary>
        /// Gets a value indicating whether a file is set as read only because it is not checked out.
        /// </summary>
        public bool IsReadOnly
        {
            // There is no backing field here. Change notification for this property comes from
            // ModelPropertyChanged when IsCheckedOut changes.
            get { return !_model.IsCheckedOut; }
        }

        /// <summary>
        /// Gets or sets the set of Items.
        /// </summary>
        public ItemsObservableCollection<T> Items
        {
            get
            {
                return _model.Items;
            }

            set
            {
                // Assignments are dropped without notice while the file is not checked out.
                if (!IsReadOnly)
                {
                    _model.Items = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the object to edit.
        /// </summary>
        public IObjectInstance ObjectToEdit
        {
            get
            {
                return _objectToEdit ;
            }

            set
            {
                this._objectToEdit = value;
                EventExtensions.Raise(this.PropertyChanged, this, "ObjectToEdit");
            }
        }

        /// <summary>
        /// Gets the remove item <see cref="RelayCommand"/> will raise
        /// can execute change.
        /// </summary>
        public ICommand RemoveItem
        {
            get
            {
                return
                    _removeObjectCommand ??
                    (this._removeObjectCommand =
                     new RelayCommand<object>(this.RemoveEntryAction, (param) => !this.IsReadOnly));
            }
        }

        /// <summary>
        /// Gets or sets the Type.
        /// </summary>
        public string SetType
        {
            get
            {
                return _setType;
            }
            set
            {
                _setType = value;
                EventExtensions.Raise(this.PropertyChanged, this, "SetType");
            }
        }
        #endregion
        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectSetEditorViewModel"/> class.
        /// </summary>
        /// <param name="model">
        /// The model.
        /// </param>
        public ObjectSetEditorViewModel(ObjectSetModel<T> model)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }
            _model = model;
            // This subscription is undone only in Dispose.
            _model.PropertyChanged += ModelPropertyChanged;
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// The dispose.
        /// </summary>
        public void Dispose()
        {
            // Unsubscribing lets the model be released without keeping this viewmodel alive.
            // Clearing _model makes a second Dispose a no-op, but members that read _model must
            // not be used afterwards.
            if (_model != null)
            {
                _model.PropertyChanged -= ModelPropertyChanged;
                _model = null;
            }
        }

        /// <summary>
        /// The droppedWav action.
        /// </summary>
        /// <param name="parameter">
        /// The parameter.
        /// </param>
        public void DroppedWavAction(object parameter)
        {
            // This throws if the command is bound to anything other than a drag event.
            var param = (DragEventArgs)parameter;

            string[] formats = param.Data.GetFormats();

            if (formats.Contains("rage.ToolLib.DataContainer") == true)
            {
                var wrapper = (DataContainer)param.Data.GetData(typeof(DataContainer));

                // This is an exact type match, so only a SoundNode array is accepted. Any other
                // payload is ignored.
                if (wrapper.Data.GetType() == typeof(SoundNode[]))
                {
                    var sounds = (SoundNode[])wrapper.Data;
                    var textBlock = param.Source as TextBlock;
                    if (textBlock != null)
                    {
                        // Do not insert if the type being dragged isn't right!
                        if (sounds[0].Type.ToUpper() == SetType.ToUpper() + "S"
                            && (_model.AllowedTypes.Contains(sounds[0].ObjectInstance.TypeName) || _model.AllowedTypes.Count == 0))
                        {
                            // The binding expression is taken before SetValue so that UpdateSource
                            // can push the dropped text back into the bound entry. Without that,
                            // the change would stay in the control.
                            var be = BindingOperations.GetBindingExpression(textBlock, TextBlock.TextProperty);
                            textBlock.SetValue(TextBlock.TextProperty, sounds[0].Text);
                            if (be != null)
                            {
                                be.UpdateSource();
                            }
                        }

                    }
                    else
                    {
                        var button = param.Source as Button;
                        var objectImage = param.Source as Image;
                        // Drops onto anything other than a TextBlock, Button or Image are ignored.
                        if ((button == null && objectImage == null))
                        {
                            return;
                        }

                        // Reference via button.
                        foreach (var sound in sounds)
                        {
                            // Do not insert if the type being dragged isn't right!
                            if (sound.Type.ToUpper() == SetType.ToUpper() + "S"
                                && (_model.AllowedTypes.Contains(sound.ObjectInstance.TypeName) || _model.AllowedTypes.Count == 0))
                            {
                                // T needs a public parameterless constructor, or this throws. For
                                // SoundSetEntryModel that constructor has already set Object to
                                // "NULL_SOUND", which the next lines overwrite.
                                var newEntry = (T)Activator.CreateInstance(typeof(T));

                                newEntry.Name = null;

                                newEntry.Object = sound.Text;

                                newEntry.Comments = null;

                                Items.Add(newEntry);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The edit object. Accept a null object instance parameter.
        /// </summary>
        /// <param name="objectInstance">
        /// The object instance.
        /// </param>
        public void EditObject(IObjectInstance objectInstance)
        {
            if (objectInstance != null)
            {
                _model.EditObject(objectInstance);
                // Removing before adding keeps the handler attached only once when EditObject runs
                // again on the same collection. Removing a handler that is not attached does
                // nothing.
                Items.CollectionChanged -= _model.ObjectSetEntries_CollectionChanged;
                Items.CollectionChanged += _model.ObjectSetEntries_CollectionChanged;
                this.ObjectToEdit = objectInstance;
                // Whether Add can run depends on the model's checkout state, so bound buttons must
                // re-query it after a new object is loaded.
                AddNewObject.RaiseCanExecuteChanged();
            }
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Raises the event for changes, if IsCheckedOut changes it will notify listeners of IsReadOnly
        /// </summary>
        /// <param name="sender">
        /// The Sender.
        /// </param>
        /// <param name="e">
        /// The event.
        /// </param>
        private void ModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch(e.PropertyName)
            {
                // The view binds to IsReadOnly, which is derived from IsCheckedOut, so that change
                // is reported under the derived name. Every other model property name is forwarded
                // unchanged, so viewmodel property names must match the model's.
                case "IsCheckedOut":
                    EventExtensions.Raise(this.PropertyChanged, this, "IsReadOnly");
                    break;
                default:
                    EventExtensions.Raise(this.PropertyChanged, this, e.PropertyName);
                    break;
            }
        }

        /// <summary>
        /// The set is drag.
        /// </summary>
        /// <param name="value">
        /// The value.
        /// </param>
        private void SetIsDrag(bool value)
        {
            this.IsDrag = value;
        }

        #region ObjectParameters
        #region objectsets

        /// <summary>
        /// The find object action.
        /// </summary>
        /// <param name="parameters">
        /// The parameters.
        /// </param>
        public void FindObjectAction(object parameters)
        {
            // The parameter must be a string or null, or the cast throws.
            string name = (string)parameters;
            if (name != null)
            {
                // The event is raised without a null check, so a handler must be attached before
                // this command runs. A null name does nothing.
                OnObjectRefClick(ObjectInstance.GetObjectMatchingName(name));
            }
        }

        /// <summary>
        /// The remove entry action. This should remove the ObjectSetEntryModel from the collection. For all view not just the one in which it happened.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        public void RemoveEntryAction(object parameter)
        {
            T objectSetEntry = (T)parameter;
            
            // Removing an entry that is not in the collection does nothing.
            Items.Remove(objectSetEntry);
        }      

        /// <summary>
        /// The add new object action.
        /// * Create a new instance of the <typeparamref name="T"/> type and add to the <see cref="ObjectSetModel.Items"/>.
        /// </summary>
        /// <param name="parameter">
        /// The parameter [not used].
        /// </param>
        private void AddNewObjectAction(object parameter)
        {
            Items.Add((T)Activator.CreateInstance(typeof(T)));
        }
        #endregion
        #endregion

        #endregion
    }

    /// <summary>
    /// Default Viewmodel for design.
    /// </summary>
    public class DesignViewModel : ObjectSetEditorViewModel<SoundSetEntryModel>
    {
        public DesignViewModel(ObjectSetModel<SoundSetEntryModel> model)
            : base(model)
        {
        }
    }
}
