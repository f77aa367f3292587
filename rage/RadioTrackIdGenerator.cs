/*
 * Turns an input XML document of audio markers into an "Objects" document of RadioTrackTextIds
 * elements. Init reads two switches, then Generate runs up to two passes over every Marker
 * element: one takes markers whose text starts with "TRACKID:", the other those starting with
 * "BEAT:". Each pass groups markers by the names of their nearest Pack and Bank ancestors, names
 * each group from a hash of that key, and writes its entries sorted by time. Init must run before
 * Generate, since the flags it sets decide which passes run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using rage.ToolLib;
using rage.ToolLib.CmdLine;
using rage.ToolLib.Logging;
using rage.Generator;
using rage.Types;
using System.Runtime.InteropServices;
using System.Xml.Schema;
using rage.ToolLib.Writer;

namespace rage
{
    public class RadioTrackIdGenerator : IGenerator
    {
        /// <summary>
        /// Arguments are matched exactly and case-sensitively; this one skips the TRACKID pass and
        /// ARG_NO_BEATS skips the BEAT pass.
        /// </summary>
        const string ARG_NO_TEXT = "notext";
        const string ARG_NO_BEATS = "nobeats";

        bool m_DisableTextIds;
        bool m_DisableBeats;

        /// <summary>
        /// Both flags are reset first, so calling Init again without arguments turns both passes
        /// back on; unknown arguments are ignored and the method always returns true.
        /// </summary>
        public bool Init(ILog log, string workingPath, audProjectSettings projectSettings, rage.Types.ITypeDefinitionsManager typeDefManager, params string[] args)
        {
            m_DisableBeats = false;
            m_DisableTextIds = false;

            foreach (var arg in args)
            {
                if (arg.Equals(ARG_NO_TEXT))
                {
                    m_DisableTextIds = true;
                }
                else if (arg.Equals(ARG_NO_BEATS))
                {
                    m_DisableBeats = true;
                }
            }

            return true;
        }

        public XDocument Generate(ILog log, XDocument inputDoc)
        {
            XDocument outputDoc = new XDocument();
            XElement objsElem = new XElement("Objects");
            outputDoc.Add(objsElem);

            // Track id groups are added before the beat pass runs, so all RTT_ groups come before
            // any beat warnings or RTB_ groups in Objects.
            if (!m_DisableTextIds) GenerateTrackIds(objsElem, inputDoc);
            if (!m_DisableBeats) GenerateBeatMarkers(objsElem, inputDoc);

            return outputDoc;
        }

        void GenerateTrackIds(XElement objsElem, XDocument inputDoc)
        {
            Dictionary<string, List<TextMarker>> markerLists = new Dictionary<string, List<TextMarker>>();

            foreach (XElement marker in inputDoc.Descendants("Marker"))
            {
                if (marker.Value.StartsWith("TRACKID:"))
                {
                    TextMarker ti = new TextMarker();
                    // Both parses throw on a missing timeMs attribute or non-numeric text;
                    // "TRACKID:42" stores 42, and "TRACKID:42:7" also stores 42 because only the
                    // second piece of the split is read.
                    ti.position = uint.Parse(marker.Attribute("timeMs").Value);
                    ti.trackId = uint.Parse(marker.Value.Split(':')[1]);

                    // First() throws if the marker has no Bank or Pack ancestor; pack "P1" with
                    // bank "B2" gives the key "P1_B2".
                    XElement bank = marker.Ancestors("Bank").First();
                    string bankName = bank.Attribute("name").Value;
                    XElement pack = marker.Ancestors("Pack").First();
                    string packName = pack.Attribute("name").Value;
                    string listId = packName + "_" + bankName;

                    if (!markerLists.ContainsKey(listId))
                    {
                        markerLists.Add(listId, new List<TextMarker>());
                    }

                    markerLists[listId].Add(ti);
                }
            }

            foreach (string key in markerLists.Keys)
            {
                Hash filenameHash = new Hash();
                filenameHash.Value = key;

                // The hash key is printed as eight upper-case hex digits after RTT_, while the
                // folder attribute keeps the readable key.
                string name = string.Format("RTT_{0:X8}", filenameHash.Key);
                XElement trids = new XElement("RadioTrackTextIds", new XAttribute("name", name), new XAttribute("folder", key));
                objsElem.Add(trids);
                // OrderBy is stable, so markers with equal times keep their document order.
                foreach (TextMarker tid in markerLists[key].OrderBy(m => m.position))
                {
                    // The outer and inner elements are both named TextId; the inner one holds the
                    // parsed number.
                    XElement textElem = new XElement("TextId", new XElement("OffsetMs", tid.position), new XElement("TextId", tid.trackId));
                    trids.Add(textElem);
                }
            }
        }

        void GenerateBeatMarkers(XElement objsElem, XDocument inputDoc)
        {
            Dictionary<string, List<TextMarker>> markerLists = new Dictionary<string, List<TextMarker>>();

            foreach (XElement marker in inputDoc.Descendants("Marker"))
            {
                if (marker.Value.StartsWith("BEAT:"))
                {
                    XElement bank = marker.Ancestors("Bank").First();
                    string bankName = bank.Attribute("name").Value;
                    XElement pack = marker.Ancestors("Pack").First();
                    string packName = pack.Attribute("name").Value;
                    string listId = packName + "_" + bankName;

                    // Five characters is exactly "BEAT:" with nothing after it, so such a marker
                    // becomes a Warning element instead of an entry; text like "BEAT:x" passes
                    // this check but then fails uint.Parse.
                    if (marker.Value.Length <= 5)
                    {
                        objsElem.Add(new XElement("Warning", string.Format("Invalid beat marker: {0} ({1})", listId, marker.Value)));
                        continue;
                    }

                    TextMarker ti = new TextMarker();
                    ti.position = uint.Parse(marker.Attribute("timeMs").Value);
                    ti.trackId = uint.Parse(marker.Value.Split(':')[1]);

                    if (!markerLists.ContainsKey(listId))
                    {
                        markerLists.Add(listId, new List<TextMarker>());
                    }

                    markerLists[listId].Add(ti);
                }
            }

            foreach (string key in markerLists.Keys)
            {
                Hash filenameHash = new Hash();
                filenameHash.Value = key;

                // Beat groups use the same element type as track ids and differ only by the RTB_
                // prefix in the name.
                string name = string.Format("RTB_{0:X8}", filenameHash.Key);
                XElement trids = new XElement("RadioTrackTextIds", new XAttribute("name", name), new XAttribute("folder", key));
                objsElem.Add(trids);
                foreach (TextMarker tid in markerLists[key].OrderBy(m => m.position))
                {
                    XElement textElem = new XElement("TextId", new XElement("OffsetMs", tid.position), new XElement("TextId", tid.trackId));
                    trids.Add(textElem);
                }
            }
        }

        /// <summary>
        /// Holds no resources, so there is nothing to release.
        /// </summary>
        public void Shutdown()
        {
        }
    }

    /// <summary>
    /// Shared by both passes: for beat markers trackId holds the number after "BEAT:", and position
    /// is the timeMs value in milliseconds.
    /// </summary>
    struct TextMarker
    {
        public uint trackId;
        public uint position;
    }
}
