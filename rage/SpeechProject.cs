/*
 * Holds two plain settings records: a scripted speech configuration whose three required paths are
 * checked once in the constructor and then fixed, and a per-platform settings bag whose properties
 * can all be set freely. Neither class reads files or does any work; callers fill them in and read
 * them back.
 */
using System;
using System.IO;
using System.Text;


namespace rage
{
    /// <summary>
    /// Read-only after construction: every setter is private and only the constructor assigns them,
    /// so a caller that needs different paths must build a new instance.
    /// </summary>
    public class audScriptedSpeechConfig
    {
        string m_Path;
        string m_DialogueFilesFile;
        string m_DialogueFile;
        string m_CustomAnimationDir;

        /// <summary>
        /// An empty string is rejected the same as null, and both raise ArgumentNullException
        /// naming the parameter. The customAnimDir argument is not checked, so CustomAnimationDir
        /// may end up null or empty.
        /// </summary>
        public audScriptedSpeechConfig(string path, string dialogueFilesFile, string dialogueFile, string customAnimDir)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }
            if (string.IsNullOrEmpty(dialogueFilesFile))
            {
                throw new ArgumentNullException("dialogueFilesFile");
            }
            if (string.IsNullOrEmpty(dialogueFile))
            {
                throw new ArgumentNullException("dialogueFile");
            }
            this.Path = path;
            this.DialogueFile = dialogueFile;
            this.DialogueFilesFile = dialogueFilesFile;
            this.CustomAnimationDir = customAnimDir;
        }

        /// <summary>
        /// Set only by the constructor, so it is never null or empty on a constructed instance; the
        /// same holds for DialogueFilesFile and DialogueFile.
        /// </summary>
        public string Path
        {
            get { return m_Path; }
            private set { m_Path = value; }
        }

        public string DialogueFilesFile
        {
            get { return m_DialogueFilesFile; }
            private set { m_DialogueFilesFile = value; }
        }
        public string DialogueFile
        {
            get { return m_DialogueFile; }
            private set { m_DialogueFile = value; }
        }
        public string CustomAnimationDir
        {
            get { return m_CustomAnimationDir; }
            private set { m_CustomAnimationDir = value; }
        }
    }

    /// <summary>
    /// Mutable record of one platform's settings. Every property has a public setter and no value
    /// is checked, so zero, negative or null values are stored exactly as given.
    /// </summary>
    public class PlatformSetting
    {
        int m_MaxWaveMemory;
        string m_Name;
        bool m_IsBigEndian;
        string m_PlatformTag;
        string m_BuildOutput;
        string m_LiveOutput;
        string m_BuildInfo;
        int m_AlignmentSamples;
        string m_Encoder;
        int m_StreamingPacketBytes;
        string m_EncryptionKey;
        string m_CodeSymbol;

        /// <summary>
        /// These three switches start true, unlike the other fields, which start at null, zero or
        /// false until a caller sets them.
        /// </summary>
        bool isActive = true;
        bool buildEnabled = true;
        bool getLatestEnabled = true;

        public bool IsActive
        {
            get
            {
                return (isActive);
            }
            set
            {
                isActive = value;
            }
        }
        public bool GetLatestEnabled
        {
            get
            {
                return (getLatestEnabled);
            }
            set
            {
                getLatestEnabled = value;
            }
        }
        public bool BuildEnabled
        {
            get
            {
                return (buildEnabled);
            }
            set
            {
                buildEnabled = value;
            }
        }


        public int MaxWaveMemory
        {
            get { return m_MaxWaveMemory; }
            set { m_MaxWaveMemory = value; }
        }

        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        public bool IsBigEndian
        {
            get { return m_IsBigEndian; }
            set { m_IsBigEndian = value; }
        }

        public string PlatformTag
        {
            get { return (m_PlatformTag); }
            set { m_PlatformTag = value; }
        }

        public string BuildOutput
        {
            get { return (m_BuildOutput); }
            set { m_BuildOutput = value; }
        }

        public string LiveOutput
        {
            get { return (m_LiveOutput); }
            set { m_LiveOutput = value; }
        }

        public string BuildInfo
        {
            get { return (m_BuildInfo); }
            set { m_BuildInfo = value; }
        }

        public int AlignmentSamples
        {
            get { return (m_AlignmentSamples); }
            set { m_AlignmentSamples = value; }
        }

        public string Encoder
        {
            get { return (m_Encoder); }
            set { m_Encoder = value; }
        }

        public int StreamingPacketBytes
        {
            get { return (m_StreamingPacketBytes); }
            set { m_StreamingPacketBytes = value; }
        }

        public string EncryptionKey
        {
            get { return (m_EncryptionKey); }
            set { m_EncryptionKey = value; }
        }

        public string CodeSymbol
        {
            get { return (m_CodeSymbol); }
            set { m_CodeSymbol = value; }
        }
    
        /// <summary>
        /// Uses Name as the display text, so this returns null for an instance whose Name was never
        /// set.
        /// </summary>
        public override string ToString()
        {
            return (Name);
        }
    }
}
