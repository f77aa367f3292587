// Stands in for the Perforce server, which is not available here. The depot is a plain local
// folder: the latest revision of //<folder name>/a/b.xml is the file <folder>/a/b.xml. Files put
// into the folder by hand count as revision 1. The folder's .p4 subfolder holds state.xml (file
// revisions, changelists, open files, locks, each workspace's have-list) and, under rev/, the
// older revisions (rev/a/b.xml#1). Every operation reads and writes state.xml while holding
// .p4/lock, so several processes can share the depot.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Serialization;

namespace Stubs.Perforce
{
    public class Depot
    {
        private static readonly XmlSerializer ms_serializer = new XmlSerializer(typeof(DepotState));

        public Depot(string folder)
        {
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            {
                throw new DirectoryNotFoundException("Connect to server failed; no depot folder " + folder);
            }

            Folder = Path.GetFullPath(folder).TrimEnd('/', '\\');
            Name = Path.GetFileName(Folder);
        }

        /// <summary>
        /// Full path of the depot folder.
        /// </summary>
        public string Folder { get; private set; }

        /// <summary>
        /// Depot name, from the folder name: depot paths start with //Name/.
        /// </summary>
        public string Name { get; private set; }

        private string StateFolder
        {
            get { return Path.Combine(Folder, ".p4"); }
        }

        /// <summary>
        /// Runs an operation on the depot state and saves the state afterwards, unless the
        /// operation throws.
        /// </summary>
        public T Run<T>(Func<DepotState, T> operation)
        {
            Directory.CreateDirectory(StateFolder);
            string lockFile = Path.Combine(StateFolder, "lock");
            string stateFile = Path.Combine(StateFolder, "state.xml");
            FileStream lockStream = null;
            for (int tries = 0; lockStream == null; tries++)
            {
                try
                {
                    lockStream = new FileStream(lockFile, FileMode.CreateNew, FileAccess.Write);
                }
                catch (IOException) when (tries < 400)
                {
                    Thread.Sleep(50);
                }
            }

            try
            {
                DepotState state;
                if (File.Exists(stateFile))
                {
                    using (FileStream stream = File.OpenRead(stateFile))
                    {
                        state = (DepotState)ms_serializer.Deserialize(stream);
                    }
                }
                else
                {
                    state = new DepotState();
                }

                state.Folder = Folder;
                T result = operation(state);
                using (FileStream stream = new FileStream(stateFile, FileMode.Create))
                {
                    ms_serializer.Serialize(stream, state);
                }

                return result;
            }
            finally
            {
                lockStream.Dispose();
                File.Delete(lockFile);
            }
        }

        /// <summary>
        /// The path under root that matches relativePath ignoring case, relative and with '/'
        /// separators; null when there is none.
        /// </summary>
        public static string FindCase(string root, string relativePath)
        {
            string current = root;
            var parts = new List<string>();
            foreach (string part in relativePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string next = Path.Combine(current, part);
                if (!File.Exists(next) && !Directory.Exists(next))
                {
                    next = Directory.Exists(current)
                        ? Directory.EnumerateFileSystemEntries(current).FirstOrDefault(e => string.Equals(Path.GetFileName(e), part, StringComparison.OrdinalIgnoreCase))
                        : null;
                    if (next == null)
                    {
                        return null;
                    }
                }

                parts.Add(Path.GetFileName(next));
                current = next;
            }

            return string.Join("/", parts);
        }
    }

    [XmlRoot("Depot")]
    public class DepotState
    {
        public DepotState()
        {
            Files = new List<DepotFile>();
            Changes = new List<DepotChange>();
            Have = new List<DepotHave>();
        }

        /// <summary>
        /// Last changelist number given out.
        /// </summary>
        [XmlAttribute]
        public int LastChange { get; set; }

        [XmlElement("File")]
        public List<DepotFile> Files { get; set; }

        [XmlElement("Change")]
        public List<DepotChange> Changes { get; set; }

        [XmlElement("Have")]
        public List<DepotHave> Have { get; set; }

