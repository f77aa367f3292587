/*
 * Validates Category objects by rejecting instances whose Solo or Mute child element parses as
 * true. Objects of other metadata types pass unchecked. Each offending property adds one error
 * line naming the property and the object. No warnings are ever produced.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Rave.Types.Infrastructure.Enums;
using Rave.Types.Infrastructure.Interfaces.Objects;

namespace Rave.Types.Objects.Validators
{
    /// <summary>
    /// Validator class used to validate the usage of Category object types
    /// </summary>
    public class CategoryValidator : BaseValidator
    {
        /// <summary>
        /// Child element names whose true value counts as an error on a category instance.
        /// </summary>
        private readonly string[] propertiesToCheck = new[] { "Solo", "Mute" };

        public CategoryValidator()
        {
            SupportedMetadataTypes = new List<MetadataTypes>
            {
                MetadataTypes.CATEGORY
            };
        }

        public override bool IsObjectValid(IObjectInstance objectInstance, out StringBuilder errors, out StringBuilder warnings)
        {
            bool isValid = true;
            errors = new StringBuilder();
            warnings = new StringBuilder();

            // Enum.Parse throws when the instance's Type is not a MetadataTypes name; any type
            // that is not supported returns true without being checked.
            var metadataType = (MetadataTypes)Enum.Parse(typeof(MetadataTypes), objectInstance.Type, ignoreCase: true);
            if (SupportedMetadataTypes.Contains(metadataType))
                isValid = IsValidObjectInstance(objectInstance, errors);
            return isValid;
        }

        private bool IsValidObjectInstance(IObjectInstance objectInstance, StringBuilder errors)
        {
            var isValid = true;
            foreach (var propertyName in propertiesToCheck)
            {
                var propertyNode = objectInstance.Node.SelectSingleNode(propertyName);
                // Missing, empty or whitespace-only elements are skipped, so only an explicitly
                // set value can fail.
                if (propertyNode != null && !string.IsNullOrWhiteSpace(propertyNode.InnerText))
                {
                    var value = rage.audProjectSettings.ParseBoolValue(propertyNode);
                    if (value)
                    {
                        var errorMsg = string.Format("'{0}' property should not be set on {1} object instance", propertyName, objectInstance.Name);
                        errors.AppendLine(errorMsg);
                        // The loop continues after a failure, so an instance with both Solo and
                        // Mute set gets two error lines.
                        isValid = false;
                    }
                }
            }
            return isValid;
        }
    }
}
