/*
 * Builds a report of sound objects, reached from chosen fields of collision-related game objects,
 * whose Category is not COLLISIONS, and shows it as an HTML page. Init reads the report name and
 * fills the map from object type to the fields to check, and DisplayResults relies on that map.
 * DisplayResults first collects the referenced sounds into soundObjects. It then walks each
 * sound's reference tree to fill nonCollisionsCategorySounds, and finally writes that set to a
 * temp file and opens it in a report window.
 */
using System.Collections.Generic;
using System.Xml;
using System;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using Rave.Controls.Forms.Popups;
using Rave.Instance;
using Rave.ObjectBrowser.Infrastructure.Interfaces;
using Rave.Plugins.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Interfaces.ObjectBanks;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Types.Infrastructure.Structs;

namespace Solvitra.Rave.Reports.CollisionCategory
{
    public class CollisionCategory : IRAVEReportPlugin
    {
        /// <summary>
        /// The only accepted category; the comparison against it is case-sensitive, so "collisions"
        /// is flagged.
        /// </summary>
        private const string CollisionsCategory = "COLLISIONS";

        private string name;
        /// <summary>
        /// Keys are game object type names; values are the field names whose references count as
        /// sounds to check.
        /// </summary>
        private IDictionary<string, IList<string>> fieldDefNames;
        /// <summary>
        /// Pairs of a referenced sound and the field it came from; one sound may appear several
        /// times, once per referencing field.
        /// </summary>
        private IList<KeyValuePair<IObjectInstance, string>> soundObjects;
        /// <summary>
        /// Pair equality compares both object and field name, so an object appears once per
        /// distinct field name; nested objects carry a null field name.
        /// </summary>
        private HashSet<KeyValuePair<IObjectInstance, string>> nonCollisionsCategorySounds;

        public string GetName()
        {
            return name;
        }

        /// <summary>
        /// Only a child element named Name is read and any others are ignored; without one, name
        /// stays null and the output file becomes "_report.html".
        /// </summary>
        public bool Init(System.Xml.XmlNode settings)
        {
            foreach (XmlNode childNode in settings)
            {
                switch (childNode.Name)
                {
                    case "Name":
                        name = childNode.InnerText;
                        break;
                }
            }

            // Initialize the object type names and field names to check for sound objects
            fieldDefNames = new Dictionary<string, IList<string>>();
            fieldDefNames["TrailerAudioSettings"] = new List<string>();
            fieldDefNames["TrailerAudioSettings"].Add("BumpSound");
            fieldDefNames["CollisionMaterialSettings"] = new List<string>();
            fieldDefNames["CollisionMaterialSettings"].Add("HardImpact");
            fieldDefNames["CollisionMaterialSettings"].Add("SolidImpact");
            fieldDefNames["CollisionMaterialSettings"].Add("SoftImpact");
            fieldDefNames["CollisionMaterialSettings"].Add("ScrapeSound");
            fieldDefNames["CollisionMaterialSettings"].Add("BreakSound");
            fieldDefNames["ModelAudioCollisionSettings"] = new List<string>();
            fieldDefNames["ModelAudioCollisionSettings"].Add("BreakSound");
            fieldDefNames["ModelAudioCollisionSettings"].Add("UprootSound");
            fieldDefNames["ModelAudioCollisionSettings"].Add("EntityResonance");
            fieldDefNames["VehicleCollisionSettings"] = new List<string>();
            fieldDefNames["VehicleCollisionSettings"].Add("ImpactDebris");

            return true;
        }

        /// <summary>
        /// Displays the results of the report
        /// </summary>
        public void DisplayResults(IWaveBrowser waveBrowser, Dictionary<string, IObjectBrowser> browsers)
        {
            if (!InitSoundsList())
            {
                throw new Exception("Failed to initialize list of sound objects");
            }
            if (!InitInvalidCategoriesList())
            {
                throw new Exception("Failed to initialize list of invalid categories");
            }

            DisplayResults();
        }

        private bool InitSoundsList()
        {
            // Initialize list of sound references
            soundObjects = new List<KeyValuePair<IObjectInstance, string>>();
            // Only lookup tables whose Type is "gameobjects", in any letter case, are scanned;
            // sound objects are reached through references from these.
            IEnumerable<KeyValuePair<ObjectLookupId, Dictionary<string, IObjectInstance>>> gameObjectLookups = RaveInstance.ObjectLookupTables.Where(lookupTable => lookupTable.Key.Type.ToLower().Equals("gameobjects"));
            foreach (KeyValuePair<ObjectLookupId, Dictionary<string, IObjectInstance>> gameObjectLookup in gameObjectLookups)
            {
                IEnumerable<IObjectInstance> gameObjectInstances = gameObjectLookup.Value.Values;
                // Instances whose type is not a key of fieldDefNames are skipped, so the lookup on
                // the next line always finds a key.
                foreach (IObjectInstance instance in gameObjectInstances.Where(obj => fieldDefNames.ContainsKey(obj.TypeName)))
                {
                    IList<string> soundFields = fieldDefNames[instance.TypeName];
                    foreach (ObjectRef reference in instance.References)
                    {
                        IObjectInstance refInstance = reference.ObjectInstance;
                        // A reference is kept when it resolves, is not NULL_SOUND in any case, and
                        // its node name is one of the type's fields; e.g.
                        // CollisionMaterialSettings under ScrapeSound is kept, under another field
                        // it is not.
                        if (refInstance != null
                          && refInstance.Name.ToUpper() != "NULL_SOUND"   // Let's skip the NULL_SOUND references - we don't care about these, probably filtered at run-time
                          && soundFields.Contains(reference.Node.Name))
                        {
                            soundObjects.Add(new KeyValuePair<IObjectInstance, string>(refInstance, reference.Node.Name));
                        }
                    }
                }                
            }
            return true;
        }

