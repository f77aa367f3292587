/*
 * Binds the editor view to one object's transforms. EditObject moves the bank status subscription,
 * swaps in a fresh model and loads it through the shared serializer. It hooks the model's Changed
 * only after loading, so loading itself triggers no save. After that, every model change is saved
 * when the object is editable and refreshes AddTransform. Bank status changes refresh IsEditable
 * and both commands. The serializer is shared with every model and also supplies the input
 * variables and the limits.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using GalaSoft.MvvmLight.Command;
using Rave.ParameterTransformEditor.Serialization;
using Rave.Types.Infrastructure.Interfaces.Objects;
using WPFToolLib.Extensions;

namespace Rave.ParameterTransformEditor
{
    /// <summary>
    /// The parameter transforms of an object: loaded through ParameterTransformSerializer and saved back
    /// after every change while the object's bank is checked out.
    /// </summary>
    public class ParameterTransformEditorViewModel : INotifyPropertyChanged
    {
        private readonly ParameterTransformSerializer m_serializer = new ParameterTransformSerializer();
        private IObjectInstance m_objectToEdit;
        private ParameterTransformEditorModel m_model;

        public ParameterTransformEditorViewModel()
        {
            m_model = new ParameterTransformEditorModel(m_serializer);
            // The model built here stays empty until the first EditObject replaces it. Transforms
            // added through the command are always marked as known variables.
            AddTransform = new RelayCommand<string>(input => m_model.AddTransformFor(input, true), CanAddTransform);
            // Removal needs only IsEditable and goes by the transform's input variable.
            RemoveTransform = new RelayCommand<ParameterTransform>(transform => m_model.RemoveTransformFor(transform.InputVariable), transform => IsEditable);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IEnumerable<ParameterTransform> Transforms
        {
            get { return m_model.Transforms; }
        }

        /// <summary>
        /// The variables a transform may read.
        /// </summary>
        public IEnumerable<string> InputVariables
        {
            // Null before anything is loaded, or when the serializer has no variables.
            get { return m_serializer.AllVariables == null ? null : m_serializer.AllVariables.FlatListLabels; }
        }

        /// <summary>
        /// Whether the object can be changed (its bank is checked out).
        /// </summary>
        public bool IsEditable
        {
            get { return m_objectToEdit != null && !m_objectToEdit.IsReadOnly; }
        }

        public RelayCommand<string> AddTransform { get; private set; }

        public RelayCommand<ParameterTransform> RemoveTransform { get; private set; }

        public void EditObject(IObjectInstance objectInstance)
        {
            if (m_objectToEdit != null && m_objectToEdit.Bank != null)
            {
                m_objectToEdit.Bank.BankStatusChanged -= OnBankStatusChanged;
            }

            m_objectToEdit = objectInstance;
            // The old model is unhooked first, so it can no longer trigger saves to the new
            // object.
            m_model.Changed -= OnParameterTransformModelChanged;
            m_model = new ParameterTransformEditorModel(m_serializer);
            if (m_objectToEdit != null)
            {
                if (m_objectToEdit.Bank != null)
                {
                    m_objectToEdit.Bank.BankStatusChanged += OnBankStatusChanged;
                }

                // With a null object the new model stays empty and IsEditable is false.
                m_serializer.Load(m_model, m_objectToEdit);
            }

            m_model.Changed += OnParameterTransformModelChanged;
            PropertyChanged.Raise(this, "Transforms");
            PropertyChanged.Raise(this, "InputVariables");
            // Called directly, so the bindings and commands match the new object even when no bank
            // status event fires.
            OnBankStatusChanged();
        }

        private bool CanAddTransform(string input)
        {
            // The input must be non-empty and not already transformed. With MaxInputs 2 and two
            // transforms this is false; a null MaxInputs means no cap.
            return IsEditable && !string.IsNullOrEmpty(input) && m_model.GetTransformFor(input) == null &&
                   (!m_serializer.MaxInputs.HasValue || m_model.Transforms.Count() < m_serializer.MaxInputs.Value);
        }

        private void OnParameterTransformModelChanged()
        {
            // While read-only, changes stay only in the model and are not written.
            if (IsEditable)
            {
                m_serializer.Save(m_objectToEdit, m_model);
            }

            AddTransform.RaiseCanExecuteChanged();
        }

        private void OnBankStatusChanged()
        {
            PropertyChanged.Raise(this, "IsEditable");
            AddTransform.RaiseCanExecuteChanged();
            RemoveTransform.RaiseCanExecuteChanged();
        }
    }
}
