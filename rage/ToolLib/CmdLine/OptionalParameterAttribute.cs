using System;

namespace rage.ToolLib.CmdLine
{
    /// <summary>
    /// Marks a CommandLineConfiguration property that may be left off the command line.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class OptionalParameterAttribute : Attribute
    {
    }
}
