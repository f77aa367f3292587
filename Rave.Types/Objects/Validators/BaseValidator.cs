/*
 * Base class for validators that judge a whole object instance instead of single field values.
 * Subclasses implement IsObjectValid and set SupportedMetadataTypes. IsBankValid runs
 * IsObjectValid over every instance in a bank and collects the errors and warnings of all
 * instances into one pair of builders.
 */
using System.Collections.Generic;
using System.Text;
using Rave.Types.Infrastructure.Enums;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Interfaces.Objects.Validators;

namespace Rave.Types.Objects.Validators
{
    /// <summary>
    /// Base class for more sophisticated validators that validate things other than field values
    /// </summary>
    public abstract class BaseValidator : IObjectValidator
    {
        #region Properties

        /// <summary>
        /// Set by subclasses to name the metadata types they check.
        /// </summary>
        public IList<MetadataTypes> SupportedMetadataTypes { get; protected set; }

        #endregion

        #region Implementation

        /// <summary>
        /// Keeps validating after a failure so the messages of every instance are gathered. An
        /// empty bank is valid and returns empty builders.
        /// </summary>
        public bool IsBankValid(IObjectBank objectBank, out StringBuilder errors, out StringBuilder warnings)
        {
            var isValid = true;
            errors = new StringBuilder();
            warnings = new StringBuilder();

            foreach (var instance in objectBank.ObjectInstances)
            {
                StringBuilder currentErrors;
                StringBuilder currentWarnings;
                if (!IsObjectValid(instance, out currentErrors, out currentWarnings))
                    isValid = false;
                if (currentErrors.Length > 0)
                    errors.Append(currentErrors);
                if (currentWarnings.Length > 0)
                    warnings.Append(currentWarnings);
            }
            return isValid;
        }

        /// <summary>
        /// Implementations must assign both out builders, because IsBankValid reads their Length
        /// after every call.
        /// </summary>
        public abstract bool IsObjectValid(IObjectInstance objectInstance, out StringBuilder errors, out StringBuilder warnings);
        #endregion
    }
}