        private bool InitInvalidCategoriesList()
        {
            nonCollisionsCategorySounds = new HashSet<KeyValuePair<IObjectInstance, string>>();

            foreach (KeyValuePair<IObjectInstance, string> soundObjKvp in soundObjects)
            {
                IObjectInstance soundObj = soundObjKvp.Key;
                string fieldName = soundObjKvp.Value;
                // Top-level sounds pass true so that an empty category is flagged for them.
                if (!InitInvalidCategoriesListHelper(soundObj, true, fieldName))
                {
                    return false;
                }
            }

            return true;
        }

        private bool InitInvalidCategoriesListHelper(IObjectInstance objectInstance, bool topInstance = false, string fieldName = null)
        {
            // Without a Category element the object itself is never flagged, even at top level,
            // but its references are still walked.
            XmlNode categoryNode = objectInstance.Node.SelectSingleNode("Category");
            if (null != categoryNode)
            {
                string category = categoryNode.InnerText;
                // && binds tighter than ||: a top-level object is flagged when its category is
                // empty or differs from COLLISIONS, a nested one only when non-empty and
                // different; e.g. "" flags at top level only, "FOLEY" flags at both.
                if ((topInstance && string.IsNullOrEmpty(category)) || !string.IsNullOrEmpty(category) && category != CollisionsCategory)
                {
                    nonCollisionsCategorySounds.Add(new KeyValuePair<IObjectInstance, string>(objectInstance, fieldName));
                }
            }

            foreach (ObjectRef reference in objectInstance.References)
            {
                IObjectInstance refInstance = reference.ObjectInstance;
                if (null == refInstance)
                    continue;
                // Nested objects use the defaults, so they count as non-top-level and are stored
                // with a null field name.
                if (!InitInvalidCategoriesListHelper(refInstance))
                {
                    return false;
                }
            }

            return true;
        }

        private void DisplayResults()
        {
            // One file per report name in the temp folder; FileMode.Create overwrites the file
            // from an earlier run.
            string filename = Path.Combine(Path.GetTempPath(), name + "_report.html");
            FileStream fs = new FileStream(filename, FileMode.Create);
            StreamWriter writer = new StreamWriter(fs);
            writer.WriteLine("<html><head><title>Game Object Category Report</title></head><body>");
            writer.WriteLine("<h2>Objects with non-COLLISIONS category</h2>");
            if (!nonCollisionsCategorySounds.Any())
            {
                writer.WriteLine("<p>None</p>");
            }
            else
            {
                writer.WriteLine("<table>");
                writer.WriteLine("<tr>");
                writer.WriteLine("<th>Object Name</th>");
                writer.WriteLine("<th>Bank Name</th>");
                writer.WriteLine("<th>Object Type</th>");
                writer.WriteLine("<th>Category</th>");
                writer.WriteLine("<th>Field Name</th>");
                writer.WriteLine("</tr>");
                foreach (KeyValuePair<IObjectInstance, string> kvp in nonCollisionsCategorySounds)
                {
                    IObjectInstance objInst = kvp.Key;
                    string fieldName = kvp.Value;
                    // Category is read again from the node; if the element is missing the cell
                    // stays empty.
                    XmlNode categoryNode = objInst.Node.SelectSingleNode("Category");
                    string category = string.Empty;
                    if (null != categoryNode)
                    {
                        category = categoryNode.InnerText;
                    }
                    writer.WriteLine("<tr>");
                    writer.WriteLine("<td>" + objInst.Name + "</td>");
                    // The cast throws InvalidCastException if the bank does not implement
                    // IXmlBank.
                    writer.WriteLine("<td>" + ((IXmlBank)objInst.Bank).Name + "</td>");
                    writer.WriteLine("<td>" + objInst.TypeName + "</td>");
                    writer.WriteLine("<td>" + category + "</td>");
                    // Objects found below the top level carry a null field name and get an empty
                    // cell.
                    writer.WriteLine("<td>" + (fieldName ?? string.Empty) + "</td>");
                    writer.WriteLine("</tr>");
                }
                writer.WriteLine("</table>");
            }
            writer.WriteLine("</body></html>");
            // Closing the writer flushes its buffered text before the stream is closed.
            writer.Close();
            fs.Close();

            // The window loads the file by path, so the file must be fully written and closed
            // first.
            frmReport report = new frmReport(name + " Report");
            report.SetURL(filename);
            report.Show();
        }
    }
}
