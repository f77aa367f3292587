/*
 * Holds the object validators and checks one object bank. It returns a pass flag and hands back
 * errors and warnings as separate builders through out parameters.
 */
using System.Collections.Generic;
using System.Text;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.Types.Infrastructure.Interfaces.Objects.Validators;

namespace Rave.Types.Infrastructure.Interfaces.Validation
{
    /// <summary>
    /// Runs the object validators over banks.
    /// </summary>
    public interface IValidatorManager
    {
        IList<IObjectValidator> ObjectValidators { get; }

        bool ValidateObjectBank(IObjectBank objectBank, out StringBuilder errors, out StringBuilder warnings);
    }
}
