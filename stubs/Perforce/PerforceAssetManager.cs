// Stands in for the Perforce client and its connection to the server (neither is available here);
// the server side is Depot. Mapping: the workspace is the local folder named as depot root
// (-DEPOTROOT); the depot is the folder named as server (-ASSETSERVER) and its name is the depot
// name. //<depot name>/a/b.xml is <depot root>/a/b.xml in the workspace and <server>/a/b.xml in
// the depot; a local path outside the depot root is outside the client view. Names are matched
// ignoring case and '\' counts as '/'. The workspace name (client, else the project) and the user
// tell one workspace's changelists, open files and have-list from another's.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using P4API;
using Solvitra.AssetManager.Infrastructure.Data;
using Solvitra.AssetManager.Infrastructure.Enums;
using Solvitra.AssetManager.Infrastructure.Interfaces;
using Solvitra.AssetManager.Interfaces;
using Solvitra.AssetManager.Perforce;
using Solvitra.AssetManager.Perforce.Interfaces;

namespace Stubs.Perforce
{
    /// <summary>
    /// Answers the asset manager's calls by turning each path into a path below the depot root
    /// (ToRelative, or Require, which throws outside the view) and then working on the shared
    /// DepotState inside Depot.Run. Files opened for edit, add or delete are entries of a pending
    /// DepotChange of this user and client, and the have-list is kept per user@client. Changelist
    /// objects handed out are cached in m_changeLists by number and made through Known. RefreshView
    /// drops cached changelists that are no longer pending in the depot but keeps "default", whose
    /// depot change PendingChange makes when a file is first opened in it. Submit turns the open
    /// entries into new revisions and renumbers the change when a later one was submitted first.
    /// </summary>
    public class PerforceAssetManager : IAssetManager, IP4RequestHandler
    {
        private const string DefaultChange = "default";

        private readonly Dictionary<string, PerforceChangeList> m_changeLists = new Dictionary<string, PerforceChangeList>(StringComparer.OrdinalIgnoreCase);

        public PerforceAssetManager(string depotFolder, string client, string user, string workspace)
        {
            Depot = new Depot(depotFolder);
            Workspace = Path.GetFullPath(Native(workspace)).TrimEnd(Path.DirectorySeparatorChar);
            Directory.CreateDirectory(Workspace);
            Client = client;
            User = user;
        }

        private Depot Depot { get; set; }

        private string Workspace { get; set; }

        private string Client { get; set; }

        private string User { get; set; }

        private string Me
        {
            get { return User + "@" + Client; }
        }

        #region Paths

        private static string Native(string path)
        {
            return path.Replace('\\', '/').Replace('/', Path.DirectorySeparatorChar);
        }

        private static bool IsDepotPath(string path)
        {
            return path.Replace('\\', '/').StartsWith("//");
        }

        /// <summary>
        /// The path below the depot root, with '/' separators, of a depot path or a local path in
        /// the workspace; null when it is outside both.
        /// </summary>
        private string ToRelative(string path)
        {
            string root = "//" + Depot.Name;
            string fullPath = path.Replace('\\', '/');
            if (!IsDepotPath(path))
            {
                root = Workspace.Replace('\\', '/');
                fullPath = Path.GetFullPath(Native(path)).Replace('\\', '/');
            }

            if (string.Equals(fullPath, root, StringComparison.OrdinalIgnoreCase))
            {
                return string.Empty;
            }

            return fullPath.StartsWith(root + "/", StringComparison.OrdinalIgnoreCase) ? fullPath.Substring(root.Length + 1) : null;
        }

        private string Require(string path)
        {
            string relativePath = ToRelative(path);
            if (relativePath == null)
            {
                throw new ArgumentException(path + " - file(s) not in client view.");
            }

            return relativePath;
        }

        internal string ToDepot(string relativePath)
        {
            return "//" + Depot.Name + "/" + relativePath;
        }

        internal string ToLocal(string relativePath)
        {
            return relativePath.Length == 0 ? Workspace : Workspace + Path.DirectorySeparatorChar + Native(relativePath);
        }

