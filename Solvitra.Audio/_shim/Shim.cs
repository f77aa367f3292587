// TEMPORARY: stand-ins for rage.ToolLib and Wavelib types that branch `base` is writing; removed
// when base is merged. Not part of any final commit.
using System;
using System.Collections.Generic;

namespace rage.ToolLib
{
    public static class Enum<T> where T : struct
    {
        public static T Parse(string value) { return (T)Enum.Parse(typeof(T), value); }
        public static T Parse(string value, bool ignoreCase) { return (T)Enum.Parse(typeof(T), value, ignoreCase); }
        public static T? TryParse(string value, bool ignoreCase) { T r; return Enum.TryParse(value, ignoreCase, out r) ? r : (T?)null; }
    }

    public class Hash
    {
        public string Value { get; set; }
        public uint Key { get { uint h = 0; foreach (char c in Value.ToLower()) { h += c; h += h << 10; h ^= h >> 6; } h += h << 3; h ^= h >> 11; h += h << 15; return h; } }
    }

    public static class Utility
    {
        public static byte[] Reverse(byte[] b) { var r = (byte[])b.Clone(); Array.Reverse(r); return r; }
        public static string FileMd5(string path) { using (var m = System.Security.Cryptography.MD5.Create()) return BitConverter.ToString(m.ComputeHash(System.IO.File.ReadAllBytes(path))).Replace("-", ""); }
        public static Dictionary<string, string> ParseKeyValueString(string s) { var d = new Dictionary<string, string>(); foreach (var p in s.Split(',')) { var kv = p.Split('='); if (kv.Length == 2) d[kv[0].Trim()] = kv[1].Trim(); } return d; }
    }
}

namespace rage.ToolLib.Encryption
{
    public interface IEncrypter { bool IsEncrypting { get; } byte[] Encrypt(byte[] data, bool inPlace); }
    public static class EncrypterFactory
    {
        private class None : IEncrypter { public bool IsEncrypting { get { return false; } } public byte[] Encrypt(byte[] d, bool p) { return d; } }
        public static IEncrypter Create(string key) { return new None(); }
    }
}

namespace Wavelib
{
    public class bwMarker { public bwMarker(string name, uint position) { Name = name; Position = position; } public string Name; public uint Position; }
    public class bwMarkerList : List<bwMarker> { }
    public class bwFormatChunk { public ushort CompressionCode; public uint NumChannels; public uint SampleRate; public ushort SignificantBitsPerSample; }
    public class bwDataChunk { public byte[] RawData; }
    public class bwSampleLoop { public uint Start; public uint End; }
    public class bwSampleChunk { public int LoopStart = -1; public int LoopEnd = -1; }
    public class bwWaveFile
    {
        public bwWaveFile() { }
        public bwWaveFile(string path, bool x)
        {
            var b = System.IO.File.ReadAllBytes(path); int p = 12; Markers = new bwMarkerList();
            while (p + 8 <= b.Length) { string id = System.Text.Encoding.ASCII.GetString(b, p, 4); int n = BitConverter.ToInt32(b, p + 4);
                if (id == "fmt ") Format = new bwFormatChunk { CompressionCode = BitConverter.ToUInt16(b, p + 8), NumChannels = BitConverter.ToUInt16(b, p + 10), SampleRate = BitConverter.ToUInt32(b, p + 12), SignificantBitsPerSample = BitConverter.ToUInt16(b, p + 22) };
                if (id == "data") { Data = new bwDataChunk { RawData = new byte[n] }; Array.Copy(b, p + 8, Data.RawData, 0, n); }
                p += 8 + n + (n & 1); }
        }
        public bwFormatChunk Format; public bwDataChunk Data; public bwSampleChunk Sample; public bwMarkerList Markers;
        public static bwWaveFile Create16BitFromChannelData(float[][] data, uint rate, int loopStart, int loopEnd, bwMarkerList markers)
        {
            var w = new bwWaveFile(); int n = data.Length == 0 ? 0 : data[0].Length; var raw = new byte[n * data.Length * 2];
            for (int i = 0; i < n; i++) for (int c = 0; c < data.Length; c++) { short v = (short)Math.Max(-32768, Math.Min(32767, Math.Round(data[c][i] * 32767))); BitConverter.GetBytes(v).CopyTo(raw, (i * data.Length + c) * 2); }
            w.Data = new bwDataChunk { RawData = raw }; return w;
        }
    }
}

