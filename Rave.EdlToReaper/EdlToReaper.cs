/*
 * Turns a loaded recording file into a plain-text, angle-bracket-nested audio project and opens
 * it. The constructor loads the track listings and syncs a spreadsheet. ConvertToReaperProject
 * then writes a header, one track per listing and optional video tracks, and closes the root. The
 * video tracks depend on the fields that GetTrackXml fills while it emits items. So video lookup
 * is only meaningful after every track has been processed, and the last matching clip seen decides
 * the result.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

using LORVIVIO.Text.Model;

using SIO = System.IO;
using RaveInstance = Rave.Instance.RaveInstance;

namespace Rave.EdlToReaper
{
    public class EdlToReaper
    {
        public const string AmbientSpeechContextXlsxPath = "//rdr3/docs/Design/Ambient/Ambient_Speech_Context.xlsx";

        /// <summary>
        /// Clip name minus its "_01" suffix, taken from the last such clip seen; it is the key used
        /// to look up video in the spreadsheet.
        /// </summary>
        private string _currentVocalLine;
        /// <summary>
        /// Start in seconds of the last clip ending in ".L"; it stays 0 when no such clip exists.
        /// </summary>
        private double _videoPosition;
        private double _videoLength;

        public string InputFile { get; set; }
        public string OutputFile { get; set; }

        public TrackListings TrackListings { get; set; }

        /// <summary>
        /// Loading happens here, so a bad input file fails at construction rather than at
        /// conversion.
        /// </summary>
        public EdlToReaper( string inputFile, string outputFile )
        {

            TrackListings = new TrackListings();
            TrackListings.LoadRecordingFile(inputFile);

            OutputFile = outputFile;
            InputFile = inputFile;

            // Syncs the spreadsheet once up front, so that GetVideoDepotPath can read its local
            // copy.
            RaveInstance.AssetManager.GetLatest(AmbientSpeechContextXlsxPath, true);
        }

        /// <summary>
        /// Scans every worksheet and row for a cell equal to soundId, ignoring case. It returns the
        /// first cell in that same row whose lowercased text contains ".mov", or null if none
        /// matches.
        /// </summary>
        public string GetVideoDepotPath( string soundId )
        {
            var localFile = RaveInstance.AssetManager.GetLocalPath(AmbientSpeechContextXlsxPath);
            var worksheetsFromBook = Excel.Workbook.Worksheets(localFile);
            foreach ( Excel.worksheet worksheet in worksheetsFromBook )
            {
                foreach ( Excel.Row row in worksheet.Rows )
                {
                    // Cells with one character or fewer are ignored, both as keys and as video
                    // candidates.
                    var cellsWithValues = row.Cells.Where( c => c != null && c.Text != null && c.Text.Length > 1);

                    foreach (var cell in cellsWithValues)
                    {
                        if ( cell.Text.Equals(soundId, StringComparison.InvariantCultureIgnoreCase) )
                        {
                            foreach (var mov in cellsWithValues)
                            {
                                if (mov.Text.ToLower().Contains(".mov"))
                                {
                                    return mov.Text;
                                }
                            }
                        }
                    }
                }
            }

            return null;
        }

        public void ConvertToReaperProject()
        {
            // Clip audio paths are resolved relative to the input file's folder.
            string projectBasePath = SIO.Path.GetDirectoryName(InputFile);
            StringBuilder builder = new StringBuilder();
            builder.AppendLine(CreateProjectHeader());

            foreach (var track in TrackListings.Tracks)
            {
                var result = GetTrackXml(track, projectBasePath);
                // Tracks whose items all lack start or end times yield null and are left out
                // entirely.
                if (result != null)
                {
                    builder.AppendLine(result);
                }
            }

            // This check must follow the track loop, since GetTrackXml sets _currentVocalLine and
            // the video timing as a side effect.
            if (!String.IsNullOrEmpty(_currentVocalLine))
            {
                var videoPath = GetVideoDepotPath(_currentVocalLine);
                if (videoPath != null)
                {
                    // One cell may hold several paths separated by spaces, commas or newlines;
                    // each valid one gets its own video track with the same timing.
                    var videoPaths = videoPath.Split(new[] { ' ', ',', '\n' });

                    foreach (var path in videoPaths)
                    {
                        if (!String.IsNullOrEmpty(path) && path.Contains(".mov") && RaveInstance.AssetManager.ExistsAsAsset(path, false))
                        {
                            RaveInstance.AssetManager.GetLatest(path, false);
                            builder.AppendLine(CreateVideoTrack(RaveInstance.AssetManager.GetLocalPath(path), _videoPosition, _videoLength));
                        }
                    }
                }
            }

            // Closes the root block left open by CreateProjectHeader.
            builder.AppendLine(">");
            // Overwrites any existing output file and writes ASCII, so non-ASCII characters in
            // names are not kept as written.
            using (SIO.StreamWriter outputFile = new SIO.StreamWriter(OutputFile, false, Encoding.ASCII))
            {
                outputFile.Write(builder.ToString());
                outputFile.Flush();
            }
            // Opens the written project with whatever the shell associates with its extension.
            System.Diagnostics.Process.Start(new ProcessStartInfo(OutputFile));
        }

        private static string CreateProjectHeader()
        {
            StringBuilder builder = new StringBuilder();
            // Opens the root block without closing it; the caller appends tracks and then the
            // final ">".
            builder.AppendLine(@"<REAPER_PROJECT 0.1 ""4.13""");
            builder.AppendLine(@"	RENDER_FILE """"");
            builder.AppendLine(@"	RENDER_PATTERN """"");
            builder.AppendLine(@"	RENDER_RANGE 3 0.00000000000000 0.00000000000000");

            return builder.ToString();
        }

        /// <summary>
        /// Emits one TRACK block with an ITEM per clip that has both times. Each ITEM closes its
        /// SOURCE and itself, and the trailing "&gt;" closes the TRACK.
        /// </summary>
        private string GetTrackXml(Track track, string workingCategory)
        {
            int itemCount = 0;
            StringBuilder builder = new StringBuilder();
            builder.AppendLine(@"	<TRACK");
            builder.AppendLine(String.Format("\t\tNAME \"{0}\"", track.Name));

            foreach (LineRecordedData data in track.RecordedData)
            {
                if (!data.StartDateTime.HasValue || !data.EndDateTime.HasValue)
                    continue;

                builder.AppendLine(@"		<ITEM");
                builder.AppendLine(String.Format("\t\t\tNAME \"{0}\"", data.ClipName));
                // Only the time of day is used, so dates are ignored. For example, a start at
                // 10:00:05 and an end at 10:00:07.5 give POSITION 36005 and LENGTH 2.5.
                builder.AppendLine(String.Format("\t\t\tPOSITION {0}", data.StartDateTime.Value.TimeOfDay.TotalSeconds));
                builder.AppendLine(String.Format("\t\t\tLENGTH {0}", data.EndDateTime.Value.TimeOfDay.TotalSeconds - data.StartDateTime.Value.TimeOfDay.TotalSeconds ));
                builder.AppendLine(@"			<SOURCE WAVE");
                // The project references this path even when it is not found as an asset; syncing
                // happens only when it is.
                var filePath = SIO.Path.Combine(workingCategory, GetCleanPath(data.ClipName) + ".wav");
                if ( RaveInstance.AssetManager.ExistsAsAsset(filePath, false) )
                {
                    RaveInstance.AssetManager.GetLatest(filePath, false);
                }
                builder.AppendLine(String.Format("\t\t\t\tFILE \"{0}\"", filePath));

                if (data.ClipName.EndsWith("_01"))
                {
                    // For example, "greet_01" sets the lookup key to "greet".
                    _currentVocalLine = data.ClipName.Substring(0, data.ClipName.Length - "_01".Length);
                }
                else if (data.ClipName.EndsWith(".L"))
                {
                    _videoPosition = data.StartDateTime.Value.TimeOfDay.TotalSeconds;
                    _videoLength = data.EndDateTime.Value.TimeOfDay.TotalSeconds - data.StartDateTime.Value.TimeOfDay.TotalSeconds; 
                }

                itemCount++;
                builder.AppendLine(@"			>");
                builder.AppendLine(@"		>");

            }

            builder.AppendLine(@"		>");

            // A track with zero usable clips returns null, and ConvertToReaperProject skips it.
            return itemCount == 0 ? null : builder.ToString();
        }

        private static string CreateVideoTrack( string videoPath, double position, double length )
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine(@"	<TRACK");
            builder.AppendLine(String.Format("\t\tNAME \"{0}\"", "Video"));
            builder.AppendLine(@"		VOLPAN 0 0 -1 -1 1");
            builder.AppendLine(@"		<ITEM");
            builder.AppendLine(String.Format("\t\t\tNAME \"{0}\"", SIO.Path.GetFileNameWithoutExtension(videoPath)));
            builder.AppendLine(String.Format("\t\t\tPOSITION {0}", position));
            builder.AppendLine(String.Format("\t\t\tLENGTH {0}", length ));
            builder.AppendLine(@"			<SOURCE VIDEO");
            builder.AppendLine(String.Format("\t\t\t\tFILE \"{0}\"", videoPath));
            builder.AppendLine(@"			>");
            builder.AppendLine(@"		>");
            builder.AppendLine(@"		>");
         
            return builder.ToString();
        }

        private static string GetCleanPath(string path)
        {
            string invalidChars = new string(SIO.Path.GetInvalidFileNameChars()) + new string(SIO.Path.GetInvalidPathChars()); 
            // Deletes every invalid file-name or path character, so "VO/line" becomes "VOline".
            return invalidChars.Aggregate(path, (current, c) => current.Replace(c.ToString(), ""));
        }
    }
}
