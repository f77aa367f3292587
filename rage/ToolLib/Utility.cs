using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace rage.ToolLib
{
    public static class Utility
    {
        /// <summary>
        /// Returns the bytes in reverse order (the array passed in is reversed in place too).
        /// </summary>
        public static byte[] Reverse(byte[] bytes)
        {
            Array.Reverse(bytes);
            return bytes;
        }

        /// <summary>
        /// Parses "KEY=value" pairs separated by commas, semicolons or spaces; keys ignore case.
        /// A pair without '=' gets an empty value.
        /// </summary>
        public static Dictionary<string, string> ParseKeyValueString(string text)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string pair in text.Split(new[] { ',', ';', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                if (equals < 0)
                {
                    result[pair] = string.Empty;
                }
                else
                {
                    result[pair.Substring(0, equals).Trim()] = pair.Substring(equals + 1).Trim();
                }
            }
            return result;
        }

        /// <summary>
        /// MD5 of the file's bytes as 32 lower-case hex digits.
        /// </summary>
        public static string FileMd5(string path)
        {
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(path))
            {
                var builder = new StringBuilder();
                foreach (byte b in md5.ComputeHash(stream))
                {
                    builder.Append(b.ToString("x2"));
                }
                return builder.ToString();
            }
        }
    }
}