        /// <summary>
        /// The workspace file of a path below the depot root, in the case of the file on disc if
        /// there is one.
        /// </summary>
        private string LocalFile(string relativePath)
        {
            return ToLocal(Depot.FindCase(Workspace, relativePath) ?? relativePath);
        }

        public string GetLocalPath(string path)
        {
            return IsDepotPath(path) ? ToLocal(Require(path)) : Native(path);
        }

        public string GetDepotPath(string path)
        {
            return IsDepotPath(path) ? path.Replace('\\', '/') : ToDepot(Require(path));
        }

        #endregion // Paths

        #region Files

        private static void CopyFile(string from, string to, bool readOnly)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            if (File.Exists(to))
            {
                File.SetAttributes(to, FileAttributes.Normal);
            }

            File.Copy(from, to, true);
            File.SetAttributes(to, readOnly ? FileAttributes.ReadOnly : FileAttributes.Normal);
        }

        private static void DeleteFile(string file)
        {
            if (File.Exists(file))
            {
                File.SetAttributes(file, FileAttributes.Normal);
                File.Delete(file);
            }
        }

        private static bool SameContent(string first, string second)
        {
            return File.Exists(first) && File.Exists(second) && File.ReadAllBytes(first).SequenceEqual(File.ReadAllBytes(second));
        }

