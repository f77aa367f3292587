/*
 * Rejects objects that reference an object from another episode, unless the referenced object
 * lives in the BASE episode.
 */
using System;
using System.Text;
using Rave.Types.Infrastructure.Enums;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Interfaces.Objects.Validators;
using Rave.Types.Infrastructure.Structs;


namespace Rave.Types.Objects.Validators
{
    public class ReferenceValidator : BaseValidator
    {
        public override bool IsObjectValid(
            IObjectInstance objectInstance,
            out StringBuilder errors,
            out StringBuilder warnings)
        {
            // Starts valid and is only ever cleared, so each offending reference adds its own
            // error line instead of the check stopping at the first.
            bool isValid = true;
            errors = new StringBuilder();
            warnings = new StringBuilder();

            foreach (ObjectRef reference in objectInstance.References)
            {
                //a null value is acceptable, as the item is not yet assigned
                if(reference.ObjectInstance != null)
                {
                    //  verify that the episodes are the same, or that the referenced object is in BASE.
                    if(reference.ObjectInstance.Episode != objectInstance.Episode &&
                       reference.ObjectInstance.Episode != "BASE")
                    {
                        // Episode names are compared with case-sensitive string equality. A parent
                        // in EP1 referencing a child in EP2 is reported, while a child in EP1 or
                        // BASE passes; a lowercase 'base' would not count as BASE.
                        errors.AppendLine(
                            String.Format(
                                "Object {0} in bank {1} has invalid child {2}",
                                objectInstance.Name,
                                objectInstance.Bank.Name,
                                reference.ObjectInstance.Name));
                        isValid = false;
                    }
                }
            }

            return isValid;
        }
    }
}
