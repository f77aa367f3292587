/*
 * Runs the recording-session listing converter against a temporary Perforce-style depot and
 * workspace, then checks the text of the project file it writes. The test lays out the depot
 * first: the spreadsheet, the video and one session wave. It then points the shared
 * RaveInstance.AssetManager at that depot and writes the listing into the workspace before
 * converting. The asset manager must be set before the converter runs, because the wave and video
 * placed in the project are checked to be in the workspace afterwards.
 */
using System;
using System.ComponentModel;
using System.IO;
using MiniExcelLibs;
using Rave.EdlToReaper;
using Rave.Instance;
using Solvitra.AssetManager.Infrastructure.Enums;
using Solvitra.AssetManager.Main;
using Tests.Base;
using Xunit;

namespace Tests.Plugins
{
    public class EdlToReaperTests
    {
        /// <summary>
        /// Two tracks, with tab-separated columns. Franklin has two timed events. Untimed has one
        /// event whose start time "bad" can't be read as a time.
        /// </summary>
        private const string Listing = @"T R A C K  L I S T I N G
TRACK NAME:	Franklin
CHANNEL 	EVENT   	CLIP NAME      	START TIME    	END TIME      	DURATION      	STATE
1       	1       	FRA_LINE_01    	00:01.000     	00:03.500     	00:02.500     	Unmuted
1       	2       	FRA_LINE.L     	00:02.000     	00:04.000     	00:02.000     	Unmuted
TRACK NAME:	Untimed
CHANNEL 	EVENT   	CLIP NAME      	START TIME    	END TIME      	DURATION      	STATE
2       	1       	LOST_01        	bad           	00:01.000     	00:01.000     	Unmuted
";

        /// <summary>
        /// A recording-session listing becomes a DAW project: a track of items per listed
        /// track (its recorded waves fetched from the depot), and a video track for the line's
        /// video, which the ambient speech spreadsheet names.
        /// </summary>
        [Fact]
        public void ListingAndSpreadsheetMakeADawProject()
        {
            using (var files = new TestFiles())
            {
                string depot = Path.Combine(files.Dir, "rdr3"), workspace = Path.Combine(files.Dir, "ws");
                Directory.CreateDirectory(Path.Combine(depot, "docs", "Design", "Ambient"));
                MiniExcel.SaveAs(Path.Combine(depot, "docs", "Design", "Ambient", "Ambient_Speech_Context.xlsx"), new[] { new { Line = "FRA_LINE", Video = "//rdr3/video/fra_line.mov" } });
                Directory.CreateDirectory(Path.Combine(depot, "video"));
                File.WriteAllText(Path.Combine(depot, "video", "fra_line.mov"), "video");
                Directory.CreateDirectory(Path.Combine(depot, "sessions"));
                File.WriteAllText(Path.Combine(depot, "sessions", "FRA_LINE_01.wav"), "wave");
                // This sets process-wide state, which the converter reads to resolve and fetch
                // depot files into the workspace.
                RaveInstance.AssetManager = AssetManagerFactory.GetInstance(AssetManagerType.Perforce, null, depot, "docs", "tester", string.Empty, workspace);
                Directory.CreateDirectory(Path.Combine(workspace, "sessions"));
                File.WriteAllText(Path.Combine(workspace, "sessions", "session.txt"), Listing);
                string project = Path.Combine(files.Dir, "session.rpp");

                var edlToReaper = new EdlToReaper(Path.Combine(workspace, "sessions", "session.txt"), project);
                try
                {
                    edlToReaper.ConvertToReaperProject();
                }
                catch (Win32Exception)
                {
                    // the project is written, then opened with its program: none here
                }

                // Line endings are made uniform so the asserts can spell the project with \n
                // alone.
                string text = File.ReadAllText(project).Replace("\r\n", "\n");
                Assert.StartsWith("<REAPER_PROJECT 0.1 \"4.13\"\n", text);
                // Event 1 starts at 00:01.000 and lasts 00:02.500, so POSITION 1 and LENGTH 2.5
                // are in seconds. Its wave path is the workspace copy of the depot file.
                Assert.Contains("\t<TRACK\n\t\tNAME \"Franklin\"\n\t\t<ITEM\n\t\t\tNAME \"FRA_LINE_01\"\n\t\t\tPOSITION 1\n\t\t\tLENGTH 2.5\n\t\t\t<SOURCE WAVE\n\t\t\t\tFILE \"" +
                    Path.Combine(workspace, "sessions", "FRA_LINE_01.wav") + "\"\n", text);
                Assert.True(File.Exists(Path.Combine(workspace, "sessions", "FRA_LINE_01.wav")));
                // The track whose only event has an unreadable start time leaves no track in the
                // project.
                Assert.DoesNotContain("Untimed", text);
                // The video item's POSITION 2 and LENGTH 2 match event 2 (FRA_LINE.L, which starts
                // at 00:02.000 and lasts 00:02.000). Its file is the workspace copy of the depot
                // video that the spreadsheet names.
                Assert.Contains("\t\tNAME \"Video\"\n\t\tVOLPAN 0 0 -1 -1 1\n\t\t<ITEM\n\t\t\tNAME \"fra_line\"\n\t\t\tPOSITION 2\n\t\t\tLENGTH 2\n\t\t\t<SOURCE VIDEO\n\t\t\t\tFILE \"" +
                    Path.Combine(workspace, "video", "fra_line.mov") + "\"\n", text);
                Assert.EndsWith(">\n", text);
            }
        }
    }
}
