using System.Text;

namespace rage.ToolLib
{
    /// <summary>
    /// Hashes a name to the 32-bit key the runtime uses to find it (one-at-a-time hash of the
    /// lower-cased name, with back slashes read as forward slashes).
    /// </summary>
    public class Hash
    {
        private string m_Value;
        private uint m_Key;

        public string Value
        {
            get { return m_Value; }
            set
            {
                m_Value = value;
                m_Key = Compute(value);
            }
        }

        public uint Key
        {
            get { return m_Key; }
        }

        private static uint Compute(string value)
        {
            uint key = 0;
            if (value == null)
            {
                return key;
            }
            foreach (byte b in Encoding.UTF8.GetBytes(value.ToLowerInvariant().Replace('\\', '/')))
            {
                key += b;
                key += key << 10;
                key ^= key >> 6;
            }
            key += key << 3;
            key ^= key >> 11;
            key += key << 15;
            return key;
        }
    }
}