namespace rage.ToolLib.Logging { public interface ILog { } }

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

namespace rage
{
    public class PlatformSetting { public string PlatformTag { get; set; } public string BuildInfo { get; set; } public string BuildOutput { get; set; } public string EncryptionKey { get; set; } public bool IsBigEndian { get; set; } public int AlignmentSamples { get; set; } }
    public class audProjectSettings
    {
        System.Xml.XmlDocument d = new System.Xml.XmlDocument(); List<PlatformSetting> ps = new List<PlatformSetting>(); PlatformSetting cur;
        public audProjectSettings(string path)
        {
            d.Load(path);
            foreach (System.Xml.XmlElement n in d.DocumentElement.SelectNodes("Platforms/Platform"))
            {
                var p = new PlatformSetting();
                foreach (System.Xml.XmlAttribute a in n.Attributes) { var pr = typeof(PlatformSetting).GetProperty(a.Name); if (pr != null) pr.SetValue(p, System.ComponentModel.TypeDescriptor.GetConverter(pr.PropertyType).ConvertFromInvariantString(a.Value)); }
                ps.Add(p);
            }
            cur = ps[0];
        }
        public PlatformSetting GetCurrentPlatform() { return cur; }
        public bool SetCurrentPlatformByTag(string t) { var p = ps.Find(x => string.Equals(x.PlatformTag, t, StringComparison.OrdinalIgnoreCase)); if (p == null) return false; cur = p; return true; }
        string V(string n) { var x = d.DocumentElement.SelectSingleNode(n); return x == null ? null : x.InnerText.Replace("{platform}", cur.PlatformTag); }
        public string GetWaveInputPath() { return V("WaveInputPath"); }
        public string GetBuildOutputPath() { return cur.BuildOutput.Replace("{platform}", cur.PlatformTag); }
        public string GetWaveSlotSettings() { return V("WaveSlotSettings"); }
    }
}

namespace rage.ToolLib.CmdLine
{
    public class OptionalParameterAttribute : Attribute { }
    public abstract class CommandLineConfiguration
    {
        protected CommandLineConfiguration(string[] args)
        {
            var v = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < args.Length; i++) { if (!args[i].StartsWith("-")) throw new ParameterException("bad " + args[i], "usage"); v[args[i].Substring(1)] = i + 1 < args.Length && !args[i + 1].StartsWith("-") ? args[++i] : ""; }
            foreach (var p in GetType().GetProperties()) { string s; if (v.TryGetValue(p.Name, out s)) p.SetValue(this, s); else if (p.GetCustomAttributes(typeof(OptionalParameterAttribute), true).Length == 0 && p.GetCustomAttributes(typeof(System.ComponentModel.DescriptionAttribute), true).Length > 0) throw new ParameterException("Missing -" + p.Name, "usage"); }
        }
        public class ParameterException : Exception { public ParameterException(string m, string u) : base(m) { Usage = u; } public string Usage { get; private set; } }
    }
}

namespace rage.ToolLib.Reader { public interface IReader { } }
namespace rage.ToolLib.Writer { public interface IWriter { } }
namespace rage.Types { public interface ITypeDefinitionsManager { } }
namespace rage.Generator
{
    public interface IGenerator
    {
        bool Init(rage.ToolLib.Logging.ILog log, string workingPath, audProjectSettings projectSettings, rage.Types.ITypeDefinitionsManager typeDefManager, params string[] args);
        System.Xml.Linq.XDocument Generate(rage.ToolLib.Logging.ILog log, System.Xml.Linq.XDocument inputDoc);
    }
}
