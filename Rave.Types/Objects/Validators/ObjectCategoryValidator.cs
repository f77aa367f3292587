/*
 * Flags sound set and simple sound objects whose Category field names a category that is not in
 * the CATEGORIES lookup table for the BASE episode. IsObjectValid parses the object's type string
 * into MetadataTypes and passes only the supported types to IsValidObjectInstance. That method
 * goes from type definition to field definition to XML node, then checks the shared lookup table
 * on RaveInstance. Any missing piece along that path counts as valid, so only a filled-in,
 * unmatched category yields an error, and warnings are never written.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Rave.Instance;
using Rave.Types.Infrastructure.Enums;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Types.Infrastructure.Interfaces.Objects.Validators;
using Rave.Types.Infrastructure.Structs;

namespace Rave.Types.Objects.Validators
{
    public class ObjectCategoryValidator : BaseValidator
    {
        private const string CategoryPropertyName = "Category";
        private const string CategoryFieldDefUnits = "CategoryRef";

        public ObjectCategoryValidator()
        {
            SupportedMetadataTypes = new List<MetadataTypes>
                                     {
                                         MetadataTypes.SOUND_SET,
                                         MetadataTypes.SOUND_SINGLE_SIMPLE,
                                     };
        }

        public override bool IsObjectValid(
            IObjectInstance objectInstance,
            out StringBuilder errors,
            out StringBuilder warnings)
        {
            errors = new StringBuilder();
            warnings = new StringBuilder();

            // Enum.Parse ignores case here, and it throws if the type string matches no
            // MetadataTypes name, before any support check is made.
            var objectType = (MetadataTypes)Enum.Parse(typeof(MetadataTypes), objectInstance.Type, true);
            if (SupportedMetadataTypes.Contains(objectType))
            {
                return IsValidObjectInstance(objectInstance, errors);
            }

            return true;
        }

        private bool IsValidObjectInstance(
            IObjectInstance objectInstance,
            StringBuilder errors)
        {
            var td = objectInstance.TypeDefinitions.FindTypeDefinition(objectInstance.TypeName);
            if (td == null)
            {
                return true;
            }

            var fieldDef = td.FindFieldDefinition(CategoryPropertyName);
            if (fieldDef != null)
            {
                // Only fields whose units mark them as category references are checked; a Category
                // field with any other units is accepted as is.
                if (string.Compare(fieldDef.Units, CategoryFieldDefUnits, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    return true;
                }

                var categoryNode = objectInstance.Node.SelectSingleNode(fieldDef.Name);
                if (categoryNode == null || string.IsNullOrWhiteSpace(categoryNode.InnerText))
                {
                    return true;
                }

                // Both sides are upper-cased, so the match ignores case: a value of 'weapons'
                // matches a table key 'Weapons' because both become 'WEAPONS'.
                var categoryName = categoryNode.InnerText.ToUpper();

                var objectLookupId = new ObjectLookupId("CATEGORIES", "BASE");

                //if category name is not found in the object lookup table, it is invalid
                if (
                    RaveInstance.ObjectLookupTables[objectLookupId].All(
                        kvp => categoryName != kvp.Key.ToUpper()))
                {
                    errors.AppendLine(String.Format("Object '{0}' contains an invalid Category value: {1}",
                            objectInstance.Name,
                            categoryNode.InnerText));
                    return false;
                }
            }
            return true;
        }
    }  
}
