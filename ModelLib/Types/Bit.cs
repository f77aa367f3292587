using System.Xml.Serialization;

namespace ModelLib.Types
{
    /// <summary>
    /// A one-bit flag, written "yes" or "no" in the bank XML.
    /// </summary>
    public enum Bit
    {
        [XmlEnum("no")]
        False,
        [XmlEnum("yes")]
        True,
    }
}
