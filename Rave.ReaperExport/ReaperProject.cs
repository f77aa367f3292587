/*
 * Builds a temporary Reaper project that lays the checked-out waves end to end on one track, with
 * a region around each wave. The constructor works out RenderPath, the deepest directory shared by
 * all wave paths, and measures each wave's start and length. Generate then writes the .rpp file,
 * pointing each source at its copy in the temp folder and naming each region by its path relative
 * to RenderPath.
 */
using rage.ToolLib.DataStructures;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System;
using System.Text;
using System.Globalization;

namespace Rave.ReaperExport
{
	public class ReaperProject
	{
		/// <summary>
		/// Keyed by full wave path; the value holds the start in seconds and the length in seconds.
		/// </summary>
		private readonly Dictionary<string, KeyValuePair<double,double>> m_waveInfoLookup;

		public ReaperProject( IEnumerable<string> checkedOutWaves )
		{
			if( checkedOutWaves == null ) throw new ArgumentNullException( "checkedOutWaves" );

			// Separators are normalised so the base path matches the wave paths when it is
			// stripped from them.
			string basePath = Utils.Configuration.PlatformWavePath.Replace( Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar );
			RenderPath = ComputeRenderPath( checkedOutWaves.Select( x => Path.GetDirectoryName( x.Replace( basePath, string.Empty ) ) ),
					new Tree<string>() { Root = new TreeNode<string>( null ) { Data = basePath } } );

			m_waveInfoLookup = BuildWaveInfoLookup( checkedOutWaves );
		}

		/// <summary>
		/// Length is samples / (rate × channels). For example, 96000 samples at 48000 Hz with 2
		/// channels gives 1 s; waves follow each other with a 1 s gap, so starts run 0, 2, and so
		/// on. A duplicate path makes Dictionary.Add throw.
		/// </summary>
		private static Dictionary<string, KeyValuePair<double, double>> BuildWaveInfoLookup(IEnumerable<string> checkedOutWaves)
		{
			var waveInfoLookup = new Dictionary<string, KeyValuePair<double, double>>();
			double posInSeconds = 0;
		
			foreach(string c in checkedOutWaves)
			{
				Wavelib.bwWaveFile waveFile = new Wavelib.bwWaveFile(c,false);
				double lengthInSeconds = (double)waveFile.Data.NumSamples / (double)(waveFile.Format.SampleRate * waveFile.Format.NumChannels);
				waveInfoLookup.Add(c, new KeyValuePair<double, double>(posInSeconds, lengthInSeconds  ));
				posInSeconds += lengthInSeconds + 1.0;
			}

			return waveInfoLookup;
		}

		/// <summary>
		/// Puts each relative directory into a tree under the base path node, then follows
		/// single-child links down from the root. With PACK\B1 and PACK\B2, the walk stops at PACK,
		/// which has two children, and gives base + PACK\.
		/// </summary>
		private static string ComputeRenderPath( IEnumerable<string> paths, Tree<string> directoryTree )
		{
			foreach( string p in paths )
			{
				string[] components = p.Split( Path.DirectorySeparatorChar );

				TreeNode<string> current = directoryTree.Root;

				foreach( string c in components )
				{
					// find or create node under 'current' equal to 'c'
					TreeNode<string> node = current.Children.Where( x => x.Data == c ).FirstOrDefault();
					if( null == node )
					{
						node = new TreeNode<string>( current ) { Data = c };
						current.Children.Add( node );
					}

					current = node;
				}
			}

			TreeNode<string> commonAncestorOfAllNodes = directoryTree.Root;
			StringBuilder basePath = new StringBuilder( commonAncestorOfAllNodes.Data );
			while( commonAncestorOfAllNodes.Children.Count == 1 )
			{
				basePath.Append( commonAncestorOfAllNodes.Children[0].Data );
				basePath.Append( Path.DirectorySeparatorChar );
				commonAncestorOfAllNodes = commonAncestorOfAllNodes.Children[0];
			}

			return basePath.ToString();
		}

		public string Generate(bool isX64, string sourcePath)
		{
			var filename = string.Format( "{0}RaveReaperExport.rpp", Path.GetTempPath() );

			try
			{
				using( var sw = new StreamWriter(filename, false, Encoding.ASCII ) )
				{
					//<REAPER_PROJECT 0.1 "4.13/rev" 4.23747361683952E+21
					sw.WriteLine( isX64
						? "<REAPER_PROJECT 0.1 \"4.13/x64\""
						: "<REAPER_PROJECT 0.1 \"4.13\"" );

					//RENDER_FILE "M:\RAVE\mod_l\"
					sw.WriteLine( string.Format( "\tRENDER_FILE \"{0}\"", RenderPath ) );

					//RENDER_PATTERN "$region"
					sw.WriteLine( "\tRENDER_PATTERN \"$region\"" );

					sw.WriteLine( "\tRENDER_RANGE 3 0.00000000000000 0.00000000000000" );

					int count = 0;
					foreach(KeyValuePair<string, KeyValuePair<double, double>> item in m_waveInfoLookup)
					{

						// Region name relative to RenderPath without the upper-case extension:
						// X:\WAVES\PACK\BANK\A.WAV gives BANK\A.
						string sample = item.Key.Replace(RenderPath, string.Empty);
						sample = sample.Replace(".WAV", string.Empty);

						// The same index is written twice, once at the wave's start and once at
						// its end.
						sw.WriteLine(string.Format(CultureInfo.InvariantCulture, "\tMARKER {0} {1} \"{2}\" 3 0", new object[] { 
						count,item.Value.Key,sample}));

						sw.WriteLine(string.Format(CultureInfo.InvariantCulture, "\tMARKER {0} {1} \"{2}\" 3 0", new object[] { 
						count, item.Value.Key + item.Value.Value,sample}));

						count++;

					}

					//<TRACK
					sw.WriteLine( "\t<TRACK" );

					//NAME "T_1"
					sw.WriteLine( "\t\tNAME \"RAVE_TRACK\"" );
					foreach(KeyValuePair<string, KeyValuePair<double, double>> item in m_waveInfoLookup)
					{
						sw.WriteLine( "\t\t<ITEM" );
						sw.WriteLine( string.Format( "\t\t\tNAME \"{0}\"", Path.GetFileName(item.Key)) );
						sw.WriteLine( string.Format( CultureInfo.InvariantCulture, "\t\t\tPOSITION {0}", item.Value.Key ) );
						sw.WriteLine( string.Format( CultureInfo.InvariantCulture, "\t\t\tLENGTH {0}", item.Value.Value ) );
						sw.WriteLine( "\t\t\t<SOURCE WAVE" );
						// Uses the same replacement Process used when copying, so this points at
						// the copied file.
						sw.WriteLine(string.Format("\t\t\t\tFILE \"{0}\"", item.Key.Replace(RenderPath, sourcePath)));
						sw.WriteLine( "\t\t\t>" );
						sw.WriteLine( "\t\t>" );

					}

					//>
					sw.WriteLine( "\t>" );

					//>
					sw.WriteLine( ">" );

					sw.Flush();
				}
			}
			catch
			{
				// any exception fails silently and no project file name is returned
				filename = null;
			}
			// Null when writing failed; Process checks for this and reverts.
			return filename;
		}

		private string _renderPath;
		/// <summary>
		/// Set once in the constructor and read by Process to map wave paths into the temp folder.
		/// </summary>
		public string RenderPath
		{
			get { return _renderPath; }
			private set { _renderPath = value; }
		}
	}
}
