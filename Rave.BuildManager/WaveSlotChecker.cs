/*
 * Checks compiled audio wave slot sizes against per-platform limits from the project settings, and
 * reports any overruns by email and a message box. CheckWaveSlots maps each requested platform tag
 * to its limit list, then calls CheckWaveSlotsForPlatform. That method makes the platform current
 * and compiles the AUDIOCONFIG metadata in memory through BuildMetadataInMemory. It then runs the
 * wave slot generator over that metadata and compares each Slot's size with the matching limit.
 * Only setup or generation failures return false. Overruns are reported but still count as
 * success.
 */
namespace Rave.BuildManager
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net.Mail;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
    using System.Xml.Linq;

    using Rave.Instance;
    using Rave.Metadata;
    using Rave.Metadata.Infrastructure.Interfaces;
    using Rave.Types;
    using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
    using Rave.Utils;

    /// <summary>
    /// Class used to check that the waveslot sizes are acceptable.
    /// </summary>
    public class WaveSlotChecker
    {
        #region Constants

        /// <summary>
        /// Used both to look up the metadata file definition and as the key into
        /// RaveInstance.AllBankManagers.
        /// </summary>
        private const string AudioConfigMetadataTypeName = "AUDIOCONFIG";

        private const string Subject = "Audio Wave Slot Limit(s) Exceeded!";

        #endregion // Constants

        #region Member Data

        /// <summary>
        /// Read once at construction; supplies the per-platform limit lists and the SMTP and
        /// recipient settings used by EmailErrors.
        /// </summary>
        private readonly rage.WaveSlotCheckerSettings settings;

        /// <summary>
        /// Reused for each platform's in-memory compile.
        /// </summary>
        private readonly IXmlBankMetaDataCompiler compiler;

        #endregion // Member Data

        #region Constructor

        /// <summary>
        /// Default constructor.
        /// </summary>
        public WaveSlotChecker()
        {
            settings = Configuration.ProjectSettings.WaveSlotCheckerSettings;
            compiler = new XmlBankMetaDataCompiler(RaveInstance.RaveLog, Configuration.ProjectSettings);
        }

        #endregion // Constructor

        #region Public Methods

        /// <summary>
        /// Check the wave slots.
        /// </summary>
        /// <param name="platforms">List of target platforms.</param>
        /// <returns>True if check is successful, false otherwise.</returns>
        public bool CheckWaveSlots(IList<string> platforms)
        {
            // An empty platform list passes without any check.
            if (!platforms.Any())
            {
                return true;
            }

            foreach (string platform in platforms)
            {
                // Tags are matched case-insensitively; a tag other than these three is skipped, so
                // it never causes a failure.
                switch (platform.ToLower())
                {
                    case "ps3":
                        if (!this.CheckWaveSlotsForPlatform(this.settings.WaveSlotLimitsPs3, platform))
                        {
                            return false;
                        }

                        break;
                    case "xbox360":
                        if (!this.CheckWaveSlotsForPlatform(this.settings.WaveSlotLimitsXbox360, platform))
                        {
                            return false;
                        }

                        break;
                    case "pc":
                        if (!this.CheckWaveSlotsForPlatform(this.settings.WaveSlotLimitsPc, platform))
                        {
                            return false;
                        }

                        break;
                }
            }

            return true;
        }

        #endregion // Public Methods

        #region Private Methods

        /// <summary>
        /// Check the wave slots for a platform.
        /// </summary>
        /// <param name="limits">List of platform wave slot limit data.</param>
        /// <param name="platform">Platform to check wave slot data for.</param>
        /// <returns>True if check is successful, false otherwise.</returns>
        private bool CheckWaveSlotsForPlatform(IList<KeyValuePair<string, uint>> limits, string platform)
        {
            string errors = string.Empty;

            // The platform has to be current before the generator is built, because its endianness
            // is read from GetCurrentPlatform; this method does not restore the previous platform.
            if (!Configuration.ProjectSettings.SetCurrentPlatformByTag(platform))
            {
                ErrorManager.HandleError("Failed to set current platform by tag: " + platform, false);
                return false;
            }

            MemoryStream metadataStream = this.BuildMetadataInMemory();
            if (metadataStream == null)
            {
                ErrorManager.HandleError("Failed to build metadata required for waveslot checker", false);
                return false;
            }

            WaveSlotDataLib.WaveSlotDataGenerator generator = new WaveSlotDataLib.WaveSlotDataGenerator(
                platform,
                Configuration.ProjectSettings.GetCurrentPlatform().IsBigEndian,
                null,
                null,
                metadataStream);

            XDocument doc = generator.Run();

            if (doc == null)
            {
                ErrorManager.HandleError("Failed to generate wave slot data for " + platform + " platform", false);
                return false;
            }

            // A Slot with no Name or Size, or with a size that does not parse, throws instead of
            // returning false, so the exception leaves CheckWaveSlots.
            foreach (XElement elem in doc.Descendants("Slot"))
            {
                XElement nameElem = elem.Element("Name");

                if (nameElem == null)
                {
                    throw new Exception("Failed to find Name element");
                }

                // Upper-casing matches the upper-cased limit keys. The next step then drops
                // trailing digits and underscores so numbered slots share one limit, e.g.
                // "slot_12" becomes "SLOT_12", then "SLOT_", then "SLOT".
                string name = nameElem.Value.ToUpper();

                // Strip off any numbers
                string strippedName = Regex.Replace(name, "\\d*$", string.Empty).TrimEnd('_');
               
                XElement sizeElem = elem.Element("Size");

                if (sizeElem == null)
                {
                    throw new Exception("Failed to find Size element");
                }

                uint size;
                // The size comes from the Size element's "value" attribute, not from its text.
                if (!uint.TryParse(sizeElem.Attribute("value").Value, out size))
                {
                    throw new Exception("Failed to parse Size value: " + sizeElem.Value);
                }

                // Only the first limit whose key matches is used, because of the break. A slot
                // with no matching key is not checked. A size equal to the limit passes.
                foreach (var limit in limits)
                {
                    if (limit.Key.ToUpper() == strippedName)
                    {
                        if (size > limit.Value)
                        {
                            // E.g. with limit 1000 and size 1200, this appends one warning line
                            // naming the unstripped slot name.
                            string error = "WARNING! Slot size has been exceeded. Slot: " + name + " Limit: " + limit.Value + " Size: " + size + Environment.NewLine;
                            errors += error;
                        }

                        break;
                    }
                }
            }

            // All overruns for the platform are gathered into one report. The email is sent before
            // the modal box is shown.
            if (!string.IsNullOrEmpty(errors))
            {
                errors += Environment.NewLine + "Check the Wave Slot Inspector for further info";
                this.EmailErrors(errors, platform);

                MessageBox.Show(
                    RaveInstance.ActiveWindow, errors, "Wave Slot Error(s) - " + platform, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }

            // Reaching here means the data was generated, so the caller goes on to the next
            // platform even if limits were exceeded.
            return true;
        }

        /// <summary>
        /// Builds metadata in memory.
        /// </summary>
        /// <returns>Memory stream of compiled metadata, null if failed.</returns>
        private MemoryStream BuildMetadataInMemory()
        {
            // A missing definition throws, so the caller's null check only covers a null result
            // from the compile.
            rage.audMetadataFile metadataFile = Rave.Utils.Configuration.GetMetadataFile(AudioConfigMetadataTypeName);
            if (metadataFile == null)
            {
                throw new Exception("Failed to get metadata type: " + AudioConfigMetadataTypeName);
            }

            // The banks are copied into a new list typed as IXmlBank for the compile call.
            List<IObjectBank> objectBanks = RaveInstance.AllBankManagers[AudioConfigMetadataTypeName].ObjectBanks;
            MemoryStream stream = TypeUtils.CompileMetadataInMemory(this.compiler, new List<IXmlBank>(objectBanks), metadataFile, false);
            return stream;
        }

        /// <summary>
        /// Emails error to configured recipients.
        /// </summary>
        /// <param name="errors">Email body text.</param>
        /// <param name="platform">The current platform.</param>
        private void EmailErrors(string errors, string platform)
        {
            MailAddress emailSender = new MailAddress(this.settings.NotificationSender);
            // One client is shared by every message sent below.
            SmtpClient client = new SmtpClient
            {
                Host = this.settings.SmtpHost,
                Port = this.settings.SmtpPort
            };

            // Replaces each line feed with Environment.NewLine before the text becomes the body.
            string emailText = Regex.Replace(errors, "\n", Environment.NewLine);

            // Each recipient gets a separate message. If a send throws, the remaining recipients
            // are skipped and so is the message box in the caller.
            foreach (string recipient in settings.NotificationRecipients)
            {
                MailAddress emailRecipient = new MailAddress(recipient);
                MailMessage message = new MailMessage(emailSender, emailRecipient)
                {
                    Subject = Subject + " - " + platform,
                    Body = emailText
                };
                client.Send(message);
            }
        }

        #endregion // Private Methods
    }
} // Rave.BuildManager
