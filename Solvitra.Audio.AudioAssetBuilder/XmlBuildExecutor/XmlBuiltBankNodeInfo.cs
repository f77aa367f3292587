/*
 * Wraps one bank element of a wave-slot XML tree and serves both ends of a build. Before the
 * build, it turns the bank's Wave descendants and their inherited Tag settings into a
 * BankBuildConfiguration. After the build, updateBuiltBankNodeInfo reads the output package and
 * rewrites the XML. Streamed banks record only the global object's chunks on the bank element.
 * Other banks update each Wave element through XmlObjectInfo. Both paths then stamp the bank with
 * its header offset, file size, time and MD5. Tags are found on the element itself or its nearest
 * ancestor, so a closer Tag overrides one set higher up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.IO;
using rage;
using rage.ToolLib;
using Solvitra.AssetManager.Interfaces;
using Solvitra.Audio.Pipeline;
using rage.ToolLib.Logging;
using Solvitra.Audio.Data;
using static Solvitra.Audio.Pipeline.BankBuilder;
using static Solvitra.Audio.Pipeline.WaveEncode;

namespace Solvitra.Audio.AudioAssetBuilder.XmlBuildExecutor
{
	public class XmlBuiltBankNodeInfo
	{
		#region Fields
		/// <summary>
		/// The element every property reads and every update method edits in place, so changes show
		/// up in the tree the caller passed in.
		/// </summary>
		private XElement bankNode;
		#endregion

		#region Constructor
		public XmlBuiltBankNodeInfo(XElement bankNode)
		{
			this.bankNode = bankNode;
		}
		#endregion

		#region Properties
		public string BankName
		{
			get
			{
				return bankNode.Attribute("name").Value;
			}
		}

		public string BankPath
		{
			get
			{
				// Joins the name attributes of the bank and all its named ancestors, root first:
				// ancestors named A and B above bank C give "A\B\C".
				return GetPath(bankNode);
			}
		}

		public string BankPackName
		{
			get
			{
				// The loop climbs at least once before testing, so the direct parent is never
				// checked as the Pack. If no Pack ancestor exists, parent eventually becomes null
				// and the loop throws.
				XElement parent = bankNode.Parent;
				do
				{
					parent = parent.Parent;
				}
				while (!parent.Name.LocalName.Equals("Pack"));

				return parent.Attribute("name").Value;
			}
		}
		#endregion

		#region Public Methods
		public void updateBuiltBankNodeInfo(Package outputPackage, string outputFile)
		{
			long serialisedHeaderOffset = 0;
			// Takes the container from the last file in the package; the cast throws if that file
			// is not a wave container.
			Container containerResource = ((PackageWaveContainer)outputPackage.Files.Last().Object).Container;

			XmlObjectInfo xmlGlobalObjInfo = null;
			// The package's PackingType property is parsed case-insensitively and decides which of
			// the two update paths runs.
			PackingTypes packed = Enum<PackingTypes>.Parse(outputPackage.Properties["PackingType"], true);
			if (packed == PackingTypes.Stream)
			{
				// On the streamed path only the global object is described. Wave elements under
				// the bank keep their pre-build attributes.
				ContainerObject globalObject = ((ContainerStreamed)containerResource).getGlobalObject();
				xmlGlobalObjInfo = new XmlObjectInfo(globalObject, outputPackage);

				Chunk metadataChunk = globalObject.FindChunk(ChunkType.cHUNKkTYPEmETADATA.ToString());
				if (metadataChunk == null)
					throw new Exception("No data chunk found for global object in " + outputFile);

				// For streamed banks the header offset is where the metadata chunk was written;
				// non-streamed banks use the container's data offset below.
				serialisedHeaderOffset = metadataChunk.SerialisedAtOffset;
			}
			else
			{
				foreach (ContainerObject containerObj in containerResource.Objects)
				{
					XmlObjectInfo xmlObjInfo = new XmlObjectInfo(containerObj, outputPackage);
					updateBuiltWaveInfo(xmlObjInfo);
				}

				serialisedHeaderOffset = containerResource.SerialisedDataOffset;
			}

			// The output file is read here for its length and MD5, so it must already exist on
			// disk. The timestamp is local time.
			updateBuiltBankInfo(serialisedHeaderOffset, DateTime.Now, new FileInfo(outputFile).Length, rage.ToolLib.Utility.FileMd5(outputFile), xmlGlobalObjInfo);
		}

		/// <summary>
		/// Processes an element from the source list of bank built by the waveSlotManager and updates it with the resulting built name/sizes
		/// </summary>
		public void updateBuiltBankInfo(long	headerSize,
										DateTime timeStamp,
										long size,
										string awcMd5,
										XmlObjectInfo xmlGlobalObjInfo = null)
		{
			// Read before the attributes are removed, because BankName reads the very attribute
			// the next step deletes.
			string bankName = BankName;

			// Remove all existing attributes and elements
			bankNode.Attributes().Remove();
			bankNode.Add(new XAttribute("name", bankName), 
								new XAttribute("headerSize", headerSize), 
								new XAttribute("timeStamp", timeStamp), 
								new XAttribute("builtSize", size));

			// The MD5 attribute is left out entirely when the hash is empty or whitespace.
			if (!string.IsNullOrWhiteSpace(awcMd5))
			{
				bankNode.Add(new XAttribute("awcMd5", awcMd5));
			}

			// Only Chunk children are cleared, so Wave and Tag children survive and repeated
			// updates do not pile up duplicate chunks.
			bankNode.Elements("Chunk").Remove();

			// Add the global object metadata (if packed contined the data - e.g. streaming banks)
			if (xmlGlobalObjInfo != null)
			{
				foreach (XmlObjectInfo.XmlChunkInfo xmlChunkInfo in xmlGlobalObjInfo.Chunks)
				{
					XElement xmlChunkElement = new XElement("Chunk", new XAttribute("name", xmlChunkInfo.Name), new XAttribute("size", xmlChunkInfo.Size));
					bankNode.Add(xmlChunkElement);

					foreach (XmlObjectInfo.XmlMarkerInfo xmlMarkerInfo in xmlChunkInfo.Markers)
					{
						XElement xmlMarkerElement = new XElement("Marker");
						// Each marker keeps its time in milliseconds as an attribute and its label
						// as the element text.
						xmlMarkerElement.SetAttributeValue("timeMs", xmlMarkerInfo.TimeOffset);
						xmlMarkerElement.SetValue(xmlMarkerInfo.Name);
						xmlChunkElement.Add(xmlMarkerElement);
					}
				}
			}
		}

		/// <summary>
		/// Updates the xml containing information given when creating a wave slot with information from a built wav/wac
		/// </summary>
		public void updateBuiltWaveInfo(XmlObjectInfo xmlObjInfo)
		{
			// Matches on file name only, since XmlObjectInfo strips the directory. Single throws
			// if zero or several Wave elements in the bank share that name.
			XElement waveElement = bankNode.Descendants("Wave").Where(wave => wave.Attribute("name").Value == xmlObjInfo.FileName).Single();

			// sourceSize must exist or this throws. sourceSampleRate is optional and becomes an
			// empty string when absent.
			string size = waveElement.Attribute("sourceSize").Value;
			string srate = waveElement.Attribute("sourceSampleRate") != null ? waveElement.Attribute("sourceSampleRate").Value : "";
			// All attributes are dropped and rebuilt, so any attribute not written back below is
			// lost.
			waveElement.Attributes().Remove();
			waveElement.SetAttributeValue("name", xmlObjInfo.FileName);
			waveElement.SetAttributeValue("nameHash", xmlObjInfo.NameHash);
			waveElement.SetAttributeValue("sourceSize", size);
			// The .MID check is case-insensitive. MIDI entries get no sample-rate or loudness
			// attributes, not even the preserved source rate.
			if (!xmlObjInfo.FileName.ToUpper().EndsWith(".MID"))
			{
				waveElement.SetAttributeValue("sourceSampleRate", srate);
				waveElement.SetAttributeValue("builtSampleRate", xmlObjInfo.BuiltSamplerate);
				double? dbVal = xmlObjInfo.IntegratedLoudness;
				if (dbVal.HasValue)
					waveElement.SetAttributeValue("integratedLoudness", dbVal);
				dbVal = xmlObjInfo.LoudnessRange;
				if (dbVal.HasValue)
					waveElement.SetAttributeValue("loudnessRange", dbVal);
			}

			waveElement.SetAttributeValue("builtName", xmlObjInfo.FileName);
			if (xmlObjInfo.BuiltSize.HasValue)
			{
				waveElement.SetAttributeValue("builtSize", xmlObjInfo.BuiltSize);
			}

			waveElement.Elements("Chunk").Remove();

			foreach (XmlObjectInfo.XmlChunkInfo xmlChunkInfo in xmlObjInfo.Chunks)
			{
				XElement xmlChunkElement = new XElement("Chunk", new XAttribute("name", xmlChunkInfo.Name), new XAttribute("size", xmlChunkInfo.Size));
				waveElement.Add(xmlChunkElement);

				foreach (XmlObjectInfo.XmlMarkerInfo xmlMarkerInfo in xmlChunkInfo.Markers)
				{
					XElement xmlMarkerElement = new XElement("Marker");
					xmlMarkerElement.SetAttributeValue("timeMs", xmlMarkerInfo.TimeOffset);
					xmlMarkerElement.SetValue(xmlMarkerInfo.Name);
					xmlChunkElement.Add(xmlMarkerElement);
				}
			}
		}

		/// <summary>
		/// Platform values come from the project's current platform, and the packing type comes
		/// from the wave-slot settings for this bank.
		/// </summary>
		public BankBuildConfiguration getBankBuildConfiguration(IAssetManager assetManager, rage.audProjectSettings projectSettings, XmlWaveSlotSettingsInfo xmlWaveSlotSettingsInfo)
		{
			BankBuildConfiguration bankBuildConfiguration = new BankBuildConfiguration();
			bankBuildConfiguration.BankName				= this.BankName;
			bankBuildConfiguration.BankPath				= this.BankPath;
			bankBuildConfiguration.EncryptionKey		= projectSettings.GetCurrentPlatform().EncryptionKey;
			bankBuildConfiguration.IsBigEndian			= projectSettings.GetCurrentPlatform().IsBigEndian;
			bankBuildConfiguration.Platform				= projectSettings.GetCurrentPlatform().PlatformTag;
			bankBuildConfiguration.PackingType			= xmlWaveSlotSettingsInfo.GetBankPackingType(bankNode);
		

			// The streamingBlockBytes tag may sit on the bank or any ancestor. Only a positive
			// value marks the bank as streaming, and a non-numeric value makes int.Parse throw.
			XElement bankStreamBlockSizeElement = FindTag(bankNode, "streamingBlockBytes");
			bool bankIsStreaming = (bankStreamBlockSizeElement != null) &&
								   (0 < int.Parse(bankStreamBlockSizeElement.Attribute("value").Value));
			// A streaming bank placed in a slot whose packing type is not Stream is rejected, with
			// a Pack\Bank path in the message.
			if (bankIsStreaming && (bankBuildConfiguration.PackingType != PackingTypes.Stream))
			{
				throw new Exception(string.Format("Streaming Bank: {0} is not associated with a streaming wave slot", Path.Combine(BankPackName, BankName)));
			}

			// Descendants covers Wave elements at any depth under the bank, not just direct
			// children.
			foreach (XElement waveElement in bankNode.Descendants("Wave"))
			{
				// A DoNotBuild tag on the wave or any ancestor skips it, whatever the tag's value.
				if (FindTag(waveElement, "DoNotBuild") != null)
					continue;

				// Compute the full path to the wave
				string wavePath = Path.Combine(assetManager.GetLocalPath(projectSettings.GetWaveInputPath()), GetPath(waveElement));
				// Any path not ending in "WAV", compared case-insensitively, is passed through as
				// a generic chunk file rather than encoded.
				if (!wavePath.ToUpper().EndsWith("WAV"))
				{
					bankBuildConfiguration.GenericChunkFiles.Add(wavePath);
				}
				else
				{
					// Extract all Build Configurations from that wave
					WaveBuildConfiguration waveBuildConfiguration	= new WaveBuildConfiguration();
					waveBuildConfiguration.FileName					= wavePath;
					waveBuildConfiguration.AlignmentSamples			= projectSettings.GetCurrentPlatform().AlignmentSamples;

					string blockSize								= FindTagValue(waveElement, "blockSize");
					// Defaults when a tag is missing or has no value: block size 2, quality 0,
					// ADPCM compression.
					waveBuildConfiguration.CompressionBlockSize		= string.IsNullOrEmpty(blockSize)	? 2 : int.Parse(blockSize);
					string compression								= FindTagValue(waveElement, "compression");
					waveBuildConfiguration.CompressionQuality		= string.IsNullOrEmpty(compression)	? 0 : int.Parse(compression);
					string compressionType							= FindTagValue(waveElement, "compressionType");
					waveBuildConfiguration.CompressionType			= string.IsNullOrEmpty(compressionType) ? CompressionType.ADPCM : Enum<CompressionType>.Parse(compressionType);
					waveBuildConfiguration.DesiredPeakLevel			= -2.0f;
					// The lipsync asset is looked up by an upper-cased path: X:\P\WAVES\A\B.WAV
					// becomes X:\P\LIPSYNCANIMS\A\B.CUSTOM_LIPSYNC.
					waveBuildConfiguration.HasLipsync = assetManager.ExistsAsAsset(waveBuildConfiguration.FileName.ToUpper().Replace(@"\WAVES\", @"\LIPSYNCANIMS\").Replace(".WAV", ".CUSTOM_LIPSYNC"));
					waveBuildConfiguration.IsStream					= bankIsStreaming;

					waveBuildConfiguration.IterativeEncoding		= FindTagValue(waveElement, "iterativeEncoding");
					waveBuildConfiguration.NeedsGranularProcessing	= assetManager.ExistsAsAsset(waveBuildConfiguration.FileName.ToUpper().Replace(".WAV", ".GRN"));

					string preserveTransient						= FindTagValue(waveElement, "preserveTransient");
					// A sibling .GRN asset forces transient preservation on. Otherwise any
					// non-empty value other than "0" turns it on.
					waveBuildConfiguration.PerserveTransient		= waveBuildConfiguration.NeedsGranularProcessing || ((string.IsNullOrEmpty(preserveTransient) == false) && (preserveTransient != "0"));

					string markSilenceAttributesString				= FindTagValue(waveElement, "markSilence");
					// FindTagValue never returns null, so an absent tag, or one with no value
					// attribute, leaves silence markers off.
					if( markSilenceAttributesString != string.Empty )
					{
						waveBuildConfiguration.AddSilenceMarkers	= true;
						Dictionary<string,string> markSilenceAttributes = rage.ToolLib.Utility.ParseKeyValueString(markSilenceAttributesString) ;
						if(markSilenceAttributes.ContainsKey("VOLUME"))
							waveBuildConfiguration.SilenceVolumeThreshold = float.Parse( markSilenceAttributes["VOLUME"]);
						if(markSilenceAttributes.ContainsKey("DURATION"))
							waveBuildConfiguration.SilenceLengthTreshold = float.Parse( markSilenceAttributes["DURATION"]);
					}

					try
					{
						// A missing tag yields an empty string, so int.Parse throws. The catch
						// replaces any parse failure with a message naming the file and discards
						// the original exception.
						waveBuildConfiguration.SampleRate = int.Parse(FindTagValue(waveElement, "samplerate"));
					}
					catch(Exception)
					{
						throw new Exception( "Could not find valid samplerate tag for " + waveBuildConfiguration.FileName);
					}

					bankBuildConfiguration.WaveBuildConfigurations.Add(waveBuildConfiguration);
				}
			}

			return bankBuildConfiguration;
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// Checks the element's own Tag children first, then each ancestor's, and returns the first
		/// whose name matches case-insensitively. A Tag without a name attribute throws.
		/// </summary>
		static XElement FindTag(XElement element, string tagName)
		{
			foreach (var ancestorOrSelf in element.AncestorsAndSelf())
			{
				foreach (var tag in ancestorOrSelf.Elements("Tag"))
				{
					if (string.Equals(tag.Attribute("name").Value, tagName, StringComparison.OrdinalIgnoreCase))
					{
						return tag;
					}
				}
			}

			return null;
		}

		static string FindTagValue(XElement element, string tagName)
		{
			XElement tag = FindTag(element, tagName);
			// Returns an empty string, never null, for a missing tag or a tag lacking a value
			// attribute.
			return tag != null && tag.Attribute("value") != null ? tag.Attribute("value").Value : string.Empty;
		}

		static string GetPath(XElement element)
		{
			StringBuilder pathBuilder = new StringBuilder();

			// Document order puts the root first, so path segments run outermost to innermost.
			// Unnamed elements add no segment.
			foreach (var ancestorOrSelf in element.AncestorsAndSelf().InDocumentOrder())
			{
				if (ancestorOrSelf.Attribute("name") != null)
				{
					if (!string.IsNullOrEmpty(pathBuilder.ToString()))
						pathBuilder.Append(@"\");

					pathBuilder.Append(ancestorOrSelf.Attribute("name").Value);
				}
			}

			return pathBuilder.ToString();
		}
		#endregion

		#region XmlObjectInfo
		/// <summary>
		/// Collects the post-build description of one container object: its file name, hash, built
		/// size and sample rate, loudness, and its chunks with their markers.
		/// </summary>
		public class XmlObjectInfo
		{
			public XmlObjectInfo(ContainerObject containerObj, Package outputPackage)
			{
				// Exactly one wave file in the package must carry this object's name, otherwise
				// Single throws.
				var matchingPackageFile = outputPackage.Files.Where(packageFile => packageFile.ObjectName == containerObj.Name &&
																					packageFile.Object is PackageWaveObject).Single();
				this.FileName = Path.GetFileName(matchingPackageFile.FileName);
				this.NameHash = containerObj.NameHash;
				this.BuiltSamplerate = matchingPackageFile.Properties.GetValue("SampleRateAfterResampling", 0.0);
				if (matchingPackageFile.Properties.ContainsKey("IntegratedLoudness"))
				{
					double doubleVal;
					if (double.TryParse(matchingPackageFile.Properties["IntegratedLoudness"], out doubleVal))
						this.IntegratedLoudness = doubleVal;
				}
				if (matchingPackageFile.Properties.ContainsKey("LoudnessRange"))
				{
					double doubleVal;
					if (double.TryParse(matchingPackageFile.Properties["LoudnessRange"], out doubleVal))
						this.LoudnessRange = doubleVal;
				}

				XmlChunkInfo xmlChunkInfo;

				foreach (Chunk chunk in containerObj.Chunks)
				{
					// A chunk's recorded size is the byte length of its data.
					xmlChunkInfo = new XmlChunkInfo(chunk.TypeName, chunk.Data.Length);
					this.Chunks.Add(xmlChunkInfo);

					// Marker data is the package file whose object type equals the chunk's type
					// name. None means no markers, and more than one makes SingleOrDefault throw.
					// A match that is not a wave-marker object is ignored.
					PackageFile matchingMarkerFile = outputPackage.Files.Where(packageFile => packageFile.ObjectName == containerObj.Name &&
																						string.Equals(packageFile.ObjectType, chunk.TypeName, StringComparison.OrdinalIgnoreCase)).SingleOrDefault();

					if (matchingMarkerFile == null)
					{
						// No markers
					}
					else if (matchingMarkerFile.Object is PackageWaveMarkerObject)
					{
						PackageWaveMarkerObject waveMarkers = (PackageWaveMarkerObject)matchingMarkerFile.Object;
						foreach (PackageWaveMarkerObject.WaveMetadataMarker marker in waveMarkers)
						{
							if (!this.BuiltSamplerate.HasValue)
								throw new Exception("");
							// Converts a sample offset to milliseconds by dividing by samples per
							// millisecond and truncating: at 48000 Hz, offset 96000 gives 96000 /
							// 48 = 2000.
							uint timeOffset = (uint)(marker.TimeOffset / (this.BuiltSamplerate / 1000)).Value;
							xmlChunkInfo.Markers.Add(new XmlMarkerInfo(timeOffset, marker.Label));
						}
					}
				}

				// SerialisedSize is read through .Value, so it must already be set when this
				// object is built.
				this.BuiltSize = (uint)containerObj.SerialisedSize.Value;
			}

			public class XmlMarkerInfo
			{
				/// <summary>
				/// Milliseconds from the start of the wave, as computed from the built sample rate.
				/// </summary>
				public uint TimeOffset;
				public string Name;

				public XmlMarkerInfo(uint timeOffset, string name)
				{
					this.Name = name;
					this.TimeOffset = timeOffset;
				}
			}

			public class XmlChunkInfo
			{
				public string Name;
				/// <summary>
				/// Chunk data length in bytes.
				/// </summary>
				public int Size;
				public List<XmlMarkerInfo> Markers = new List<XmlMarkerInfo>();

				public XmlChunkInfo(string name, int size)
				{
					this.Name = name;
					this.Size = size;
				}
			}

			public string FileName;
			public uint? NameHash;
			public uint? BuiltSize;
			public double? BuiltSamplerate;
			public double? IntegratedLoudness;
			public double? LoudnessRange;
			public List<XmlChunkInfo> Chunks = new List<XmlChunkInfo>();
		}
		#endregion
	}
}
