/*
 * Holds an ordered set of object validators and runs them across one bank or many, merging their
 * results. A static constructor creates a shared instance exposed through Instance. The
 * constructor is public, so callers can create other instances, each registering the same four
 * validators. ValidateObjectBanks calls ValidateObjectBank for each bank, which calls each
 * validator's IsBankValid. Both levels AND the booleans and join the collected text, so output
 * follows validator order within each bank and bank order across banks.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Rave.Types.Infrastructure.Enums;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Interfaces.Objects.Validators;
using Rave.Types.Infrastructure.Interfaces.Validation;
using Rave.Types.Objects.Validators;

namespace Rave.Types.Validation
{
    public class ValidatorManager : IValidatorManager
    {
        private static IValidatorManager m_instance;
        private IList<IObjectValidator> m_objectValidators;

        static ValidatorManager()
        {
            if (null == Instance)
            {
                Instance = new ValidatorManager();
            }
        }

        public ValidatorManager()
        {
            ObjectValidators = new List<IObjectValidator>();
            // Validators must be registered after the list is assigned, because InitValidators
            // adds to ObjectValidators.
            InitValidators();
        }

        /// <summary>
        /// Singleton
        /// </summary>
        public static IValidatorManager Instance
        {
            get { return m_instance; }
            private set { m_instance = value; }
        }

        public IList<IObjectValidator> ObjectValidators
        {
            get { return m_objectValidators; }
            private set { m_objectValidators = value; }
        }

        public bool ValidateObjectBank(
            IObjectBank objectBank,
            out StringBuilder errors,
            out StringBuilder warnings)
        {
            bool overallValidStatus = true;
            errors = new StringBuilder();
            warnings = new StringBuilder();
            StringBuilder localErrors;
            StringBuilder localWarnings;

            // Every validator runs even after one fails, so a single call reports all problems
            // from all validators for the bank.
            foreach (IObjectValidator objectInstanceValidator in ObjectValidators)
            {
                if (!objectInstanceValidator.IsBankValid(objectBank, out localErrors, out localWarnings))
                {
                    overallValidStatus = false;
                }

                // Empty builders are skipped, and non-empty ones are appended as is with no
                // separator added, so any line breaks come from the validator's own text.
                if (localErrors.Length > 0)
                {
                    errors.Append(localErrors);
                }

                if (localWarnings.Length > 0)
                {
                    warnings.Append(localWarnings);
                }
            }

            return overallValidStatus;
        }

        public bool ValidateObjectBanks(
            IList<IObjectBank> objectBanks,
            out StringBuilder errors,
            out StringBuilder warnings)
        {
            bool overallValidStatus = true;
            errors = new StringBuilder();
            warnings = new StringBuilder();
            StringBuilder localErrors;
            StringBuilder localWarnings;

            foreach (IObjectBank objectBank in objectBanks)
            {
                // An empty list of banks yields true with empty errors and warnings.
                if (!ValidateObjectBank(objectBank, out localErrors, out localWarnings))
                {
                    overallValidStatus = false;
                }

                if (localErrors.Length > 0)
                {
                    errors.Append(localErrors);
                }

                if (localWarnings.Length > 0)
                {
                    warnings.Append(localWarnings);
                }
            }

            return overallValidStatus;
        }

        private void InitValidators()
        {
             // Registration order sets the order in which validators run and in which their
             // messages appear.
             ObjectValidators.Add(new SoundSetValidator());
             ObjectValidators.Add(new ReferenceValidator());
             ObjectValidators.Add(new CategoryValidator());
             ObjectValidators.Add(new ObjectCategoryValidator());
         }
    }
}
