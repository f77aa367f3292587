/*
 * Formats each Information, Warning or Error message as one XML element tagged with the current
 * context path. Each element is handed to an ILogWriter.
 */
using System.Security;

namespace rage.ToolLib.Logging
{
    /// <summary>
    /// Writes each entry as one XML element, e.g. &lt;Error context="tool/file"&gt;text&lt;/Error&gt;.
    /// </summary>
    public class XmlLog : ILog
    {
        private readonly ILogWriter m_Writer;
        private readonly ContextStack m_Contexts;

        public XmlLog(ILogWriter writer, ContextStack contexts, string context)
        {
            m_Writer = writer;
            m_Contexts = contexts;
            // Pushes its context onto the shared stack and never pops it. Each entry is tagged
            // with the stack's string form at write time, which includes contexts pushed by
            // anything else sharing the stack.
            m_Contexts.Push(context);
        }

        public void Information(string message)
        {
            Write("Information", message);
        }

        public void Warning(string message)
        {
            Write("Warning", message);
        }

        public void Error(string message)
        {
            Write("Error", message);
        }

        private void Write(string kind, string message)
        {
            // Context and message are escaped so that angle brackets, ampersands and quotes cannot
            // break the element or its attribute. The kind is inserted unescaped and only ever
            // receives the three fixed names.
            m_Writer.Write(string.Format("<{0} context=\"{1}\">{2}</{0}>", kind, SecurityElement.Escape(m_Contexts.ToString()), SecurityElement.Escape(message)));
        }
    }
}
