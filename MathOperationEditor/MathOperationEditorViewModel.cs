/*
 * Edits the math operations of one object at a time. EditObject loads the operations through the
 * serialization into Operations, and every later change to that collection saves the whole list
 * back while the object is not read-only. Editing state follows the object's bank: bank status
 * events re-raise IsEditable and CanAddOperation and refresh both commands' can-execute state.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using GalaSoft.MvvmLight.Command;
using ModelLib;
using Rave.Types.Infrastructure.Interfaces.Objects;
using WPFToolLib.Extensions;
using WPFToolLib.List;

namespace MathOperationEditor
{
    /// <summary>
    /// The math operations of an object: loaded through MathOpSerialization and saved back after
    /// every change while the object's bank is checked out.
    /// </summary>
    public class MathOperationEditorViewModel : IListEditor<MathOp>, INotifyPropertyChanged
    {
        private readonly IMathOpSerialization m_serialization = new MathOpSerialization();
        private IObjectInstance m_objectToEdit;
        private int m_maxOperations;

        public MathOperationEditorViewModel()
        {
            Operations = new ItemsObservableCollection<MathOp>();
            Operations.CollectionChanged += OnOperationsChanged;
            AddOperation = new RelayCommand(() => Add(new MathOp(m_serialization.ResultVariables, m_serialization.ParamVariables)), () => CanAddOperation);
            // Removal is allowed whenever the object is editable; there is no lower limit on the
            // count.
            RemoveOperation = new RelayCommand<MathOp>(op => Operations.Remove(op), op => IsEditable);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ItemsObservableCollection<MathOp> Operations { get; private set; }

        public IEnumerable<MathOp> Items
        {
            get { return Operations; }
        }

        public IEnumerable<MathOpType> OperationTypes
        {
            get { return MathOpType.All; }
        }

        /// <summary>
        /// Whether the object can be changed (its bank is checked out).
        /// </summary>
        public bool IsEditable
        {
            get { return m_objectToEdit != null && !m_objectToEdit.IsReadOnly; }
        }

        public bool CanAddOperation
        {
            // A maximum of zero or less means no limit; with a maximum of 4 and 4 operations,
            // adding is refused.
            get { return IsEditable && (m_maxOperations <= 0 || Operations.Count < m_maxOperations); }
        }

        public RelayCommand AddOperation { get; private set; }

        public RelayCommand<MathOp> RemoveOperation { get; private set; }

        public void Add(MathOp item)
        {
            Operations.Add(item);
        }

        public void EditObject(IObjectInstance objectInstance)
        {
            // Unhooks the previous object's bank so its status changes stop updating this view
            // model.
            if (m_objectToEdit != null && m_objectToEdit.Bank != null)
            {
                m_objectToEdit.Bank.BankStatusChanged -= OnBankStatusChanged;
            }

            m_objectToEdit = objectInstance;
            // The change handler is detached while clearing and loading, so neither the Clear nor
            // any items Load adds through this list editor trigger a save.
            Operations.CollectionChanged -= OnOperationsChanged;
            Operations.Clear();
            if (m_objectToEdit != null)
            {
                if (m_objectToEdit.Bank != null)
                {
                    m_objectToEdit.Bank.BankStatusChanged += OnBankStatusChanged;
                }

                m_maxOperations = m_serialization.GetMaxNumOperations(m_objectToEdit);
                m_serialization.Load(this, m_objectToEdit);
            }

            Operations.CollectionChanged += OnOperationsChanged;
            // Called directly so bindings and commands re-query their state for the new object
            // even without a bank event.
            OnBankStatusChanged();
        }

        private void OnOperationsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (IsEditable)
            {
                // Save receives this view model as the list editor, so it sees every current
                // operation, not just the changed one.
                m_serialization.Save(m_objectToEdit, this);
            }

            PropertyChanged.Raise(this, "CanAddOperation");
            AddOperation.RaiseCanExecuteChanged();
        }

        private void OnBankStatusChanged()
        {
            PropertyChanged.Raise(this, "IsEditable");
            PropertyChanged.Raise(this, "CanAddOperation");
            AddOperation.RaiseCanExecuteChanged();
            RemoveOperation.RaiseCanExecuteChanged();
        }
    }
}
