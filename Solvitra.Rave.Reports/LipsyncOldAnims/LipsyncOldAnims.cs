/*
 * Builds a report of custom lipsync `.anim` files in Perforce that have no matching wave, or whose
 * matching wave is newer. `Init` must run first. It gets the Perforce asset manager and reads the
 * report name and two depot paths from the settings node. Each call to the public `DisplayResults`
 * resets the shared dictionaries, then fills wave timestamps from a Perforce `files` listing of
 * the waves path. Next it checks every anim file in the custom anims path against those
 * timestamps. Finally it writes the grouped results to an HTML file in the temp folder and opens
 * it in a report window.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

using P4API;
using Rave.ObjectBrowser.Infrastructure.Interfaces;
using Rave.Plugins.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using Solvitra.AssetManager.Interfaces;
using Solvitra.AssetManager.Perforce;
using Solvitra.AssetManager.Main;
using Solvitra.AssetManager.Infrastructure.Enums;
using Solvitra.AssetManager.Perforce.Interfaces;

namespace Solvitra.Rave.Reports.LipsyncOldAnims
{
    public class LipsyncOldAnims : IRAVEReportPlugin
    {
        private const string AnimExtension = ".anim";
        private const string WaveExtension = ".wav";

        private string name;
        private IAssetManager assetManager;
        private IP4RequestHandler requestHandler;
        private string customAnimsPath;
        private string wavesPath;
        /// <summary>
        /// Keyed by lower-cased wave file name with extension and no folder, such as "line01.wav".
        /// Each value is the raw Perforce "time" field string. `InitWaveList` fills it and
        /// `CheckAnimFiles` reads it.
        /// </summary>
        private Dictionary<string, string> waveTimestamps;
        /// <summary>
        /// Maps a category heading to its entries. Each key becomes an h2 section of the HTML
        /// report, and a key with no entries is shown as "None".
        /// </summary>
        private Dictionary<string, IList<string>> errors;

        public string GetName()
        {
            return name;
        }

        /// <summary>
        /// Returns true only when the settings contain a non-empty Name element. A missing path
        /// element leaves its field null and does not cause a false result. Throws if the Perforce
        /// asset manager cannot be obtained.
        /// </summary>
        public bool Init(XmlNode settings)
        {
            assetManager = AssetManagerFactory.GetInstance(AssetManagerType.Perforce);
            if (null == assetManager)
            {
                throw new Exception("Failed to get instance of Perforce asset manager");
            }

            // A direct cast, so it throws InvalidCastException if the asset manager's handler is
            // not a Perforce request handler.
            requestHandler = (IP4RequestHandler)assetManager.RequestHandler;

            foreach (XmlNode node in settings)
            {
                switch (node.Name)
                {
                    case "Name":
                        name = node.InnerText;
                        break;

                    case "CustomAnimsPath":
                        // Settings may give the path in a non-depot form. `GetDepotPath` converts
                        // it before it is passed to the Perforce `files` command.
                        customAnimsPath = assetManager.GetDepotPath(node.InnerText);
                        break;

                    case "WavesPath":
                        wavesPath = assetManager.GetDepotPath(node.InnerText);
                        break;

                    default:
                        break;
                }
            }

            return (!String.IsNullOrEmpty(name));
        }

        public void DisplayResults(IWaveBrowser waveBrowser, Dictionary<string, IObjectBrowser> browsers)
        {
            // Each run starts with them empty.
            waveTimestamps = new Dictionary<string, string>();

            errors = new Dictionary<string, IList<string>>();
            errors["Missing Waves"] = new List<string>();
            errors["Out of Date Custom Anim Files"] = new List<string>();
            errors["General Errors"] = new List<string>();

            // Must run before `CheckAnimFiles`, which looks up every anim's wave in
            // `waveTimestamps`. A failure in either step throws before any HTML is written.
            InitWaveList();

            CheckAnimFiles();

            DisplayResults();
        }

        private void InitWaveList()
        {
            // Runs the Perforce `files` command on the waves path. Each returned record carries
            // the depotFile, action and time fields read below.
            P4RunCmdRequest runCmdRequest = new P4RunCmdRequest("files", new string[] { wavesPath });
            requestHandler.ActionRequest(runCmdRequest);

            if (runCmdRequest.Status != RequestStatus.Succeeded)
            {
                throw new Exception("Failed to get wave file list: " + runCmdRequest.FormattedErrors);
            }

            foreach (P4Record record in runCmdRequest.RecordSet)
            {
                string action = record.Fields["action"].ToLower();
                if (action.Equals("delete"))
                {
                    // Ignore deleted files
                    continue;
                }

                string fullFilename = record.Fields["depotFile"];
                string baseFilename = Path.GetFileName(fullFilename).ToLower();
                // Both sides are lower-cased, so "Line01.WAV" becomes "line01.wav" and is
                // accepted.
                if (!baseFilename.ToLower().EndsWith(WaveExtension))
                {
                    continue;
                }

                // Keys are lower-cased file names without folders, so a later wave with the same
                // name in a different folder is listed under general errors and skipped.
                if (waveTimestamps.ContainsKey(baseFilename))
                {
                    errors["General Errors"].Add("Duplicate wave file name: " + fullFilename);
                    continue;
                }
                waveTimestamps.Add(baseFilename, record.Fields["time"]);
            }
        }

        private void CheckAnimFiles()
        {
            // Same `files` query as for the waves, run on the custom anims path.
            P4RunCmdRequest runCmdRequest = new P4RunCmdRequest("files", new string[] { customAnimsPath });
            requestHandler.ActionRequest(runCmdRequest);

            if (runCmdRequest.Status != RequestStatus.Succeeded)
            {
                throw new Exception("Failed to get custom anim file list: " + runCmdRequest.FormattedErrors);
            }

            foreach (P4Record record in runCmdRequest.RecordSet)
            {
                string action = record.Fields["action"].ToLower();
                if (action.Equals("delete"))
                {
                    // Ignore deleted files
                    continue;
                }

                string fullDepotPath = record.Fields["depotFile"];
                // The extension check is case-insensitive, so "Line01.ANIM" passes.
                string extension = Path.GetExtension(fullDepotPath);

                // If not an anim file...
                if (null == extension || !extension.ToLower().Equals(AnimExtension))
                {
                    continue;
                }

                // If we can't find the corresponding wave file...
                string baseWavename = Path.GetFileNameWithoutExtension(fullDepotPath).ToLower();
                string wavename = baseWavename + WaveExtension;

                string animTimestampStr = record.Fields["time"];
                string waveTimestampStr = string.Empty;

                // On a failed lookup `TryGetValue` sets `waveTimestampStr` to null. That value is
                // only used in the branch where the lookup succeeded.
                bool success = waveTimestamps.TryGetValue(wavename, out waveTimestampStr);
                if (!success)
                {
                    // Wave file is missing
                    errors["Missing Waves"].Add(fullDepotPath);
                }
                else
                {
                    uint animTimestamp;
                    // If parsing fails, `TryParse` leaves `animTimestamp` at 0 and the comparison
                    // below still runs. An anim time of 0 against a wave time of 1200 then also
                    // lands in the out-of-date list.
                    success = UInt32.TryParse(animTimestampStr, out animTimestamp);
                    if (!success)
                    {
                        errors["General Errors"].Add("Failed to parse timestamp for custom anim file: " + fullDepotPath);
                    }

                    uint waveTimestamp;
                    // A failed parse leaves `waveTimestamp` at 0. Since no uint is below 0, that
                    // anim is never reported as out of date.
                    success = UInt32.TryParse(waveTimestampStr, out waveTimestamp);
                    if (!success)
                    {
                        errors["General Errors"].Add("Failed to parse timestamp for wave file: " + wavename);
                    }

                    // If the wave file is more recent than the custom anim file...
                    if (animTimestamp < waveTimestamp)
                    {
                        errors["Out of Date Custom Anim Files"].Add(fullDepotPath);
                    }
                }
            }
        }

        private void DisplayResults()
        {
            // The file name comes from the report name, such as "Old Anims_report.html".
            // `FileMode.Create` overwrites the file from any earlier run.
            string outputFilename = Path.Combine(Path.GetTempPath(), name + "_report.html");
            FileStream outputStream = new FileStream(outputFilename, FileMode.Create);
            StreamWriter htmlWriter = new StreamWriter(outputStream);

            // Write HTML data to stream...
            htmlWriter.WriteLine("<html><head><title>Old Lipsync Anim Files</title></head><body>");

            // Headings and entries are written to the HTML exactly as stored in `errors`.
            foreach (KeyValuePair<string, IList<string>> currKVPair in errors)
            {
                htmlWriter.WriteLine("<h2>" + currKVPair.Key + "</h2>");
                if (currKVPair.Value.Any())
                {
                    htmlWriter.WriteLine("<ul>");
                    foreach (string currEntry in currKVPair.Value)
                    {
                        htmlWriter.WriteLine("<li>" + currEntry + "</li>");
                    }
                    htmlWriter.WriteLine("</ul>");
                }
                else
                {
                    htmlWriter.WriteLine("<p>None</p>");
                }
            }

            htmlWriter.WriteLine("</body></html>");

            // close html file
            htmlWriter.Close();
            // Both streams are closed before the report window loads the file, so all buffered
            // HTML is on disk when it is read.
            outputStream.Close();

            // Display results...
            global::Rave.Controls.Forms.Popups.frmReport report = new global::Rave.Controls.Forms.Popups.frmReport(name + " Report");

            // The report window is pointed at the local temp file path written above.
            report.SetURL(outputFilename);
            report.Show();
        }
    }
}
