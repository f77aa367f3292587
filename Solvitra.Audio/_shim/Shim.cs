// TEMPORARY: stand-ins for the Solvitra.AssetManager types that branch `am` is writing; removed
// when am is merged. Not part of any final commit.
using System;
using System.Collections.Generic;

namespace Solvitra.AssetManager.Infrastructure.Enums { public enum AssetManagerType { Perforce } }

namespace Solvitra.AssetManager.Interfaces
{
    public interface IAsset { void Revert(bool b); }
    public interface IChangeList
    {
        string NumberAsString { get; } IAsset CheckoutAsset(string path, bool b); IAsset MarkAssetForAdd(string path); IAsset MarkAssetForDelete(string path); void Revert(bool a, bool b);
    }
    public interface IAssetManager
    {
        IChangeList CreateChangeList(string d); IChangeList GetChangeList(string n, bool b); IList<string> GetChangeListFiles(string n, bool depotPaths);
        void GetLatest(string p, bool f); void GetLatest(string p, bool f, string s); string GetLocalPath(string p);
        bool ExistsAsAsset(string p, bool b); bool ExistsAsAsset(string p); bool IsCheckedOut(string p, bool b);
    }
}

namespace Solvitra.AssetManager.Main
{
    using Solvitra.AssetManager.Interfaces;
    public static class AssetManagerFactory
    {
        public static List<string> Log = new List<string>();
        public static IAssetManager GetInstance(object type, object x, string server, string project, string user, string password, string depotRoot) { return new Local(server, depotRoot); }
        class Asset : IAsset { public void Revert(bool b) { } }
        class Local : IAssetManager, IChangeList
        {
            string server, workspace, depot;
            public Local(string s, string w) { server = s.TrimEnd('/'); workspace = w; depot = "//" + System.IO.Path.GetFileName(server); }
            string Rel(string p) { p = p.Replace('\\', '/'); if (p.EndsWith("...")) p = p.Substring(0, p.Length - 3); if (p.StartsWith(depot, StringComparison.OrdinalIgnoreCase)) p = p.Substring(depot.Length); else if (p.StartsWith(workspace)) p = p.Substring(workspace.Length); return p.TrimStart('/'); }
            public string GetLocalPath(string p) { return System.IO.Path.Combine(workspace, Rel(p)); }
            void Copy(string rel) { string src = System.IO.Path.Combine(server, rel), dst = System.IO.Path.Combine(workspace, rel);
                if (System.IO.File.Exists(src)) { System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(dst)); System.IO.File.Copy(src, dst, true); }
                else if (System.IO.Directory.Exists(src)) foreach (var f in System.IO.Directory.GetFiles(src, "*", System.IO.SearchOption.AllDirectories)) Copy(f.Substring(server.Length + 1)); }
            public void GetLatest(string p, bool f) { Copy(Rel(p)); } public void GetLatest(string p, bool f, string s) { Copy(Rel(p)); }
            public string NumberAsString { get { return "1"; } } public IList<string> GetChangeListFiles(string n, bool d) { return Log.ConvertAll(l => GetLocalPath(l.Substring(l.IndexOf(' ') + 1))); }
            public IChangeList CreateChangeList(string d) { return this; } public IChangeList GetChangeList(string n, bool b) { return this; }
            public bool ExistsAsAsset(string p, bool b) { return System.IO.File.Exists(System.IO.Path.Combine(server, Rel(p))); } public bool ExistsAsAsset(string p) { return ExistsAsAsset(p, false); }
            public bool IsCheckedOut(string p, bool b) { return false; }
            public IAsset CheckoutAsset(string p, bool b) { Log.Add("edit " + p); return new Asset(); }
            public IAsset MarkAssetForAdd(string p) { Log.Add("add " + p); return new Asset(); }
            public IAsset MarkAssetForDelete(string p) { Log.Add("delete " + p); return new Asset(); }
            public void Revert(bool a, bool b) { Log.Add("revert"); }
        }
    }
}

