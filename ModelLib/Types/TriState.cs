using System.Xml.Serialization;

namespace ModelLib.Types
{
    /// <summary>
    /// A flag that can also be left unset (no element in the bank XML: the parent's or default value applies).
    /// True and False are written "yes" and "no".
    /// </summary>
    public enum TriState
    {
        Unset,
        [XmlEnum("yes")]
        True,
        [XmlEnum("no")]
        False,
    }
}
