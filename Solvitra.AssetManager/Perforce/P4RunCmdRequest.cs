/*
 * Carries one Perforce command and its arguments to an IP4RequestHandler, which runs it and fills
 * in Status, RecordSet and Errors on the same object.
 */
using System;
using System.Collections.Generic;
using P4API;
using Solvitra.AssetManager.Infrastructure.Enums;

namespace Solvitra.AssetManager.Perforce
{
    /// <summary>
    /// A Perforce command with its arguments, and its result once an IP4RequestHandler has run it.
    /// </summary>
    public class P4RunCmdRequest
    {
        public P4RunCmdRequest(string command, string[] args)
        {
            Command = command;
            Args = args;
            // Both lists start empty, so a handler can append records and errors without creating
            // them.
            RecordSet = new List<P4Record>();
            Errors = new List<string>();
        }

        public string Command { get; private set; }

        public string[] Args { get; private set; }

        /// <summary>
        /// Stays Pending, the enum's zero value, until a handler sets it.
        /// </summary>
        public RequestStatus Status { get; set; }

        public IList<P4Record> RecordSet { get; private set; }

        public IList<string> Errors { get; private set; }

        public string FormattedErrors
        {
            // One error per line; an empty string when there are no errors.
            get { return string.Join(Environment.NewLine, Errors); }
        }
    }
}