        [XmlIgnore]
        public string Folder { get; set; }

        /// <summary>
        /// The file at a depot-relative path, ignoring case; a file found only in the folder is
        /// taken in as revision 1. Null when the depot never had it.
        /// </summary>
        public DepotFile Find(string relativePath)
        {
            DepotFile file = Files.FirstOrDefault(f => string.Equals(f.Path, relativePath, StringComparison.OrdinalIgnoreCase));
            if (file == null)
            {
                string actual = Depot.FindCase(Folder, relativePath);
                if (actual != null && actual.Split('/')[0] != ".p4" && File.Exists(Path.Combine(Folder, actual)))
                {
                    string full = Path.Combine(Folder, actual);
                    file = new DepotFile { Path = actual };
                    file.Revisions.Add(new DepotRevision { Number = 1, Action = "add", Time = ToTime(File.GetLastWriteTimeUtc(full)) });
                    Files.Add(file);
                }
            }

            return file;
        }

        /// <summary>
        /// Files whose path matches a Perforce file spec: "..." matches anything, "*" anything
        /// but '/', and a spec that ends in '/' or names a folder takes everything below it.
        /// </summary>
        public IList<DepotFile> Match(string spec)
        {
            var known = new HashSet<string>(Files.Select(f => f.Path), StringComparer.OrdinalIgnoreCase);
            foreach (string full in Directory.EnumerateFiles(Folder, "*", SearchOption.AllDirectories))
            {
                string relativePath = full.Substring(Folder.Length + 1).Replace('\\', '/');
                if (!relativePath.StartsWith(".p4/") && !known.Contains(relativePath))
                {
                    Find(relativePath);
                }
            }

            Regex regex = SpecRegex(spec);
            List<DepotFile> matches = Files.Where(f => regex.IsMatch(f.Path)).ToList();
            if (matches.Count == 0 && !spec.Contains("*") && !spec.Contains("..."))
            {
                regex = SpecRegex(spec.TrimEnd('/') + "/...");
                matches = Files.Where(f => regex.IsMatch(f.Path)).ToList();
            }

            return matches.OrderBy(f => f.Path, StringComparer.OrdinalIgnoreCase).ToList();
        }

