using System;
using System.Collections.Generic;
using rage;
using Rave.BuildManager.Infrastructure.Enums;

namespace Rave.BuildManager.Infrastructure.Interfaces
{
    /// <summary>
    /// Runs wave and metadata builds.
    /// </summary>
    public interface IBuildManager
    {
        /// <summary>
        /// Raised when a build needs the open banks saved first.
        /// </summary>
        event Action SaveAllBanks;

        void Build(audBuildSet buildSet, string platformTag, ISet<string> packNames = null);
        void Build(MetadataBuildType metadataBuildType, audMetadataType metadataType);
    }
}
