namespace Rave.Types.Infrastructure.Enums
{
    /// <summary>
    /// The kind of bank an XmlBankManager loads.
    /// </summary>
    public enum BankTypes
    {
        ObjectBank,
        TemplateBank
    }
}
