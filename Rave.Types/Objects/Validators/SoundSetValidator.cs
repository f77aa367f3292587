/*
 * Warns when a SOUND_SET object, or a SOUND_SET reached through its references, has no Category
 * value anywhere down its hierarchy. IsObjectValid filters by parsed MetadataTypes, and
 * IsValidObjectInstance further requires the type name SOUNDSET. IsValidObjectInstanceHelper then
 * recurses through references, stopping at any object that has a non-blank Category. Findings go
 * only to the warnings builder, and errors stays empty. The root sound set's name is passed
 * through every recursive call, so each warning names the set it was found under.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Rave.Instance;
using Rave.Types.Infrastructure.Enums;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Interfaces.Objects.Validators;
using Rave.Types.Infrastructure.Structs;

namespace Rave.Types.Objects.Validators
{
    public class SoundSetValidator : BaseValidator
    {
        private const string SoundSetTypeName = "SOUNDSET";
        private const string NullSoundName = "NULL_SOUND";
        /// <summary>
        /// Type names compared case-sensitively against an object's TypeName to decide whether an
        /// object with no category should get a warning.
        /// </summary>
        private readonly string[] typesToCheck = new string[]
        {
          "EnvironmentSound",
          "SimpleSound",
          "GranularSound",
          "ModularSynthSound",
          "SpeechSound",
          "ExternalStreamSound"
        };

        public SoundSetValidator()
        {
            SupportedMetadataTypes = new List<MetadataTypes>
                                     {
                                         MetadataTypes.SOUND_SET,
                                     };
        }

        public override bool IsObjectValid(
            IObjectInstance objectInstance,
            out StringBuilder errors,
            out StringBuilder warnings)
        {
            errors = new StringBuilder();
            warnings = new StringBuilder();

            var objectType = (MetadataTypes)Enum.Parse(typeof(MetadataTypes), objectInstance.Type, true);
            if (SupportedMetadataTypes.Contains(objectType))
            {
                return IsValidObjectInstance(objectInstance, warnings);
            }

            return true;
        }

        private bool IsValidObjectInstance(
            IObjectInstance objectInstance,
            StringBuilder warnings)
        {
            var isValid = true;
            var typename = objectInstance.TypeName;
            // Upper-casing makes this match ignore case, so a type name of 'SoundSet' qualifies.
            if (typename.ToUpper() == SoundSetTypeName)
            { 
                if (!IsValidObjectInstanceHelper(objectInstance, warnings, objectInstance.Name))
                { 
                    isValid = false;
                }
            }
            return isValid;
        }

        private bool IsValidObjectInstanceHelper(
            IObjectInstance objectInstance,
            StringBuilder warnings,
            String soundSetName)
        {
            //an unassigned reference has nothing to check
            if (objectInstance == null)
            {
                return true;
            }

            //NULL_SOUND Object does not have a category requirement
            if (objectInstance.Name.ToUpper() == NullSoundName)
            {
                return true;
            }

            // Each child's type string is parsed too, so a reference whose type is not a known
            // MetadataTypes name throws. A child that parses to an unsupported type returns true
            // without its own references being inspected.
            var objectType = (MetadataTypes)Enum.Parse(typeof(MetadataTypes), objectInstance.Type, true);
            if (SupportedMetadataTypes.Contains(objectType))
            {
                var td = objectInstance.TypeDefinitions.FindTypeDefinition(objectInstance.TypeName);

                var fieldDef = td.FindFieldDefinition("Category");
                var hasCategory = false;
                if (fieldDef != null)
                {
                    var categoryNode = objectInstance.Node.SelectSingleNode(fieldDef.Name);
                    if (categoryNode != null && !string.IsNullOrWhiteSpace(categoryNode.InnerText))
                    {
                        hasCategory = true;
                    }
                }
                // A non-blank Category on this object settles the branch, so nothing beneath it is
                // examined.
                if (hasCategory) return true;

                if (!objectInstance.References.Any())
                {
                    //WE ARE A LEAF - NO MORE TO CHECK DOWNWARD - HAVE TO BE CONSIDERED A WARNING FOR ANY ERRORS
                    IEnumerable<IObjectInstance> children = objectInstance.References.Select(reference => reference.ObjectInstance);
                    List<IObjectInstance> childList = 
                        children.Where(child => typesToCheck.Contains(child.TypeName)).ToList();
                    // For an object without references, the warning is driven by its own TypeName
                    // being listed in typesToCheck.
                    if (childList.Any() || typesToCheck.Contains(objectInstance.TypeName))
                    {
                        var warning = string.Format(
                            "Object instance '{0}' is child of SoundSet '{1}' but has no category set in hierarchy",
                            objectInstance.Name,
                            soundSetName);
                        warnings.AppendLine(warning);
                    }
                }
                //We are not a leaf - get the next children and recursively call
                else
                {
                    foreach (ObjectRef reference in objectInstance.References)
                    {
                        // The original soundSetName is passed down, so warnings from deep
                        // descendants still name the top-level set. A false from any child would
                        // stop the loop and pass up the chain.
                        if (!IsValidObjectInstanceHelper(reference.ObjectInstance, warnings, soundSetName))
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }
    }  
}
