using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;

namespace rage.ToolLib.CmdLine
{
    /// <summary>
    /// Fills the public properties of a derived class from "-NAME value" pairs (names ignore
    /// case). Each one must be given a value unless it is marked OptionalParameter; a missing optional
    /// one takes its DefaultValue. The usage lists every parameter with its Description. Names
    /// that match no property are ignored.
    /// </summary>
    public abstract class CommandLineConfiguration
    {
        protected CommandLineConfiguration(string[] args)
        {
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < args.Length; i++)
            {
                if (!args[i].StartsWith("-") || args[i].Length < 2)
                {
                    throw new ParameterException("Unexpected argument: " + args[i], Usage);
                }
                bool hasValue = i + 1 < args.Length && !args[i + 1].StartsWith("-");
                values[args[i].Substring(1)] = hasValue ? args[++i] : string.Empty;
            }

            var missing = new List<string>();
            foreach (PropertyInfo property in Parameters)
            {
                string value;
                if (values.TryGetValue(property.Name, out value) && (value.Length > 0 || IsOptional(property)))
                {
                    try
                    {
                        property.SetValue(this, TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(value));
                    }
                    catch (Exception ex)
                    {
                        throw new ParameterException(string.Format("Bad value '{0}' for -{1}: {2}", value, property.Name.ToUpper(), ex.Message), Usage);
                    }
                }
                else if (IsOptional(property))
                {
                    var defaultValue = property.GetCustomAttribute<DefaultValueAttribute>();
                    if (defaultValue != null)
                    {
                        property.SetValue(this, defaultValue.Value);
                    }
                }
                else
                {
                    missing.Add("-" + property.Name.ToUpper());
                }
            }
            if (missing.Count > 0)
            {
                throw new ParameterException("Missing parameter(s): " + string.Join(" ", missing), Usage);
            }
        }

        private IEnumerable<PropertyInfo> Parameters
        {
            get { return GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite); }
        }

        private static bool IsOptional(PropertyInfo property)
        {
            return property.GetCustomAttribute<OptionalParameterAttribute>() != null;
        }

        /// <summary>
        /// One line per listed parameter, optional ones in brackets.
        /// </summary>
        public string Usage
        {
            get
            {
                var usage = new StringBuilder("Usage:");
                foreach (PropertyInfo property in Parameters)
                {
                    var description = property.GetCustomAttribute<DescriptionAttribute>();
                    string name = "-" + property.Name.ToUpper() + " <value>";
                    usage.AppendLine().AppendFormat("  {0,-32} {1}", IsOptional(property) ? "[" + name + "]" : name, description == null ? string.Empty : description.Description);
                }
                return usage.ToString();
            }
        }

        /// <summary>
        /// Thrown when the arguments are bad; Usage holds the text to show the user.
        /// </summary>
        public class ParameterException : Exception
        {
            public ParameterException(string message, string usage)
                : base(message)
            {
                Usage = usage;
            }

            public string Usage { get; private set; }
        }
    }
}
