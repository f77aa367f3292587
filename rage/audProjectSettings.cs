using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;

namespace rage
{
    /// <summary>
    /// The project settings XML:
    /// <code>
    /// &lt;ProjectSettings&gt;
    ///   &lt;WaveInputPath&gt;//depot/audio/Waves/&lt;/WaveInputPath&gt;
    ///   &lt;WaveSlotSettings&gt;//depot/audio/WaveSlotSettings.xml&lt;/WaveSlotSettings&gt;
    ///   &lt;WaveSlotsXmlPath&gt;//depot/audio/build/{platform}/WaveSlots.xml&lt;/WaveSlotsXmlPath&gt;
    ///   &lt;Platforms&gt;
    ///     &lt;Platform Name="PC" PlatformTag="PC" IsBigEndian="false" BuildOutput="//depot/audio/build/{platform}/"
    ///               BuildInfo="..." EncryptionKey="..." /&gt;   (any PlatformSetting property, by name)
    ///   &lt;/Platforms&gt;
    ///   &lt;WaveSlotChecker&gt;
    ///     &lt;Limits Platform="PC"&gt;&lt;Limit Slot="SCRIPT_SPEECH" Size="1024" /&gt;&lt;/Limits&gt;
    ///   &lt;/WaveSlotChecker&gt;
    ///   &lt;BuildModules&gt;&lt;BuildModule&gt;&lt;OutputFile ... /&gt;&lt;/BuildModule&gt;&lt;/BuildModules&gt;
    /// &lt;/ProjectSettings&gt;
    /// </code>
    /// "{platform}" in a path stands for the current platform's tag. The first platform is
    /// current until SetCurrentPlatformByTag chooses another.
    /// </summary>
    public class audProjectSettings
    {
        private readonly XmlDocument m_Document = new XmlDocument();
        private readonly List<PlatformSetting> m_Platforms = new List<PlatformSetting>();
        private PlatformSetting m_CurrentPlatform;

        public audProjectSettings(string path)
        {
            m_Document.Load(path);
            foreach (XmlElement node in m_Document.DocumentElement.SelectNodes("Platforms/Platform"))
            {
                var platform = new PlatformSetting();
                foreach (XmlAttribute attribute in node.Attributes)
                {
                    PropertyInfo property = typeof(PlatformSetting).GetProperty(attribute.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                    if (property != null)
                    {
                        property.SetValue(platform, TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(attribute.Value));
                    }
                }
                m_Platforms.Add(platform);
            }
            m_CurrentPlatform = m_Platforms.FirstOrDefault();
            WaveSlotCheckerSettings = new WaveSlotCheckerSettings(m_Document.DocumentElement.SelectSingleNode("WaveSlotChecker"));
        }

        public WaveSlotCheckerSettings WaveSlotCheckerSettings { get; private set; }

        /// <summary>
        /// The BuildModule nodes, each naming the OutputFile nodes a build produces.
        /// </summary>
        public IEnumerable<XmlNode> BuildModules
        {
            get { return m_Document.DocumentElement.SelectNodes("BuildModules/BuildModule").Cast<XmlNode>(); }
        }

        /// <summary>
        /// Left unresolved: callers put in the platform themselves.
        /// </summary>
        public string WaveSlotsXmlPath
        {
            get { return GetValue("WaveSlotsXmlPath"); }
        }

        public List<PlatformSetting> GetPlatformSettings()
        {
            return m_Platforms;
        }

        public PlatformSetting GetCurrentPlatform()
        {
            return m_CurrentPlatform;
        }

        /// <summary>
        /// Makes the platform with this tag (case ignored) current; false, and no change, when
        /// there is none.
        /// </summary>
        public bool SetCurrentPlatformByTag(string tag)
        {
            PlatformSetting platform = m_Platforms.FirstOrDefault(p => string.Equals(p.PlatformTag, tag, StringComparison.OrdinalIgnoreCase));
            if (platform == null)
            {
                return false;
            }
            m_CurrentPlatform = platform;
            return true;
        }

        public bool IsBigEndian()
        {
            return m_CurrentPlatform.IsBigEndian;
        }

        public string GetWaveInputPath()
        {
            return ResolvePath(GetValue("WaveInputPath"));
        }

        /// <summary>
        /// The current platform's build output folder.
        /// </summary>
        public string GetBuildOutputPath()
        {
            return ResolvePath(m_CurrentPlatform.BuildOutput);
        }

        /// <summary>
        /// The depot path of the wave-slot settings XML.
        /// </summary>
        public string GetWaveSlotSettings()
        {
            return ResolvePath(GetValue("WaveSlotSettings"));
        }

        /// <summary>
        /// Puts the current platform's tag in place of each "{platform}" (any case).
        /// </summary>
        public string ResolvePath(string path)
        {
            if (path == null || m_CurrentPlatform == null)
            {
                return path;
            }
            return Regex.Replace(path, "{platform}", m_CurrentPlatform.PlatformTag, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Reads a metadata flag: "yes", "true" or "1" (any case, spaces ignored) is true,
        /// anything else false.
        /// </summary>
        public static bool ParseBoolValue(XmlNode node)
        {
            string text = node.InnerText.Trim();
            return text.Equals("yes", StringComparison.OrdinalIgnoreCase) || text.Equals("true", StringComparison.OrdinalIgnoreCase) || text == "1";
        }

        private string GetValue(string name)
        {
            XmlNode node = m_Document.DocumentElement.SelectSingleNode(name);
            return node == null ? null : node.InnerText;
        }
    }
}
