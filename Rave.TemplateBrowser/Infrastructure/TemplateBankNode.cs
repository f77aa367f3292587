namespace Rave.TemplateBrowser.Infrastructure.Nodes
{
    using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
    using Rave.Types.Infrastructure.Interfaces.Objects.Templates;

    /// <summary>
    ///   Creates a Node for a Template Bank.
    /// </summary>
    public class TemplateBankNode : TemplateBaseNode
    {
        /// <summary>
        ///   Initializes a new instance of the <see cref="TemplateBankNode" /> class.
        /// </summary>
        /// <param name="bank">
        ///   The bank.
        /// </param>
        public TemplateBankNode(ITemplateBank bank)
            : base(bank.Name)
        {
            Bank = bank;

            Bank.BankDeleted += OnBankDeleted;
            Bank.BankStatusChanged += OnBankStatusChanged;

            // Build icon and children now, since the status event only fires on later changes.
            Update();
        }

        /// <summary>
        ///   Gets the bank.
        /// </summary>
        public ITemplateBank Bank { get; private set; }

        /// <summary>
        ///   Updates the node.
        /// </summary>
        public void Update()
        {
            ImageIndex = Bank.IsCheckedOut ? 2 : 1;

            // Clearing first keeps a rebuild from duplicating template nodes, because Update runs
            // again on every status change.
            Nodes.Clear();
            CreateChildren();
        }

        /// <summary>
        ///   Creates the children.
        /// </summary>
        private void CreateChildren()
        {
            foreach (var template in Bank.Templates)
            {
                Nodes.Add(new TemplateNode(template));
            }
        }

        /// <summary>
        ///   Called when a bank is deleted.
        /// </summary>
        /// <param name="deletedBank">
        ///   The deleted bank.
        /// </param>
        private void OnBankDeleted(IXmlBank deletedBank)
        {
            // Detach both handlers before removing, so the bank no longer references this node and
            // a later status change cannot rebuild a node already gone from the tree.
            deletedBank.BankDeleted -= OnBankDeleted;
            deletedBank.BankStatusChanged -= OnBankStatusChanged;

            Remove();
        }

        /// <summary>
        ///   Called when a banks status is changed.
        /// </summary>
        private void OnBankStatusChanged()
        {
            Update();
        }
    }
}
