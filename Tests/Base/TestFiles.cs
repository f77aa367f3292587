/*
 * Gives each test its own uniquely named temporary folder to write text files into, deleting the
 * folder and everything in it on Dispose.
 */
using System;
using System.IO;

namespace Tests.Base
{
    /// <summary>
    /// A fresh temporary folder per test, removed on Dispose.
    /// </summary>
    public sealed class TestFiles : IDisposable
    {
        public TestFiles()
        {
            // A GUID in N form keeps tests from sharing a folder.
            Dir = Path.Combine(Path.GetTempPath(), "solvitra-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
        }

        public string Dir { get; private set; }

        public string Write(string name, string text)
        {
            string path = Path.Combine(Dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        public void Dispose()
        {
            Directory.Delete(Dir, true);
        }
    }
}
