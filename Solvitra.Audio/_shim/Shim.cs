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
    public class bwSampleChunk { public List<bwSampleLoop> Loops = new List<bwSampleLoop>(); }
    public class bwWaveFile
    {
        public bwWaveFile(string path, bool x) { }
        public bwFormatChunk Format; public bwDataChunk Data; public bwSampleChunk Sample; public bwMarkerList Markers;
        public static bwWaveFile Create16BitFromChannelData(float[][] data, uint rate, int loopStart, int loopEnd, bwMarkerList markers) { return null; }
    }
}
