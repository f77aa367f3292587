using System;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;

namespace Rave.PropertiesEditor
{
    /// <summary>
    /// What the grid cells share: finding a field's element, and the stored integer values shown
    /// in display units (mB as dB, cents as semitones and 0.01units as units, all divided by 100).
    /// </summary>
    public static class PropertyEditorUtil
    {
        /// <summary>
        /// The first child element of parent with that name, or null.
        /// </summary>
        public static XmlNode FindXmlNode(string name, XmlNode parent)
        {
            if (parent == null || string.IsNullOrEmpty(name))
            {
                return null;
            }
            foreach (XmlNode child in parent.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Element && child.Name == name)
                {
                    return child;
                }
            }
            return null;
        }

        public static void ConvertToDisplayValue(long value, string units, out string displayValue, out string displayUnits)
        {
            if (IsHundredths(units))
            {
                displayValue = (value / 100M).ToString(CultureInfo.CurrentCulture);
            }
            else
            {
                displayValue = value.ToString(CultureInfo.CurrentCulture);
            }
            displayUnits = DisplayUnits(units);
        }

        /// <summary>
        /// The stored value of a value shown in display units, rounded to a whole number.
        /// </summary>
        public static int ConvertFromDisplayValue(string displayValue, string units)
        {
            decimal value = decimal.Parse(displayValue, CultureInfo.CurrentCulture);
            if (IsHundredths(units))
            {
                value *= 100M;
            }
            return (int)Math.Round(value);
        }

        private static bool IsHundredths(string units)
        {
            return units == "mB" || units == "cents" || units == "0.01units";
        }

        private static string DisplayUnits(string units)
        {
            switch (units)
            {
                case "mB":
                    return "dB";
                case "cents":
                    return "semitones";
                case "0.01units":
                    return string.Empty;
                default:
                    return units ?? string.Empty;
            }
        }
    }

    /// <summary>
    /// The check box state a field default stands for: "yes" checked, "no" unchecked, anything
    /// else (a tristate left unspecified) indeterminate.
    /// </summary>
    public static class CheckBoxHelper
    {
        public static CheckState GetIndeterminateValue(string defaultValue)
        {
            switch (defaultValue)
            {
                case "yes":
                    return CheckState.Checked;
                case "no":
                    return CheckState.Unchecked;
                default:
                    return CheckState.Indeterminate;
            }
        }
    }
}
