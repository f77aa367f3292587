/*
 * Turns an input XML description of packs, banks and waves into an output document of audio
 * objects for cutscenes. Generate walks every Bank element and strips naming suffixes from the
 * bank name through ComputeCutsceneInfo, so that related banks share one SoundSet. It then calls
 * CreateSounds to build one StreamingSound per bank with a SimpleSound child per wave.
 * ProcessSoundTags copies Tag elements onto those sounds, and ProcessPanning derives pan or
 * speaker settings from each wave's file name. Every sound built along the way goes into one
 * name-keyed dictionary, which is emitted after the sound sets.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using rage.Generator;
using rage.ToolLib.Logging;
using rage.Types;
using rage;
using System.Collections.Generic;

namespace CutsceneSoundGenerator
{
    public class CutsceneSoundGenerator : IGenerator
    {
        /// <summary>
        /// Does no setup and ignores all of its arguments; returning true lets the generator
        /// proceed.
        /// </summary>
        public bool Init(ILog log, string workingPath, audProjectSettings projectSettings,
            ITypeDefinitionsManager typeDefManager, params string[] args)
        {
            return true;
        }

        #region Cutscene naming

        /// <summary>
        /// Holds the result of parsing a bank name: the shared base name plus the asset variant and
        /// player variant that the suffixes encoded.
        /// </summary>
        private struct CutsceneInfo
        {
            public enum AssetTypes
            {
                Raw,
                Edited,
                Mastered,
                MasteredOnly,
                MasteredTrimmed
            }

            public enum PlayerTypes
            {
                Unspecified,
                Player_Zero,
                Player_One,
                Player_Two,
                Player_Three
            }

            public PlayerTypes PlayerType { set; get; }
            public string Name { set; get; }
            public AssetTypes AssetType { set; get; }
        };

        /// <summary>
        /// Strips at most one asset suffix, then at most one "_JM" suffix. For example,
        /// "INTRO_JM_MASTERED" gives Mastered, then "INTRO_JM", then Player_Three with Name
        /// "INTRO". "INTRO_MASTERED_JM" matches no asset suffix, so it stays Raw with Name
        /// "INTRO_MASTERED".
        /// </summary>
        private CutsceneInfo ComputeCutsceneInfo( string bankName )
        {            
            CutsceneInfo info = new CutsceneInfo();

            // Rules are tried in list order and the first match wins. A name ending
            // "_MASTERED_ONLY" does not end with "_MASTERED", so the longer suffixes are still
            // reachable.
            TupleList<string, CutsceneInfo.AssetTypes> NAMING_RULES = new TupleList<string, CutsceneInfo.AssetTypes>()
            {
                { "_EDITED", CutsceneInfo.AssetTypes.Edited },
                { "_MASTERED", CutsceneInfo.AssetTypes.Mastered },
                { "_MASTERED_ONLY", CutsceneInfo.AssetTypes.MasteredOnly },
                { "_MASTERED_TRIMMED", CutsceneInfo.AssetTypes.MasteredTrimmed },
            };

            // Defaults apply when no suffix matches: the whole bank name, Raw and Unspecified.
            info.AssetType = CutsceneInfo.AssetTypes.Raw;
            info.Name = bankName;
            info.PlayerType = CutsceneInfo.PlayerTypes.Unspecified;

            // Match an asset type
            foreach (var suffix in NAMING_RULES)
            {
                if (bankName.EndsWith(suffix.Item1, StringComparison.CurrentCultureIgnoreCase))
                {
                    info.AssetType = suffix.Item2;
                    info.Name = bankName.Substring(0, bankName.Length - suffix.Item1.Length);                     
                    break;
                }
            }

            // Match player suffix
            string PLAYER_JIMMY = "_JM";
            // Checked on the already-stripped name, so the player suffix must come before the
            // asset suffix in the bank name.
            if (info.Name.EndsWith( PLAYER_JIMMY, StringComparison.CurrentCultureIgnoreCase))
            {
                info.PlayerType = CutsceneInfo.PlayerTypes.Player_Three;
                info.Name = info.Name.Substring(0, info.Name.Length - PLAYER_JIMMY.Length);
            }
            return info;
        }

        #endregion Cutscene naming

        /// <summary>
        /// Banks that reduce to the same base name share one SoundSet. Each bank adds one entry to
        /// that set, keyed by a variable name built from its asset and player variants.
        /// </summary>
        public System.Xml.Linq.XDocument Generate(ILog log, System.Xml.Linq.XDocument inputDoc)
        {
            Dictionary<string, XElement> soundSets = new Dictionary<string, XElement>();
            Dictionary<string, XElement> sounds = new Dictionary<string, XElement>();

            foreach (var bank in inputDoc.Descendants("Bank"))
            {
                string bankName = bank.Attribute("name").Value;

                // Calculate cutscene info
                CutsceneInfo info = ComputeCutsceneInfo(bankName);
                
                // Create sound set or retrieve it
                XElement soundSet = null;
                // The dictionary key is the stripped base name, not the set's full name, so
                // "INTRO" and "INTRO_MASTERED" land in the same "CUTSCENES_INTRO_SET".
                if (soundSets.ContainsKey( info.Name ))
                {
                    soundSet = soundSets[info.Name];
                }
                else
                {
                    soundSet = new XElement("SoundSet", new XAttribute("name", string.Format("CUTSCENES_{0}_SET", info.Name)));
                    soundSets.Add(info.Name, soundSet);
                }

                // Create sound
                var soundName = CreateSounds(bank, ref sounds);

                // Compute the variable to use in SetVariable
                string variableName = "basic";
                // Raw banks get "basic". Others use the enum name, and a player variant is
                // appended, e.g. "Mastered_Player_Three". Two banks mapping to the same base and
                // variants add two entries with the same Name to one set.
                if (info.AssetType != CutsceneInfo.AssetTypes.Raw)
                {
                    variableName = info.AssetType.ToString();
                }               

                if (info.PlayerType != CutsceneInfo.PlayerTypes.Unspecified)
                {
                    variableName += "_" + info.PlayerType.ToString();
                }
                soundSet.Add(new XElement("Sounds", new XElement("Sound", soundName), new XElement("Name", variableName)));                
            }

            // Sound sets and sounds become siblings under a single Objects root.
            return new XDocument(new XElement("Objects", 
                soundSets.Select(x => x.Value), 
                sounds.Select( x=> x.Value)));
        }

        /// <summary>
        /// Returns the name of the bank's StreamingSound after adding it and every per-wave
        /// SimpleSound to the shared dictionary.
        /// </summary>
        private string CreateSounds( XElement bankElement, ref Dictionary<string, XElement> sounds)
        {
            string bankName = bankElement.Attribute("name").Value.ToLower();
            // Requires the bank to sit under at least one Pack element; First throws
            // InvalidOperationException otherwise. With nested packs, the nearest one is used.
            string parentName = bankElement.Ancestors("Pack").First().Attribute("name").Value.ToLower();

            string streamingSoundName = string.Format("{0}_{1}", parentName, bankName);
            XElement streamingSound = new XElement("StreamingSound",
                new XAttribute("name", streamingSoundName),
                new XAttribute("folder", "streaming_sounds"));
            // Dictionary.Add throws ArgumentException on a repeated key, so two banks with the
            // same pack and bank name abort generation.
            sounds.Add(streamingSoundName, streamingSound);            

            streamingSound.Add( new XElement("StopWhenChildStops", "yes") );
            
            // Apply container tags
            ProcessSoundTags( bankElement, streamingSound );

            // Default values
            if (streamingSound.Element("Category") == null)
            {
                streamingSound.Add(new XElement("Category", "CUTSCENES"));
            }
            if (streamingSound.Element("ReleaseTime") == null)
            {
                streamingSound.Add(new XElement("ReleaseTime", 300));
            }

            // Tracks the longest wave in the bank, and that becomes the streaming sound's
            // Duration; a bank with no waves gets 0.
            double maxDuration = 0.0f;
            foreach( var wave in bankElement.Descendants("Wave"))
            {
                string waveName = wave.Attribute("builtName").Value.ToLower();

                // Remove the extension
                string soundName = waveName;
                // The name is already lowercase here, so removing the last four characters drops
                // ".wav".
                if (soundName.EndsWith( ".wav", StringComparison.CurrentCultureIgnoreCase ))
                {
                    soundName = soundName.Substring(0, soundName.Length - 4);
                }                

                // The child name omits the pack name, so the same bank and wave names under two
                // packs collide at the Add below and throw.
                string childSoundName = string.Format("{0}_{1}", bankName, soundName);
                streamingSound.Add( new XElement("SoundRef", new XElement("SoundId",  childSoundName) ) );
                
                XElement childSound = new XElement("SimpleSound", 
                    new XAttribute("name", childSoundName),
                    new XAttribute("folder", "simple_sounds"));
                sounds.Add(childSoundName, childSound);

                // Points the child at its wave by pack and bank joined with a backslash, using the
                // extension-free wave name.
                childSound.Add(new XElement("WaveRef", 
                    new XElement("WaveName", soundName), 
                    new XElement("BankName", string.Format( "{0}\\{1}", parentName, bankName))));

                ProcessSoundTags( wave, childSound );

                // Panning support
                ProcessPanning(waveName, childSound);

                // Computed as sourceSize times 500 divided by sourceSampleRate; e.g. 96000 and
                // 48000 give 1000.0. Both attributes are parsed with the current culture.
                double duration = (double.Parse(wave.Attribute("sourceSize").Value)*500.0f / double.Parse(wave.Attribute("sourceSampleRate").Value));
                
                maxDuration = System.Math.Max(duration, maxDuration);
            }
            // The cast truncates toward zero, so 999.9 becomes 999.
            streamingSound.Add( new XElement("Duration", (int)maxDuration));

            return streamingSoundName;
        }

        #region Panning

        private enum PanningOptions
        {
            Left_2D,
            Right_2D,
            LMix_2D,
            RMix_2D,
            FLSpeaker,
            FRSpeaker,
            CentreSpeaker, // C
            LFESpeaker,
            SLSpeaker,
            SRSpeaker,
            BackLSpeaker,
            BackRSpeaker,
            PadSpeaker,
            Positioned
        }

        /// <summary>
        /// Checks run top to bottom and the first hit wins, so any name containing "LEFT" is
        /// Left_2D even if it also carries a speaker token. Names matching nothing are Positioned.
        /// </summary>
        private PanningOptions ComputePanningFromFileName( string waveName)
        {
            if (waveName.Contains("LEFT"))
            {
                return PanningOptions.Left_2D;
            }

            if (waveName.Contains("RIGHT"))
            {
                return PanningOptions.Right_2D;
            }

            if (waveName.Contains("L_MIX"))
            {
                return PanningOptions.LMix_2D;
            }

            if (waveName.Contains("R_MIX"))
            {
                return PanningOptions.RMix_2D;
            }

            // Short codes are wrapped in dots so they only match whole dot-separated tokens;
            // ".LFE." therefore does not match ".LF.".
            if (waveName.Contains("CENTRE") || waveName.Contains("CENTER") || waveName.Contains(".C."))
            {
                return PanningOptions.CentreSpeaker;
            }

            if (waveName.Contains(".PS."))
            {
                return PanningOptions.PadSpeaker;
            }
            
            if (waveName.Contains(".L.") || waveName.Contains(".LF.") || waveName.Contains(".FL."))
            {
                return PanningOptions.FLSpeaker;
            }

            if (waveName.Contains(".R.") || waveName.Contains(".RF.") || waveName.Contains(".FR."))
            {
                return PanningOptions.FRSpeaker;
            }

            if (waveName.Contains(".LS.") || waveName.Contains(".SL."))
            {
                return PanningOptions.SLSpeaker;
            }

            if (waveName.Contains(".RS.") || waveName.Contains(".SR."))
            {
                return PanningOptions.SRSpeaker;
            }
            
            if (waveName.Contains(".LFE.") || waveName.Contains(".SUB."))
            {
                return PanningOptions.LFESpeaker;
            }
            
            return PanningOptions.Positioned;
        }

        private void ProcessPanning(string waveName, XElement sound)
        {
            // Matching is case-sensitive against uppercase patterns, hence the conversion here.
            PanningOptions option = ComputePanningFromFileName( waveName.ToUpper() );
            switch (option)
            {
                // The four 2D options emit a fixed Pan value each and no speaker mask; Positioned
                // adds nothing.
                case PanningOptions.Left_2D: sound.Add(new XElement("Pan", 307)); break;
                case PanningOptions.Right_2D: sound.Add(new XElement("Pan", 53)); break;
                case PanningOptions.LMix_2D: sound.Add(new XElement("Pan", 275)); break;
                case PanningOptions.RMix_2D: sound.Add(new XElement("Pan", 85)); break;
                case PanningOptions.Positioned: break;

                default:
                    // Every remaining option writes a full mask in which only the chosen speaker
                    // is "yes". PadSpeaker shares FrontCenter with CentreSpeaker.
                    sound.Add(new XElement("SpeakerMask",
                    new XElement("FrontLeft", (option == PanningOptions.FLSpeaker) ? "yes" : "no"),
                    new XElement("FrontRight", (option == PanningOptions.FRSpeaker) ? "yes" : "no"),
                    new XElement("FrontCenter", option == PanningOptions.CentreSpeaker || option == PanningOptions.PadSpeaker ? "yes" : "no"),
                    new XElement("LFE", (option == PanningOptions.LFESpeaker) ? "yes" : "no"),
                    new XElement("RearLeft", (option == PanningOptions.SLSpeaker) ? "yes" : "no"),
                    new XElement("RearRight", (option == PanningOptions.SRSpeaker) ? "yes" : "no"),
                    new XElement("FrontLeftOfCenter", (option == PanningOptions.BackLSpeaker) ? "yes" : "no"),
                    new XElement("FrontRightOfCenter", (option == PanningOptions.BackRSpeaker) ? "yes" : "no")));
                    break;

            }

            // Appended after any tag-supplied EffectRoute, so a pad-speaker wave can end up with
            // two EffectRoute elements.
            if( PanningOptions.PadSpeaker == option)
            {
                sound.Add(new XElement("EffectRoute", "EFFECT_ROUTE_PADSPEAKER_1"));
            }
        }

        #endregion Panning



        /// <summary>
        /// Only direct Tag children are read, and tags with unknown names are ignored. A repeated
        /// tag name adds a repeated element.
        /// </summary>
        private void ProcessSoundTags(XElement parentContainer, XElement sound)
        {
            foreach( var tag in parentContainer.Elements("Tag" ))
            {
                string tagName = tag.Attribute("name").Value;
                switch( tagName)
                {
                    case "Sound.Volume":
                        // Tag values are scaled by 100 and truncated, e.g. "0.755" becomes 75;
                        // parsing follows the current culture.
                        float value1 = float.Parse(tag.Attribute("value").Value);
                        sound.Add(new XElement("Volume", (int)(value1 * 100.0f)));
                        break;

                    case "Sound.VolumeVariance":
                        float value2 = float.Parse(tag.Attribute("value").Value);
                        sound.Add(new XElement("VolumeVariance", (int)(value2 * 100.0f)));
                        break;

                    case "Sound.Category":
                        sound.Add(new XElement("Category", tag.Attribute("value").Value));
                        break;

                    case "Sound.EffectRoute":
                        sound.Add(new XElement("EffectRoute", tag.Attribute("value").Value));
                        break;

                    // Presence alone sets the flag; the tag's value is not read.
                    case "allocateChildReqSettings":
                        sound.Add( new XElement("AllocateChildReqSettings", "yes"));
                        break;
                }
            }
        }

        /// <summary>
        /// Holds no resources, so there is nothing to release.
        /// </summary>
        public void Shutdown()
        {

        }

        /// <summary>
        /// The two-argument Add lets a collection initializer list pairs as { a, b } instead of
        /// constructing each Tuple.
        /// </summary>
        public class TupleList<T1, T2> : List<Tuple<T1, T2>>
        {
            public void Add(T1 item, T2 item2)
            {
                Add(new Tuple<T1, T2>(item, item2));
            }
        }
    }
}
