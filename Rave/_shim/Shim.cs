// TEMPORARY: stands in for rage / rage.ToolLib / Solvitra.AssetManager until branches `base` and
// `am` are merged into main; it is removed then. Only the members the core layer calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Linq;

namespace rage
{
    public class audProjectSettings
    {
        private readonly List<PlatformSetting> m_Platforms = new List<PlatformSetting>();
        private PlatformSetting m_Current;
        public audProjectSettings(string path)
        {
            var d = new XmlDocument(); d.Load(path);
            foreach (XmlElement e in d.DocumentElement.SelectNodes("Platforms/Platform"))
                m_Platforms.Add(new PlatformSetting { PlatformTag = e.GetAttribute("PlatformTag"), IsBigEndian = e.GetAttribute("IsBigEndian") == "true", IsActive = e.GetAttribute("IsActive") != "false" });
            m_Current = m_Platforms.Count > 0 ? m_Platforms[0] : null;
            XmlNode w = d.DocumentElement.SelectSingleNode("WaveInputPath"); m_Wave = w == null ? null : w.InnerText;
            w = d.DocumentElement.SelectSingleNode("WaveSlotSettings"); m_Slot = w == null ? null : w.InnerText;
        }
        private string m_Wave, m_Slot;
        public static bool ParseBoolValue(XmlNode node) { return node.InnerText.Trim().ToLower() == "yes" || node.InnerText.Trim().ToLower() == "true"; }
        public List<PlatformSetting> GetPlatformSettings() { return m_Platforms; }
        public PlatformSetting GetCurrentPlatform() { return m_Current; }
        public bool SetCurrentPlatformByTag(string tag) { var p = m_Platforms.Find(x => string.Equals(x.PlatformTag, tag, StringComparison.OrdinalIgnoreCase)); if (p == null) return false; m_Current = p; return true; }
        public string ResolvePath(string path) { return path == null || m_Current == null ? path : path.Replace("{platform}", m_Current.PlatformTag); }
        public string GetWaveInputPath() { return ResolvePath(m_Wave); }
        public string GetWaveSlotSettings() { return ResolvePath(m_Slot); }
    }
    public class PlatformSetting { public bool IsBigEndian { get; set; } public string PlatformTag { get; set; } public bool IsActive { get; set; } public bool BuildEnabled { get; set; } public string BuildInfo { get; set; } }
    public class audMetadataFile
    {
        public audMetadataFile(XmlNode n) { Name = A(n, "Name"); Type = A(n, "Type").ToUpper(); Episode = A(n, "Episode"); DataPath = A(n, "DataPath"); OutputFile = A(n, "OutputFile"); ShowInBrowser = A(n, "ShowInBrowser") == "true"; }
        internal static string A(XmlNode n, string a) { return n.Attributes[a] == null ? string.Empty : n.Attributes[a].Value; }
        public string Name { get; private set; } public string Episode { get; private set; } public string Type { get; private set; } public string DataPath { get; private set; } public string OutputFile { get; private set; } public bool ShowInBrowser { get; private set; }
    }
    public class audMetadataType
    {
        public audMetadataType(XmlNode n) { TypeNotUpper = audMetadataFile.A(n, "Type"); Type = TypeNotUpper.ToUpper(); DataPath = audMetadataFile.A(n, "DataPath"); TemplatePath = audMetadataFile.A(n, "TemplatePath"); }
        public string Type { get; private set; } public string TypeNotUpper { get; private set; } public string DataPath { get; private set; } public string TemplatePath { get; private set; }
    }
    public class audBuildSet { public audBuildSet(XmlNode n) { Name = n.Attributes["name"].Value; } public string Name { get; private set; } }
    public class audProjectEntry
    {
        public audProjectEntry(XmlNode node) { Node = node; }
        public XmlNode Node { get; private set; }
        public string Name { get { return Node.Attributes["name"].Value; } }
        private string G(string n) { XmlNode c = Node.SelectSingleNode(n); return c == null ? string.Empty : c.InnerText; }
        public string AssetServer { get { return G("AssetServer"); } } public string AssetProject { get { return G("AssetProject"); } }
        public string UserName { get { return G("UserName"); } } public string Password { get { return G("Password"); } }
        public string DepotRoot { get { return G("DepotRoot"); } } public string ProjectSettings { get { return G("ProjectSettings"); } }
    }
}
namespace rage.ToolLib
{
    public class Hash { public string Value { get; set; } public uint Key { get { return (uint)(Value ?? "").ToLower().GetHashCode(); } } }
    public static class Utility { public static byte[] Reverse(byte[] b) { Array.Reverse(b); return b; } }
    public static class Extensions
    {
        public static void Raise(this Action a) { if (a != null) a(); }
        public static void Raise<T>(this Action<T> a, T t) { if (a != null) a(t); }
        public static XDocument ToXDoc(this XmlDocument d) { return XDocument.Parse(d.OuterXml); }
        public static XmlDocument ToXmlDoc(this XDocument d) { var x = new XmlDocument(); x.LoadXml(d.ToString()); return x; }
    }
}
namespace rage.ToolLib.Logging
{
    public interface ILog { void Information(string m); void Warning(string m); void Error(string m); }
    public interface ILogWriter { }
    public class NullLogWriter : ILogWriter { }
    public class ContextStack { }
    public class XmlLog : ILog { public XmlLog(ILogWriter w, ContextStack c, string n) { } public void Information(string m) { } public void Warning(string m) { } public void Error(string m) { } }
}
namespace rage.ToolLib.Writer
{
    public class BinaryWriter
    {
        public BinaryWriter(Stream s, bool bigEndian) { BinWriter = new System.IO.BinaryWriter(s); IsBigEndian = bigEndian; }
        public System.IO.BinaryWriter BinWriter { get; private set; } public bool IsBigEndian { get; private set; }
        private void W(byte[] b) { if (IsBigEndian) Array.Reverse(b); BinWriter.Write(b); }
        public void Write(byte v) { BinWriter.Write(v); } public void Write(sbyte v) { BinWriter.Write(v); }
        public void Write(short v) { W(BitConverter.GetBytes(v)); } public void Write(ushort v) { W(BitConverter.GetBytes(v)); }
        public void Write(int v) { W(BitConverter.GetBytes(v)); } public void Write(uint v) { W(BitConverter.GetBytes(v)); }
        public void Write(float v) { W(BitConverter.GetBytes(v)); }
    }
}
namespace Solvitra.AssetManager.Infrastructure.Data
{
    public class FileStatus { public bool IsLocked, IsLockedByMe, IsOpen; public string Owner; public DateTime LastModTime; }
}
namespace Solvitra.AssetManager.Interfaces
{
    using Solvitra.AssetManager.Infrastructure.Data;
    public interface IAsset { IChangeList ChangeList { get; } string DepotPath { get; } string LocalPath { get; } bool Lock(); void Revert(bool b); }
    public interface IChangeList
    {
        IAssetManager AssetManager { get; } string Description { get; } string NumberAsString { get; }
        IAsset CheckoutAsset(string p, bool l); bool LockAsset(string p); IAsset GetAsset(string p); void RemoveAsset(IAsset a);
        IAsset MarkAssetForAdd(string p, string t = null); IAsset MarkAssetForDelete(string p); void Submit(string d = null);
    }
    public interface IAssetManager
    {
        IDictionary<string, IChangeList> ChangeLists { get; }
        IChangeList CreateChangeList(string d); IChangeList GetChangeList(string n, bool b); bool ExistsAsAsset(string p, bool b = true);
        bool IsCheckedOut(string p, bool b = true); void GetLatestForceErrors(string p); FileStatus GetFileStatus(string p);
        void MoveAsset(IAsset a, IChangeList c); string GetLocalPath(string p);
    }
}
namespace WPFToolLib.Extensions { internal static class ShimMarker { } }
