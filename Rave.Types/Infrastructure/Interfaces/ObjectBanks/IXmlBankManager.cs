/*
 * Declares how the banks of one metadata type are held. A bank can be loaded from a single file or
 * from a whole folder, found by path or by name, or removed, and references across the banks can
 * be computed.
 */
using System.Collections.Generic;
using System.IO;
using Rave.TypeDefinitions.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Enums;

namespace Rave.Types.Infrastructure.Interfaces.ObjectBanks
{
    /// <summary>
    /// The banks of one metadata type (or its templates), loaded from a folder tree.
    /// </summary>
    public interface IXmlBankManager
    {
        List<IXmlBank> Banks { get; }
        BankTypes BankType { get; }
        List<IObjectBank> ObjectBanks { get; }
        List<ITemplateBank> TemplateBanks { get; }

        void ComputeReferences();
        IXmlBank FindBank(string path);
        IObjectBank FindObjectBank(string path);
        IObjectBank FindObjectBankByName(string name);
        /// <summary>
        /// The overload without a BankTypes argument leaves the bank type to the implementation.
        /// </summary>
        void LoadBank(FileInfo file, string episode, string type);
        void LoadBank(FileInfo file, string episode, string type, BankTypes bankType);
        /// <summary>
        /// LoadBanks takes either a path string together with type definitions, or a DirectoryInfo
        /// without them.
        /// </summary>
        void LoadBanks(string path, string episode, string type, ITypeDefinitions typeDefs, BankTypes bankType);
        void LoadBanks(DirectoryInfo directory, string episode, string type, BankTypes bankType);
        void RemoveBank(IXmlBank bank);
    }
}