        private static DateTime FromTime(long time)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(time).ToLocalTime();
        }

        /// <summary>
        /// Brings one workspace file to a revision (null or a delete removes it). Returns an error,
        /// or null.
        /// </summary>
        private string SyncFile(DepotState state, DepotFile file, DepotRevision revision, bool force)
        {
            string local = LocalFile(file.Path);
            int have = state.GetHave(Me, file.Path);
            if (revision == null || revision.Action == "delete")
            {
                if (have != 0)
                {
                    DeleteFile(local);
                    state.SetHave(Me, file.Path, 0);
                }

                return null;
            }

            if (!force && File.Exists(local))
            {
                if (have == revision.Number)
                {
                    return null;
                }

                if (!new FileInfo(local).IsReadOnly)
                {
                    return "Can't clobber writable file " + local;
                }
            }

            CopyFile(state.ContentPath(file, revision.Number), local, true);
            state.SetHave(Me, file.Path, revision.Number);
            return null;
        }

        private bool Mine(DepotChange change)
        {
            return change.User == User && change.Client == Client;
        }

        private DepotChange MyChange(DepotState state, string relativePath)
        {
            return state.OpenedIn(relativePath).FirstOrDefault(Mine);
        }

        private bool LockedElsewhere(DepotState state, string relativePath)
        {
            return state.OpenedIn(relativePath).Any(c => !Mine(c) && c.GetOpen(relativePath).Locked);
        }

        #endregion // Files

        #region Changelists

        public IDictionary<string, IChangeList> ChangeLists
        {
            get
            {
                RefreshView();
                return m_changeLists.ToDictionary(c => c.Key, c => (IChangeList)c.Value, StringComparer.OrdinalIgnoreCase);
            }
        }

        private PerforceChangeList Known(string number, string description)
        {
            PerforceChangeList changeList;
            if (!m_changeLists.TryGetValue(number, out changeList))
            {
                changeList = new PerforceChangeList(this, number);
                m_changeLists.Add(number, changeList);
            }

            if (description != null)
            {
                changeList.Description = description;
            }

            return changeList;
        }

        /// <summary>
        /// A pending changelist of this workspace to open files in; the default one is made when
        /// first needed.
        /// </summary>
        private DepotChange PendingChange(DepotState state, string number)
        {
            DepotChange change = state.FindPending(number, User, Client);
            if (change == null && number == DefaultChange)
            {
                change = new DepotChange { Number = DefaultChange, Status = "pending", User = User, Client = Client };
                state.Changes.Add(change);
            }

            if (change == null)
            {
                throw new ArgumentException("Change " + number + " unknown.");
            }

            if (!Mine(change))
            {
                throw new InvalidOperationException("Change " + number + " belongs to " + change.User + "@" + change.Client + ".");
            }

            return change;
        }

        public IChangeList CreateChangeList(string description)
        {
            string number = Depot.Run(state =>
            {
                state.LastChange++;
                var change = new DepotChange
                {
                    Number = state.LastChange.ToString(CultureInfo.InvariantCulture),
                    Status = "pending",
                    User = User,
                    Client = Client,
                    Description = description
                };
                state.Changes.Add(change);
                return change.Number;
            });
            return Known(number, description);
        }

        public IChangeList GetChangeList(string number, bool refresh)
        {
            if (number == DefaultChange || (!refresh && m_changeLists.ContainsKey(number)))
            {
                return Known(number, null);
            }

            DepotChange change = Depot.Run(state => PendingChange(state, number));
            return Known(change.Number, change.Description);
        }

        public IList<string> GetChangeListFiles(string number, bool depotPaths)
        {
            DepotChange change = Depot.Run(state => number == DefaultChange
                ? state.FindPending(number, User, Client)
                : state.Changes.FirstOrDefault(c => c.Number == number));
            if (change == null)
            {
                throw new ArgumentException("Change " + number + " unknown.");
            }

            return change.Files.Select(f => depotPaths ? ToDepot(f.Path) : ToLocal(f.Path)).ToList();
        }

        public int GetLatestChangeListNumber()
        {
            return Depot.Run(LastSubmitted);
        }

        private static int LastSubmitted(DepotState state)
        {
            return state.Changes.Where(c => c.Status == "submitted").Select(c => int.Parse(c.Number, CultureInfo.InvariantCulture)).DefaultIfEmpty(0).Max();
        }

        public void RefreshView()
        {
            List<DepotChange> pending = Depot.Run(state => state.Changes.Where(c => c.Status == "pending" && Mine(c)).ToList());
            foreach (string number in m_changeLists.Keys.Where(n => n != DefaultChange && pending.All(c => c.Number != n)).ToList())
            {
                m_changeLists.Remove(number);
            }

            Known(DefaultChange, null);
            foreach (DepotChange change in pending)
            {
                Known(change.Number, change.Description);
            }
        }

        /// <summary>
        /// Where the Perforce client opens a connection to the server, this stub only checks that
        /// the depot folder exists and rereads this workspace's pending changelists.
        /// </summary>
        public void Reconnect()
        {
            if (!Directory.Exists(Depot.Folder))
            {
                throw new DirectoryNotFoundException("Connect to server failed; no depot folder " + Depot.Folder);
            }

            RefreshView();
        }

        internal IList<IAsset> GetAssets(PerforceChangeList changeList)
        {
            DepotChange change = Depot.Run(state => state.FindPending(changeList.NumberAsString, User, Client));
            return change == null ? new List<IAsset>() : change.Files.Select(f => (IAsset)changeList.AssetFor(f.Path)).ToList();
        }

        internal IAsset GetAsset(PerforceChangeList changeList, string path)
        {
            string relativePath = ToRelative(path);
            DepotChange change = Depot.Run(state => state.FindPending(changeList.NumberAsString, User, Client));
            DepotOpenFile open = change == null || relativePath == null ? null : change.GetOpen(relativePath);
            return open == null ? null : changeList.AssetFor(open.Path);
        }

        internal IAsset Checkout(PerforceChangeList changeList, string path, bool lockAsset)
        {
            string relativePath = Require(path);
            DepotChange opened = Depot.Run(state =>
            {
                DepotFile file = state.Find(relativePath);
                if (file == null || file.IsDeleted)
                {
                    throw new FileNotFoundException(ToDepot(relativePath) + " - no such file(s).");
                }

                if (lockAsset && LockedElsewhere(state, relativePath))
                {
                    throw new InvalidOperationException(ToDepot(relativePath) + " - already locked by " + GetStatus(state, relativePath).Owner);
                }

                DepotChange change = MyChange(state, relativePath);
                if (change == null)
                {
                    if (state.GetHave(Me, relativePath) == 0)
                    {
                        string error = SyncFile(state, file, file.Head, false);
                        if (error != null)
                        {
                            throw new IOException(error);
                        }
                    }

                    change = PendingChange(state, changeList.NumberAsString);
                    change.Files.Add(new DepotOpenFile { Path = file.Path, Action = "edit", Revision = state.GetHave(Me, relativePath) });
                }
                else if (change.GetOpen(relativePath).Action != "edit")
                {
                    throw new InvalidOperationException(ToDepot(relativePath) + " - can't edit (already opened for " + change.GetOpen(relativePath).Action + ")");
                }

                change.GetOpen(relativePath).Locked |= lockAsset;
                if (File.Exists(LocalFile(file.Path)))
                {
                    File.SetAttributes(LocalFile(file.Path), FileAttributes.Normal);
                }

                return change;
            });
            return Known(opened.Number, opened.Description).AssetFor(opened.GetOpen(relativePath).Path);
        }

        internal bool Lock(string path)
        {
            string relativePath = ToRelative(path);
            return relativePath != null && Depot.Run(state =>
            {
                DepotChange change = MyChange(state, relativePath);
                if (change == null || LockedElsewhere(state, relativePath))
                {
                    return false;
                }

                change.GetOpen(relativePath).Locked = true;
                return true;
            });
        }

        internal IAsset MarkForAdd(PerforceChangeList changeList, string path)
        {
            string relativePath = Require(path);
            DepotChange opened = Depot.Run(state =>
            {
                DepotFile file = state.Find(relativePath);
                if (file != null && !file.IsDeleted)
                {
                    throw new InvalidOperationException(ToDepot(relativePath) + " - can't add existing file");
                }

                DepotChange change = MyChange(state, relativePath);
                if (change != null && change.GetOpen(relativePath).Action != "add")
                {
                    throw new InvalidOperationException(ToDepot(relativePath) + " - can't add (already opened for " + change.GetOpen(relativePath).Action + ")");
                }

                if (change == null)
                {
                    // A new file takes the case of the local file.
                    change = PendingChange(state, changeList.NumberAsString);
                    string filePath = file != null ? file.Path : Depot.FindCase(Workspace, relativePath) ?? relativePath;
                    change.Files.Add(new DepotOpenFile { Path = filePath, Action = "add" });
                }

                return change;
            });
            return Known(opened.Number, opened.Description).AssetFor(opened.GetOpen(relativePath).Path);
        }

        internal IAsset MarkForDelete(PerforceChangeList changeList, string path)
        {
            string relativePath = Require(path);
            DepotChange opened = Depot.Run(state =>
            {
                DepotFile file = state.Find(relativePath);
                if (file == null || file.IsDeleted)
                {
                    throw new FileNotFoundException(ToDepot(relativePath) + " - no such file(s).");
                }

                DepotChange change = MyChange(state, relativePath);
                if (change != null)
                {
                    throw new InvalidOperationException(ToDepot(relativePath) + " - can't delete (already opened for " + change.GetOpen(relativePath).Action + ")");
                }

                int have = state.GetHave(Me, relativePath);
                change = PendingChange(state, changeList.NumberAsString);
                change.Files.Add(new DepotOpenFile { Path = file.Path, Action = "delete", Revision = have != 0 ? have : file.Head.Number });
                DeleteFile(LocalFile(file.Path));
                return change;
            });
            return Known(opened.Number, opened.Description).AssetFor(opened.GetOpen(relativePath).Path);
        }

        /// <summary>
        /// Takes a file out of this workspace's changelists: the local file gets back the revision
        /// it was opened at, unless keepLocalFile; an added file's local file stays unless
        /// deleteAddedFile.
        /// </summary>
        private void RevertFile(DepotState state, string relativePath, bool deleteAddedFile, bool keepLocalFile)
        {
            DepotChange change = MyChange(state, relativePath);
            if (change == null)
            {
                return;
            }

            DepotOpenFile open = change.GetOpen(relativePath);
            change.Files.Remove(open);
            string local = LocalFile(open.Path);
            if (keepLocalFile)
            {
                return;
            }

            if (open.Action == "add")
            {
                if (deleteAddedFile)
                {
                    DeleteFile(local);
                }
            }
            else
            {
                CopyFile(state.ContentPath(state.Find(relativePath), open.Revision), local, true);
                state.SetHave(Me, relativePath, open.Revision);
            }
        }

        internal void Revert(string relativePath, bool deleteAddedFile, bool keepLocalFile)
        {
            Depot.Run(state =>
            {
                RevertFile(state, relativePath, deleteAddedFile, keepLocalFile);
                return 0;
            });
        }

        internal void Revert(PerforceChangeList changeList, bool deleteAddedFiles, bool unchangedOnly)
        {
            Depot.Run(state =>
            {
                DepotChange change = state.FindPending(changeList.NumberAsString, User, Client);
                foreach (DepotOpenFile open in change == null ? new List<DepotOpenFile>() : change.Files.ToList())
                {
                    // Only edits whose local file equals the revision they were opened at count as
                    // unchanged.
                    if (!unchangedOnly || (open.Action == "edit" && SameContent(LocalFile(open.Path), state.ContentPath(state.Find(open.Path), open.Revision))))
                    {
                        RevertFile(state, open.Path, deleteAddedFiles, false);
                    }
                }

                return 0;
            });
        }

        internal bool Submit(PerforceChangeList changeList, string description)
        {
            string submitted = Depot.Run(state =>
            {
                DepotChange change = state.FindPending(changeList.NumberAsString, User, Client);
                if (change == null || change.Files.Count == 0)
                {
                    return null;
                }

                var errors = new List<string>();
                foreach (DepotOpenFile open in change.Files)
                {
                    DepotFile file = state.Find(open.Path);
                    if (LockedElsewhere(state, open.Path))
                    {
                        errors.Add(ToDepot(open.Path) + " - locked by " + GetStatus(state, open.Path).Owner);
                    }
                    else if (open.Action == "add" ? file != null && !file.IsDeleted : file.IsDeleted || file.Head.Number != open.Revision)
                    {
                        errors.Add(ToDepot(open.Path) + " - must resolve: changed on the server since it was opened");
                    }
                    else if (open.Action != "delete" && !File.Exists(LocalFile(open.Path)))
                    {
                        errors.Add(LocalFile(open.Path) + " - file not found");
                    }
                }

                if (errors.Count > 0)
                {
                    throw new InvalidOperationException("Submit of change " + change.Number + " aborted:" + Environment.NewLine + string.Join(Environment.NewLine, errors));
                }

                // The changelist keeps its number unless a later one was submitted before it.
                int number;
                if (!int.TryParse(change.Number, NumberStyles.None, CultureInfo.InvariantCulture, out number) || number < LastSubmitted(state))
                {
                    number = ++state.LastChange;
                }

                foreach (DepotOpenFile open in change.Files)
                {
                    DepotFile file = state.Find(open.Path);
                    if (file == null)
                    {
                        file = new DepotFile { Path = open.Path };
                        state.Files.Add(file);
                    }

                    string local = open.Action == "delete" ? null : LocalFile(open.Path);
                    DepotRevision revision = state.AddRevision(file, number, open.Action, local);
                    open.Revision = revision.Number;
                    open.Locked = false;
                    state.SetHave(Me, open.Path, local != null ? revision.Number : 0);
                    if (local != null)
                    {
                        File.SetAttributes(local, FileAttributes.ReadOnly);
                    }
                }

                change.Number = number.ToString(CultureInfo.InvariantCulture);
                change.Status = "submitted";
                change.Description = description ?? change.Description;
                return change.Number;
            });

            if (submitted == null)
            {
                return false;
            }

            if (changeList.NumberAsString != DefaultChange)
            {
                m_changeLists.Remove(changeList.NumberAsString);
            }

            return true;
        }

        internal void Delete(PerforceChangeList changeList)
        {
            Depot.Run(state =>
            {
                DepotChange change = PendingChange(state, changeList.NumberAsString);
                if (change.Files.Count > 0 || change.Number == DefaultChange)
                {
                    throw new InvalidOperationException("Change " + change.Number + " has " + change.Files.Count + " open file(s) associated with it and can't be deleted.");
                }

                state.Changes.Remove(change);
                return 0;
            });
            m_changeLists.Remove(changeList.NumberAsString);
        }

        public void MoveAsset(IAsset asset, IChangeList changeList)
        {
            var movedAsset = (PerforceAsset)asset;
            var target = (PerforceChangeList)changeList;
            Depot.Run(state =>
            {
                DepotChange source = MyChange(state, movedAsset.RelativePath);
                if (source == null)
                {
                    throw new InvalidOperationException(asset.DepotPath + " - file(s) not opened on this client.");
                }

                DepotOpenFile open = source.GetOpen(movedAsset.RelativePath);
                source.Files.Remove(open);
                PendingChange(state, target.NumberAsString).Files.Add(open);
                return 0;
            });
            target.Take(movedAsset);
        }

        #endregion // Changelists

        #region Status

        public bool GetLatest(string path, bool force = false, string changeListNumber = null)
        {
            return Sync(path, force, changeListNumber).Count == 0;
        }

        public bool GetLatestForceErrors(string path)
        {
            List<string> errors = Sync(path, false, null);
            if (errors.Count > 0)
            {
                throw new IOException(string.Join(Environment.NewLine, errors));
            }

            return true;
        }

        private List<string> Sync(string path, bool force, string changeListNumber)
        {
            string spec = ToRelative(path);
            if (spec == null)
            {
                return new List<string> { path + " - file(s) not in client view." };
            }

            int change = string.IsNullOrEmpty(changeListNumber) ? int.MaxValue : int.Parse(changeListNumber, CultureInfo.InvariantCulture);
            return Depot.Run(state =>
            {
                var errors = new List<string>();
                foreach (DepotFile file in state.Match(spec))
                {
                    // Files open in this workspace are left as they are.
                    if (MyChange(state, file.Path) == null)
                    {
                        string error = SyncFile(state, file, file.At(change), force);
                        if (error != null)
                        {
                            errors.Add(error);
                        }
                    }
                }

                return errors;
            });
        }

        public bool HaveLatest(string path)
        {
            string relativePath = Require(path);
            return Depot.Run(state =>
            {
                DepotFile file = state.Find(relativePath);
                return state.GetHave(Me, relativePath) == (file == null || file.IsDeleted ? 0 : file.Head.Number);
            });
        }

        public bool ExistsAsAsset(string path, bool includeDeleted = false)
        {
            string relativePath = ToRelative(path);
            return relativePath != null && Depot.Run(state =>
            {
                DepotFile file = state.Find(relativePath);
                return file != null && (includeDeleted || !file.IsDeleted);
            });
        }

        private bool AnyOpen(string path, Func<DepotChange, DepotOpenFile, bool> test)
        {
            string relativePath = ToRelative(path);
            return relativePath != null && Depot.Run(state => state.OpenedIn(relativePath).Any(c => test(c, c.GetOpen(relativePath))));
        }

        public bool IsCheckedOut(string path, bool locked = false)
        {
            return AnyOpen(path, (change, open) => Mine(change) && (!locked || open.Locked));
        }

        public bool IsMarkedForAdd(string path)
        {
            return AnyOpen(path, (change, open) => Mine(change) && open.Action == "add");
        }

        public bool ExistsInPendingChangeList(string path)
        {
            return AnyOpen(path, (change, open) => true);
        }

        public FileStatus GetFileStatus(string path)
        {
            string relativePath = Require(path);
            return Depot.Run(state => GetStatus(state, relativePath));
        }

        private FileStatus GetStatus(DepotState state, string relativePath)
        {
            List<DepotChange> opened = state.OpenedIn(relativePath).ToList();
            DepotChange locker = opened.FirstOrDefault(c => c.GetOpen(relativePath).Locked);
            DepotChange owner = locker ?? opened.FirstOrDefault();
            DepotFile file = state.Find(relativePath);
            return new FileStatus
            {
                Owner = owner == null ? string.Empty : owner.User + "@" + owner.Client,
                IsOpen = opened.Any(Mine),
                IsLocked = locker != null,
                IsLockedByMe = locker != null && Mine(locker),
                LastModTime = file == null ? DateTime.MinValue : FromTime(file.Head.Time)
            };
        }

        public IAsset GetCheckedOutAsset(string path)
        {
            string relativePath = ToRelative(path);
            DepotChange change = relativePath == null ? null : Depot.Run(state => MyChange(state, relativePath));
            return change == null ? null : Known(change.Number, change.Description).AssetFor(change.GetOpen(relativePath).Path);
        }

        /// <summary>
        /// In Perforce an opened file needs resolving only after a newer revision has been synced
        /// over it; here any head revision other than the one the file was opened at counts as
        /// unresolved, with no sync needed.
        /// </summary>
        public bool IsResolved(string path)
        {
            string relativePath = Require(path);
            return Depot.Run(state =>
            {
                DepotChange change = MyChange(state, relativePath);
                DepotOpenFile open = change == null ? null : change.GetOpen(relativePath);
                return open == null || open.Action == "add" || state.Find(relativePath).Head.Number == open.Revision;
            });
        }

        public void Resolve(string path, ResolveAction action)
        {
            string relativePath = Require(path);
            Depot.Run(state =>
            {
                DepotChange change = MyChange(state, relativePath);
                DepotOpenFile open = change == null ? null : change.GetOpen(relativePath);
                DepotFile file = state.Find(relativePath);
                if (open == null || open.Action == "add" || file.Head.Number == open.Revision)
                {
                    return 0;
                }

                if (open.Action == "edit" && !file.IsDeleted)
                {
                    string local = LocalFile(open.Path);
                    string theirs = state.ContentPath(file, file.Head.Number);
                    string original = state.ContentPath(file, open.Revision);
                    switch (action)
                    {
                        case ResolveAction.Theirs:
                            CopyFile(theirs, local, false);
                            break;
                        case ResolveAction.Yours:
                            break;
                        // Perforce's automatic merge combines edits from both sides when they do
                        // not overlap; here a file changed both locally and on the server is a
                        // conflict even if the edits lie apart, unless both sides hold the same
                        // bytes.
                        case ResolveAction.Merge:
                            if (SameContent(local, original))
                            {
                                CopyFile(theirs, local, false);
                            }
                            else if (!SameContent(theirs, original) && !SameContent(theirs, local))
                            {
                                throw new InvalidOperationException(ToDepot(open.Path) + " - merge conflict: changed both here and on the server");
                            }

                            break;
                        default:
                            throw new ArgumentException("Unknown resolve action: " + action);
                    }
                }

                open.Revision = file.Head.Number;
                state.SetHave(Me, relativePath, file.IsDeleted ? 0 : file.Head.Number);
                return 0;
            });
        }

        #endregion // Status

        #region Requests

        public IRequestHandler RequestHandler
        {
            get { return this; }
        }

        /// <summary>
        /// Runs "files": one record per file matching the arguments, for its latest revision
        /// (depotFile, action and time).
        /// </summary>
        public void ActionRequest(P4RunCmdRequest request)
        {
            // Only "files" is run; any other command, which the Perforce client would pass to the
            // server, just gets an error here.
            if (request.Command != "files")
            {
                request.Errors.Add("Unknown command: " + request.Command);
            }
            else
            {
                foreach (string arg in request.Args)
                {
                    string spec = ToRelative(arg);
                    if (spec == null)
                    {
                        request.Errors.Add(arg + " - file(s) not in client view.");
                        continue;
                    }

                    foreach (DepotFile file in Depot.Run(state => state.Match(spec)))
                    {
                        // Perforce's tagged "files" output also carries rev, change and type; this
                        // stub's records hold only depotFile, action and time.
                        var record = new P4Record();
                        record.Fields["depotFile"] = ToDepot(file.Path);
                        record.Fields["action"] = file.Head.Action;
                        record.Fields["time"] = file.Head.Time.ToString(CultureInfo.InvariantCulture);
                        request.RecordSet.Add(record);
                    }
                }
            }

            request.Status = request.Errors.Count == 0 ? RequestStatus.Succeeded : RequestStatus.Failed;
        }

        #endregion // Requests
    }
}
