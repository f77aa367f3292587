/*
 * Loads each platform's wave slot XML into a map of upper-cased slot name to size, then compares
 * snapshots taken before and after a build against the per-platform limits in project settings.
 * The expected order is to call GetWaveSlotSizes before the build, again after it, and pass both
 * lists to CheckWaveSlotLimits. Loading a platform also changes the current platform in
 * ProjectSettings, and that change stays in place after the call returns.
 */
namespace Rave.BuildManager.WaveSlots
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
    using System.Xml.Linq;

    using Rave.Instance;
    using Rave.Utils;
    using static Rave.Utils.Configuration;

    public class WaveSlotChecker
    {
        public IList<WaveSlotSizes> GetWaveSlotSizes(IList<String> platforms)
        {
            List<WaveSlotSizes> listSizes = new List<WaveSlotSizes>();

            if (!platforms.Any())
                return listSizes;

            // A platform whose tag cannot be set contributes a null entry here rather than being
            // left out.
            listSizes.AddRange(platforms.Select(GetWaveSlotSizes));

            return listSizes;
        }

        public WaveSlotSizes GetWaveSlotSizes(String platform)
        {
            // The current platform must be set first so that WaveSlotsXmlPath resolves for this
            // platform.
            if (!ProjectSettings.SetCurrentPlatformByTag(platform))
            {
                ErrorManager.HandleError(String.Format("Failed to set current platform by tag: {0}", platform), false);
                return null;
            }
            // Replaces the {platform} token case-insensitively, so "{PLATFORM}" in the configured
            // path is also swapped for the tag.
            String rawPath = Regex.Replace(
                ProjectSettings.WaveSlotsXmlPath,
                @"{platform}",
                platform,
                RegexOptions.IgnoreCase
            );

            // Only fetches the latest copy when the file is not checked out, so local edits are
            // not overwritten.
            if (!RaveInstance.AssetManager.IsCheckedOut(rawPath, false))
                RaveInstance.AssetManager.GetLatest(rawPath, false);

            XDocument xDoc = XDocument.Load(rawPath);
            WaveSlotSizes sizes = new WaveSlotSizes(platform);

            foreach (var xelemSlot in xDoc.Descendants("Slot"))
            {
                var xelemName = xelemSlot.Element("Name");
                if (null == xelemName)
                {
                    throw new Exception("Failed to find Name element");
                }
                // Names are upper-cased so they line up with the upper-cased limit keys in
                // CheckWaveSlotLimits.
                var name = xelemName.Value.ToUpper();

                var xelemSize = xelemSlot.Element("Size");
                if (null == xelemSize)
                {
                    throw new Exception("Failed to find Size element");
                }
                UInt32 size;
                // The size comes from the Size element's value attribute, not from its text.
                if (!UInt32.TryParse(xelemSize.Attribute("value").Value, out size))
                {
                    throw new Exception(String.Concat("Failed to parse Size value: ", xelemSize.Value));
                }

                // A slot name that repeats in one file throws, because Dictionary.Add rejects
                // duplicate keys.
                sizes.Sizes.Add(name, size);
            }

            return sizes;
        }

        public Boolean CheckWaveSlotLimits(IList<WaveSlotSizes> sizesPreBuild, IList<WaveSlotSizes> sizesPostBuild)
        {
            StringBuilder errors = new StringBuilder();

            // Loop through each post-processed wave slot xml
            foreach (var s in sizesPostBuild)
            {
                String platform = s.Platform;

                // Find pre-built xml for the same platform
                var sizesPre = sizesPreBuild.FirstOrDefault(pre => pre.Platform == platform);
                // Every post-build platform needs a pre-build set; a missing one stops the whole
                // check.
                if (null == sizesPre)
                {
                    throw new Exception(String.Format("List A does not contain result set for platform {0} to compare against.", platform));
                }

                // Retrieve slot limits for specified platform
                if (!ProjectSettings.WaveSlotCheckerSettings.WaveSlotLimits.ContainsKey(platform))
                {
                    // Platforms with no configured limits are not checked.
                    continue;
                }

                var limits = ProjectSettings.WaveSlotCheckerSettings.WaveSlotLimits[platform];

                foreach (var item in s.Sizes)
                {
                    String desc = item.Key;
                    UInt32 sizePost = item.Value;

                    // A slot that did not exist before the build counts as size 0, so a new slot
                    // over its limit is reported.
                    UInt32 sizePre = 0;
                    if (sizesPre.Sizes.ContainsKey(desc))
                        sizePre = sizesPre.Sizes[desc];

                    // Look for matching limit
                    String substring = Regex.Replace(desc, @"\d*$", String.Empty).TrimEnd('_');
                    foreach (var limit in limits)
                    {
                        if (limit.Key.ToUpper() != substring)
                            continue;

                        // If build has increased the size then error
                        if (sizePre != sizePost && sizePost > limit.Value)
                        {
                            string error = String.Format("WARNING! Slot size has been exceeded (Slot: {0} Limit: {1} Size: {2})", desc, limit.Value, sizePost);
                            errors.AppendLine(error);
                        }

                        // Found the limit so there is no point carrying on with this item
                        break;
                    }
                }
            }

            // All violations are collected and shown in one message before false is returned.
            if (errors.Length > 0)
            {
                ErrorManager.HandleInfo(errors.ToString(), false);
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Holds one platform's slot sizes; the dictionary is created empty and filled by
    /// WaveSlotChecker.
    /// </summary>
    public class WaveSlotSizes
    {
        #region Name Accessor

        String m_nameField;
        public String Platform
        {
            get { return m_nameField; }
            private set { m_nameField = value; }
        }

        #endregion

        #region Values Accessor

        IDictionary<String, UInt32> m_valuesField;
        public IDictionary<String, UInt32> Sizes
        {
            get { return m_valuesField; }
            private set { m_valuesField = value; }
        }

        #endregion

        public WaveSlotSizes(String platform)
        {
            Platform = platform;
            Sizes = new Dictionary<String, UInt32>();
        }
    }
}
