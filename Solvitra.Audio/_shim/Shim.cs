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
        IAsset CheckoutAsset(string path, bool b); IAsset MarkAssetForAdd(string path); IAsset MarkAssetForDelete(string path); void Revert(bool a, bool b);
    }
    public interface IAssetManager
    {
        IChangeList CreateChangeList(string d); IChangeList GetChangeList(string n, bool b);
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
            string root, depot; public Local(string r, string d) { root = r; depot = d.TrimEnd('/'); }
            public string GetLocalPath(string p) { p = p.Replace('\\', '/'); if (p.EndsWith("...")) p = p.Substring(0, p.Length - 3); if (p.StartsWith(depot)) p = p.Substring(depot.Length); return System.IO.Path.Combine(root, p.TrimStart('/')); }
            public IChangeList CreateChangeList(string d) { return this; } public IChangeList GetChangeList(string n, bool b) { return this; }
            public void GetLatest(string p, bool f) { } public void GetLatest(string p, bool f, string s) { }
            public bool ExistsAsAsset(string p, bool b) { return System.IO.File.Exists(GetLocalPath(p)); } public bool ExistsAsAsset(string p) { return ExistsAsAsset(p, false); }
            public bool IsCheckedOut(string p, bool b) { return false; }
            public IAsset CheckoutAsset(string p, bool b) { Log.Add("edit " + p); return new Asset(); }
            public IAsset MarkAssetForAdd(string p) { Log.Add("add " + p); return new Asset(); }
            public IAsset MarkAssetForDelete(string p) { Log.Add("delete " + p); return new Asset(); }
            public void Revert(bool a, bool b) { Log.Add("revert"); }
        }
    }
}

