// Stand-in for the maker's metadata compiler library (rage.Compiler), which is another program of
// the maker and not in this repository: the members the editor calls, compiling objects with a
// plain layout (see MetaDataCompiler).
using System;
using System.Collections.Generic;
using rage.Enums;
using rage.Templates;
using rage.ToolLib.Writer;

namespace rage.Compiler
{
    public interface IMetaDataCompiler
    {
        /// <summary>
        /// Raised with a context and a message for each object that can't be compiled.
        /// </summary>
        event Action<string, string, bool> LoggedError;

        /// <summary>
        /// Raised with a context when compiling an object throws.
        /// </summary>
        event Action<string, Exception> LoggedException;

        /// <summary>
        /// The version of the compiled layout; builds name their output files with it.
        /// </summary>
        string Version { get; }

        ITemplateManager CreateTemplateManager();

        void Compile(IList<DocumentEntry> documents, BinaryWriter writer, audMetadataFile metadataFile, int schemaVersion, EnumRuntimeMode runtimeMode, string nameTablePath, bool editMode);
    }

    /// <summary>
    /// One object bank handed to the compiler.
    /// </summary>
    public class DocumentEntry
    {
        public System.Xml.Linq.XDocument Document { get; set; }
        public string DocumentPath { get; set; }
    }
}
