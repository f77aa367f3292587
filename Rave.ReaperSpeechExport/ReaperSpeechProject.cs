using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Rave.ReaperExport;

namespace Rave.ReaperSpeechExport
{
	/// <summary>
	/// The Reaper project of the speech export: the processed copies of the selected waves laid
	/// out as ReaperExport's project lays out its waves, rendered into the RaveReaperDestWaves
	/// temp folder, from where the export imports them.
	/// </summary>
	public class ReaperSpeechProject
	{
		private readonly ReaperProject m_project;

		public ReaperSpeechProject( IEnumerable<string> checkedOutWaves )
		{
			m_project = new ReaperProject( checkedOutWaves );
		}

		public string RenderPath
		{
			get { return m_project.RenderPath; }
		}

		/// <summary>
		/// Writes the project file; null when it could not be written.
		/// </summary>
		public string Generate( bool isX64, string sourcePath )
		{
			string filename = m_project.Generate( isX64, sourcePath );
			if( filename != null )
			{
				string renderFile = string.Format( "\tRENDER_FILE \"{0}\"", Path.Combine( Path.GetTempPath(), "RaveReaperDestWaves\\" ) );
				File.WriteAllLines( filename, File.ReadAllLines( filename ).Select( line => line.StartsWith( "\tRENDER_FILE " ) ? renderFile : line ), Encoding.ASCII );
			}
			return filename;
		}
	}
}
