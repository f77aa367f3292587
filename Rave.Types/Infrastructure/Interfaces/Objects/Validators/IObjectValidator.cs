using System.Collections.Generic;
using System.Text;
using Rave.Types.Infrastructure.Enums;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;

namespace Rave.Types.Infrastructure.Interfaces.Objects.Validators
{
    /// <summary>
    /// Checks the objects of the metadata types it supports beyond their field values.
    /// </summary>
    public interface IObjectValidator
    {
        IList<MetadataTypes> SupportedMetadataTypes { get; }

        bool IsBankValid(IObjectBank objectBank, out StringBuilder errors, out StringBuilder warnings);
        bool IsObjectValid(IObjectInstance objectInstance, out StringBuilder errors, out StringBuilder warnings);
    }
}
