using System.Collections.Generic;
using System.Linq;

namespace rage.ToolLib.Logging
{
    /// <summary>
    /// The nested contexts (file, object, ...) that log entries are reported under.
    /// </summary>
    public class ContextStack
    {
        private readonly Stack<string> m_Contexts = new Stack<string>();

        public void Push(string context)
        {
            m_Contexts.Push(context);
        }

        /// <summary>
        /// The contexts from outermost to innermost, joined with '/'.
        /// </summary>
        public override string ToString()
        {
            return string.Join("/", m_Contexts.Reverse());
        }
    }
}