        private static Regex SpecRegex(string spec)
        {
            if (spec.EndsWith("/") || spec.Length == 0)
            {
                spec += "...";
            }

            string pattern = Regex.Escape(spec).Replace(@"\.\.\.", ".*").Replace(@"\*", "[^/]*");
            return new Regex("^" + pattern + "$", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// A pending changelist by number; the default changelist is one per workspace.
        /// </summary>
        public DepotChange FindPending(string number, string user, string client)
        {
            return Changes.FirstOrDefault(c => c.Status == "pending" && c.Number == number && (number != "default" || (c.User == user && c.Client == client)));
        }

        /// <summary>
        /// The pending changelists that have the file open.
        /// </summary>
        public IEnumerable<DepotChange> OpenedIn(string relativePath)
        {
            return Changes.Where(c => c.Status == "pending" && c.GetOpen(relativePath) != null);
        }

        public int GetHave(string workspace, string relativePath)
        {
            DepotHave have = Have.FirstOrDefault(h => h.Workspace == workspace && string.Equals(h.Path, relativePath, StringComparison.OrdinalIgnoreCase));
            return have == null ? 0 : have.Revision;
        }

        public void SetHave(string workspace, string relativePath, int revision)
        {
            Have.RemoveAll(h => h.Workspace == workspace && string.Equals(h.Path, relativePath, StringComparison.OrdinalIgnoreCase));
            if (revision > 0)
            {
                Have.Add(new DepotHave { Workspace = workspace, Path = relativePath, Revision = revision });
            }
        }

        /// <summary>
        /// Where the content of a revision is kept: the latest in the depot folder itself, older
        /// ones under .p4/rev.
        /// </summary>
        public string ContentPath(DepotFile file, int revision)
        {
            return revision == file.Head.Number
                ? Path.Combine(Folder, file.Path)
                : Path.Combine(Folder, ".p4", "rev", file.Path + "#" + revision);
        }

        /// <summary>
        /// Writes a new revision of the file: the previous content moves to .p4/rev, the new
        /// content (none for a delete) takes its place.
        /// </summary>
        public DepotRevision AddRevision(DepotFile file, int change, string action, string content)
        {
            string headPath = Path.Combine(Folder, file.Path);
            if (file.Head != null && File.Exists(headPath))
            {
                string oldPath = Path.Combine(Folder, ".p4", "rev", file.Path + "#" + file.Head.Number);
                Directory.CreateDirectory(Path.GetDirectoryName(oldPath));
                File.Copy(headPath, oldPath, true);
                File.Delete(headPath);
            }

            if (content != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(headPath));
                File.Copy(content, headPath, true);
                File.SetAttributes(headPath, FileAttributes.Normal);
            }

            var revision = new DepotRevision
            {
                Number = file.Head == null ? 1 : file.Head.Number + 1,
                Change = change,
                Action = action,
                Time = ToTime(DateTime.UtcNow)
            };
            file.Revisions.Add(revision);
            return revision;
        }

        /// <summary>
        /// Seconds since 1970 (UTC), as Perforce gives times.
        /// </summary>
        public static long ToTime(DateTime utc)
        {
            return (long)(utc - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }
    }

    public class DepotFile
    {
        public DepotFile()
        {
            Revisions = new List<DepotRevision>();
        }

        /// <summary>
        /// Path below the depot root, with '/' separators.
        /// </summary>
        [XmlAttribute]
        public string Path { get; set; }

        [XmlElement("Rev")]
        public List<DepotRevision> Revisions { get; set; }

        [XmlIgnore]
        public DepotRevision Head
        {
            get { return Revisions.LastOrDefault(); }
        }

        [XmlIgnore]
        public bool IsDeleted
        {
            get { return Head == null || Head.Action == "delete"; }
        }

        /// <summary>
        /// The latest revision submitted at or before the changelist.
        /// </summary>
        public DepotRevision At(int change)
        {
            return Revisions.LastOrDefault(r => r.Change <= change);
        }
    }

    public class DepotRevision
    {
        [XmlAttribute]
        public int Number { get; set; }

        [XmlAttribute]
        public int Change { get; set; }

        /// <summary>
        /// add, edit or delete.
        /// </summary>
        [XmlAttribute]
        public string Action { get; set; }

        [XmlAttribute]
        public long Time { get; set; }
    }

    public class DepotChange
    {
        public DepotChange()
        {
            Files = new List<DepotOpenFile>();
        }

        /// <summary>
        /// The changelist number, or "default" for a workspace's default changelist.
        /// </summary>
        [XmlAttribute]
        public string Number { get; set; }

        /// <summary>
        /// pending or submitted.
        /// </summary>
        [XmlAttribute]
        public string Status { get; set; }

        [XmlAttribute]
        public string User { get; set; }

        [XmlAttribute]
        public string Client { get; set; }

        public string Description { get; set; }

        [XmlElement("Open")]
        public List<DepotOpenFile> Files { get; set; }

        public DepotOpenFile GetOpen(string relativePath)
        {
            return Files.FirstOrDefault(f => string.Equals(f.Path, relativePath, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// A file opened in a changelist: in a pending one with the revision it was opened at, in a
    /// submitted one with the revision the submit made.
    /// </summary>
    public class DepotOpenFile
    {
        [XmlAttribute]
        public string Path { get; set; }

        [XmlAttribute]
        public string Action { get; set; }

        [XmlAttribute]
        public bool Locked { get; set; }

        [XmlAttribute]
        public int Revision { get; set; }
    }

    /// <summary>
    /// The revision of a file that a workspace has.
    /// </summary>
    public class DepotHave
    {
        /// <summary>
        /// user@workspace.
        /// </summary>
        [XmlAttribute]
        public string Workspace { get; set; }

        [XmlAttribute]
        public string Path { get; set; }

        [XmlAttribute]
        public int Revision { get; set; }
    }
}
