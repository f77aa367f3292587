using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;
using Solvitra.AssetManager.Interfaces;
using Solvitra.AssetManager.Main;
using Solvitra.AssetManager.Infrastructure.Enums;
using Rave.Plugins.Infrastructure.Interfaces;
using Rave.WaveBrowser.Infrastructure.Interfaces;
using Rave.ObjectBrowser.Infrastructure.Interfaces;
using Rave.Controls.Forms.Popups;

//
//Ped Unused Assets Report
//

//When initialized, this report takes a path to the the peds.meta file
//as well as paths to all of the core gameobjects xml files.
//When the report is executed, it looks for PVGs and PedRaceToPvgs defined
//in the game's objects xml data, any voices referenced by those PVGs that
//are defined in the specified built waves packs,the PVGs and PedRaceToPvgs 
//referenced in the peds.meta file, and the voices referenced by those PVGs.

//It then compares the defined PVGs and PedRaceToPvgs to those referenced in the ped.meta
//file and also compares the defined PVGs to those referenced by a PedRaceToPvg.
//It then compares the defined voices to those referenced by a PVG.
namespace Solvitra.Rave.Reports.PedUnusedAssets
{
    public class PedUnusedAssets : IRAVEReportPlugin
    {
        private string name;                                 //The name of this plugin
        private string gameObjectsDepotPath;                 //Depot path to the core gameobjects xml files
        private string pedGameDataDepotPath;                 //Depot path to the peds.meta file
        private string builtWavesDepotPath;                  //Depot path to builtwaves
        private string builtWavesLocalPath;                  //Local path to builtwaves (can be cached when the plugin is loaded)
        private string builtWavesPackListFileName;           //Pack list file name
        private HashSet<string> builtWavesSkipPacks;         //Packs to be skipped (because, for example, they don't affect the waves game)
        private IAssetManager assetManager;                  //Asset manager to use to get latest versions of data
        private HashSet<string> builtWavesPackFileNames;     //Names of all of the built wave pack files
        private HashSet<string> pvgs;                        //All of the PVGs that are defined in the objects xml files
        private HashSet<string> pedRaceToPedPvgs;            //All of the PedRaceToPvgs that are defined in the objects xml files
        private HashSet<string> voices;                      //All of the voices that are defined in built waves pack files
        private HashSet<string> pvgsReferencedByPeds;        //All of the PVGs defined explicitly in the peds.meta file
        private HashSet<string> pedRaceToPvgsReferencedByPeds;//All of the PedRaceToPVGs defined explicitly in the peds.meta file
        private HashSet<string> voicesReferencedByPvgs;      //All of the voices referenced inside of PVGs in the object xml files
        private HashSet<string> pvgsReferencedByPedRaceToPvgs;//All of the PVGs referenced inside of PedRaceToPVGs in the object xml files

        //
        //IRAVEPlugin interface 
        //

        /// <summary>
        /// Gets the name of this plugin
        /// </summary>
        /// <returns>The name of this plugin</returns>
        public string GetName()
        {
            return name;
        }
        
        /// <summary>
        /// Initializes this plugin
        /// </summary>
        /// <param name="settings">XML settings specific to this plugin instance</param>
        /// <returns>True on success, otherwise false</returns>
        public bool Init(XmlNode settings)
        {
            // The skip set is created before the settings loop because "Skip" entries are added to
            // it while the loop runs. Entries are lowercased for the prefix match in
            // LoadVoiceData.
            builtWavesSkipPacks = new HashSet<string>();                   //Initialize our skip packs hash set

            //Iterate over the settings from the plugins.xml file
            foreach (XmlNode pluginSetting in settings)
            {
                switch (pluginSetting.Name)
                {
                    case "Name": name = pluginSetting.InnerText; break; //The name of the report

                    //All of the required properties for this instance of the report
                    case "GameObjectsDepotPath": gameObjectsDepotPath = pluginSetting.InnerText; break;  
                    case "PedGameDataDepotPath": pedGameDataDepotPath = pluginSetting.InnerText; break;
                    case "BuiltWaves":
                        foreach (XmlNode childNode in pluginSetting.ChildNodes)
                        {
                            switch (childNode.Name)
                            {
                                case "DepotPath": builtWavesDepotPath = childNode.InnerText; break;   //The built waves depot path
                                case "PackListFileName": builtWavesPackListFileName = childNode.InnerText; break;   //The pack list file name
                                // Any number of Skip children may appear, and duplicates collapse
                                // in the set.
                                case "Skip": builtWavesSkipPacks.Add(childNode.InnerText.ToLower()); break;   //Skip specific built wave packs
                            }
                        }
                        break;
                }
            }

            //Validate required settings
            if (!string.IsNullOrEmpty(name) == false)
            {
                throw new Exception("Report name required");
            }

            if (!string.IsNullOrEmpty(gameObjectsDepotPath) == false)
            {
                throw new Exception("Game object depot path required");
            }

            if (!string.IsNullOrEmpty(pedGameDataDepotPath) == false)
            {
                throw new Exception("Ped game data depot path required");
            }

            if (!string.IsNullOrEmpty(builtWavesDepotPath) == false)
            {
                throw new Exception("Built waves depot path required");
            }

            //Get an instance of the asset manager
            assetManager = AssetManagerFactory.GetInstance(AssetManagerType.Perforce);
            // Init either returns true or throws. It never returns false.
            if (null == assetManager)
            {
                throw new Exception("Failed to get instance of Perforce asset manager");
            }

            return true;
        }

        //
        //IRAVEReportPlugin interface
        //

        /// <summary>
        /// Displays the results of this report
        /// </summary>
        /// <param name="waveBrowser">The wave browser instance requesting the report</param>
        /// <param name="browsers">The object browser instances requesting the report</param>
        public void DisplayResults(IWaveBrowser waveBrowser, Dictionary<string, IObjectBrowser> browsers)
        {
            //Get the latest version of the required data
            bool success = GetLatestData();
            // GetLatestData throws for a failed ped data sync itself, but it returns false for the
            // objects and built waves syncs, and those failures end up here.
            if (!success)
            {
                throw new Exception("Failed to get latest data required to generate report");
            }

            // Order matters here. LoadVoiceData reads builtWavesPackFileNames, so
            // LoadPackListNames must run before it. All four loaders replace their sets on each
            // run, so running the report again does not carry over results from an earlier run.
            LoadPedGameData();
            LoadPackListNames();
            LoadVoiceData();

            success = LoadGameObjectDoc();
            if (!success)
            {
                throw new Exception("Failed to initialize game object XDocument");
            }

            DisplayResults();
        }

        /// <summary>
        /// Gets the latest version of all data required to execute this report
        /// </summary>
        /// <returns>True if all required data was obtained, otherwise false</returns>
        private bool GetLatestData()
        {                        
            //Get the latest ped game data
            bool success = assetManager.GetLatest(pedGameDataDepotPath, false);
            if (false == success)
            {
                throw new Exception("Failed to get latest ped game data: " + pedGameDataDepotPath);
            }

            //Get the latest object data

            //We want to get everything in this directory - all descendants
            string objectDepotPath = gameObjectsDepotPath;
            if (false == objectDepotPath.EndsWith("/"))
            {
                objectDepotPath += "/";
            }
            // Appending "..." asks the asset manager for every descendant file. For example,
            // "//depot/objects" becomes "//depot/objects/...". The slash check avoids writing "//"
            // when the setting already ends with one.
            objectDepotPath += "...";

            //Get the latest game object data
            success = assetManager.GetLatest(objectDepotPath, false);
            if (false == success)
            {
                return false;
            }

            //Get the latest builtwaves data

            //Again, we want to get everything in this directory - all descendants
            string builtWavesWithAllFilesPath = builtWavesDepotPath;
            if (false == builtWavesWithAllFilesPath.EndsWith("/"))
            {
                builtWavesWithAllFilesPath += "/";
            }
            // The same descendant pattern is used for built waves, so every pack file that the
            // pack list names is present locally before LoadVoiceData opens it.
            builtWavesWithAllFilesPath += "...";

            //Get the latest built wave data
            success = assetManager.GetLatest(builtWavesWithAllFilesPath, false);
            if (false == success)
            {
                return false;
            }

            // This local path is the base for the pack list and every pack file. It has to be set
            // before LoadPackListNames and LoadVoiceData run.
            builtWavesLocalPath = assetManager.GetLocalPath(builtWavesDepotPath);

            return true;
        }

        /// <summary>
        /// Loads all of the PVGs, PedRaceToPVGs
        /// and explicit PVG, PVG-RaceToPVG referencing
        /// peds from the local ped.meta file
        /// </summary>
        private void LoadPedGameData()
        {
            //Reset our references
            pvgsReferencedByPeds = new HashSet<string>();                  
            pedRaceToPvgsReferencedByPeds = new HashSet<string>();

            //Get the local path for the ped.meta file
            string localPedGameDataPath = assetManager.GetLocalPath(pedGameDataDepotPath);
            // Without a local path the peds.meta file cannot be loaded, so the report stops here.
            if (string.IsNullOrEmpty(localPedGameDataPath))
            {
                throw new Exception("Failed to get local path for game file: " + pedGameDataDepotPath);
            }

            //Load the peds.meta XML file
            XDocument xDoc = XDocument.Load(localPedGameDataPath);

            //Get the CPedModelInfo__InitDataList element
            XElement initDataListElement = xDoc.Element("CPedModelInfo__InitDataList");

            //Get the InitDatas element
            XElement initDatasElement = initDataListElement.Element("InitDatas");

            //Get all of the initdata items
            IEnumerable<XElement> initDataItems = initDatasElement.Elements("Item");
            foreach (XElement item in initDataItems)
            {
                //Get the PedVoiceGroup (PVG) element
                XElement pvgElement = item.Element("PedVoiceGroup");

                // Items without a PedVoiceGroup are skipped, so peds with no voice group
                // contribute nothing.
                if (null == pvgElement)
                {
                    continue;
                }               

                //Store the lowercase name of the element
                string name = pvgElement.Value.ToLower();
                // A value ending in "_r2pvg" is filed only as a PedRaceToPVG reference and never
                // as a PVG, so a real PVG whose name ends that way would be counted as a missing
                // PedRaceToPVG.
                if (true == name.EndsWith("_r2pvg"))
                {                    
                    pedRaceToPvgsReferencedByPeds.Add(name);   //Store valid PedRaceToPVG
                    continue;
                }

                pvgsReferencedByPeds.Add(name);                //Store the explicit PVG reference   
            }     
        }      

        /// <summary>
        /// Loads the packlist.xml file to get all of the referenced built wave file names.
        /// Used to find out which built wave files are actually being used, as part of this
        /// project there are many voice packs that are no longer used.
        /// </summary>
        private void LoadPackListNames()
        {
            //reset our built wave pack files list
            builtWavesPackFileNames = new HashSet<string>();

            //Build the local path location
            string localPackListFilePath = System.IO.Path.Combine(builtWavesLocalPath, builtWavesPackListFileName);

            //Make sure the file exists
            if (false == File.Exists(localPackListFilePath))
            {
                throw new Exception("Failed to find built waves pack list file: " + localPackListFilePath);
            }

            //Load the xml
            XDocument xDoc = XDocument.Load(localPackListFilePath);

            //iterate over the built wave pack file elements in the file and cache their value
            foreach(XElement packFileElement in xDoc.Descendants("PackFile"))
            {
                // Pack file names are kept exactly as written in the list. They are used as
                // relative paths under the built waves local folder.
                builtWavesPackFileNames.Add(packFileElement.Value);
            }
        }

        /// <summary>
        /// Loads all of the tagunities with name="voice" in the built wave pack files
        /// specified in our packlist file, avoiding built wave files that we're specifying
        /// to skip.
        /// </summary>
        private void LoadVoiceData()
        {
            //Reset our container
            voices = new HashSet<string>();

            //Build the full local path to packfiles in our packlist file and cache the tagunity values (name is always voice in these locations)            
            foreach (string packFile in builtWavesPackFileNames)
            {
                // Each skip entry is matched as a lowercase prefix of the pack file name, so a
                // "Skip" value of "foo" also skips "foobar.xml". Skip values are lowercased in
                // Init, and the pack name is lowercased here, so the match ignores case on both
                // sides.
                if (true == builtWavesSkipPacks.Any(packFile.ToLower().StartsWith))
                {
                    continue;
                }
                string localPackFilePath = System.IO.Path.Combine(builtWavesLocalPath, packFile);
                // A listed pack file that is missing locally makes XDocument.Load throw, which
                // aborts the whole report.
                XDocument xDoc = XDocument.Load(localPackFilePath);
                foreach (XElement tagElement in xDoc.Descendants("Tag"))
                {
                    XAttribute nameAttrib = tagElement.Attribute("name");
                    // Only Tag elements whose name attribute is "voice", in any case, contribute.
                    // A tag that lacks a value attribute is ignored.
                    if(null != nameAttrib && true == nameAttrib.Value.ToLower().Equals("voice"))
                    {
                        XAttribute valueAttrib = tagElement.Attribute("value");
                        if(null != valueAttrib)
                        { 
                            voices.Add(valueAttrib.Value.ToLower());
                        }
                    }
                }
            }                          
        }

        /// <summary>
        /// Loads all of the PVGs and PedRaceToPVGs defined in the objects xml files and
        /// the already loaded internally referencing PVG voice tags
        /// </summary>
        /// <returns>True on success, otherwise false</returns>
        private bool LoadGameObjectDoc()
        {
            //Reset our references
            pvgs = new HashSet<string>();                                  //All of the PVGs that are defined in the objects xml files
            pedRaceToPedPvgs = new HashSet<string>();                      //All of the PedRaceToPvgs that are defined in the objects xml files            
            voicesReferencedByPvgs = new HashSet<string>();                //All of the voices referenced inside of PVGs in the object xml files
            pvgsReferencedByPedRaceToPvgs = new HashSet<string>();         //All of the PVGs referenced inside of PedRaceToPVGs in the object xml files

            //Get the local path to the game objects, all of which we need to parse
            string localPath = assetManager.GetLocalPath(gameObjectsDepotPath);            
            
            //Find all of our object xml files
            string[] files = Directory.GetFiles(localPath, "*.xml", SearchOption.AllDirectories);

            //Iterate over all of the files
            foreach (string file in files)
            {                
                //Load our xml file
                XDocument xDoc = XDocument.Load(file);

                //Get the base objects element
                XElement objectsElement = xDoc.Element("Objects");
                if (null == objectsElement)
                {
                    // A single file without a root "Objects" element stops the whole load, and
                    // DisplayResults then throws. Files read before it have already filled the
                    // sets, but those partial sets are not reported.
                    return false;
                }

                //Read all of the PedVoiceGroups in this file
                foreach (XElement pvgsElement in objectsElement.Descendants("PedVoiceGroups"))
                {
                    XAttribute nameAttrib = pvgsElement.Attribute("name");

                    // A PedVoiceGroups element without a name is not recorded as defined, but the
                    // voices inside it are still counted as referenced.
                    if (null != nameAttrib)
                    {
                        //Store the lowercase name of the element
                        pvgs.Add(nameAttrib.Value.ToLower());
                    }
                    
                    //Read all of the internal referenced voice tags
                    foreach (XElement voiceElement in pvgsElement.Descendants("VoiceName"))
                    {
                        // Voice names are taken from any depth under a PedVoiceGroups element, not
                        // only from its direct children.
                        voicesReferencedByPvgs.Add(voiceElement.Value.ToLower());
                    }                 
                }

                //Read all of the PedRaceToPVGs in this file
                foreach (XElement prtpvgElement in objectsElement.Descendants("PedRaceToPVG"))
                {
                    XAttribute nameAttrib = prtpvgElement.Attribute("name");

                    // In the same way, a PedRaceToPVG without a name still contributes its PVG
                    // references.
                    if (null != nameAttrib)
                    {
                        //Store the lowercase name of the element
                        pedRaceToPedPvgs.Add(nameAttrib.Value.ToLower());
                    }
                    
                    //Read all of the internal PVGs that are referenced
                    foreach (XElement childElement in prtpvgElement.Elements())
                    {
                        // Every direct child of a PedRaceToPVG counts as a PVG reference, whatever
                        // the child's tag is, so any non-PVG child value also ends up in the
                        // invalid-reference section.
                        pvgsReferencedByPedRaceToPvgs.Add(childElement.Value.ToLower());
                    }                  
                }
            }
            return true;
        }

        /// <summary>
        /// Displays the results of this report in a frmReport popup that simply renders an html window
        /// </summary>
        private void DisplayResults()
        {
            //Build the full path and name of our file
            string fullPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), name + "_report.html");

            //Open the file
            FileStream fs = new FileStream(fullPath, FileMode.Create);
            StreamWriter w = new StreamWriter(fs);

            //Write the plugin html start
            w.WriteLine("<html><head><title>Ped Unused Assets</title></head><body>");
            
            //Write our totals section
            w.WriteLine("<h3>Totals</h3>");
            w.WriteLine("<ul>");
            w.WriteLine("<li>Total Voices: " + voices.Count + "</li>");
            w.WriteLine("<li>Total PVGs: " + pvgs.Count + "</li>");            
            w.WriteLine("<li>Total PedRaceToPVGs: " + pedRaceToPedPvgs.Count + "</li>");            
            w.WriteLine("<li>Total PVGs referenced in peds.meta: " + pvgsReferencedByPeds.Count + "</li>");
            w.WriteLine("<li>Total PedRaceToPVGs referenced in peds.meta: " + pedRaceToPvgsReferencedByPeds.Count + "</li>");
            w.WriteLine("</ul>");
            
            //Write out the voices that are not referenced by any PVGs in the game data

            //Get the difference between the voices found in the packfiles and the voices that are referenced by a PVG
            var difference = voices.Except(voicesReferencedByPvgs);
            //Write out the unreferenced voices to the report file
            w.WriteLine("<h3>Unreferenced Voices</h3>");
            w.WriteLine("<p><b>Definition: Any voices that are not referenced by a PVG.</b></p>");
            List<string> uniqueVoices = difference.ToList();
            uniqueVoices.Sort();
            if (!difference.Any())
            {
                w.WriteLine("<p>None</p>");
            }
            else
            {
                w.WriteLine("<p>Count: " + uniqueVoices.Count + "</p>");
                w.WriteLine("<ul>");
                foreach (var i in uniqueVoices)
                {
                    w.WriteLine("<li>" + i + "</li>");
                }
                w.WriteLine("</ul>");
            }            

            //Write out the PVG voice referencers that aren't in the voice data

            //Get the difference between the voices referenced by PVGs and the voices found in the built wave packfiles
            difference = voicesReferencedByPvgs.Except(voices);
            //Write out the invalid voice references to the report file
            w.WriteLine("<h3>Invalid PVG Voice Referencers</h3>");
            w.WriteLine("<p><b>Definition: Any voices that are referenced by a PVG, but where the voice doesn't exist.</b></p>");
            uniqueVoices = difference.ToList();
            uniqueVoices.Sort();
            if (!difference.Any())
            {
                w.WriteLine("<p>None</p>");
            }
            else
            {
                w.WriteLine("<p>Count: " + uniqueVoices.Count + "</p>");
                w.WriteLine("<ul>");
                foreach (var i in uniqueVoices)
                {
                    w.WriteLine("<li>" + i + "</li>");
                }
                w.WriteLine("</ul>");
            }

            //Write out the PVGs that are neither referenced by a PedRaceToPVG nor directly in the peds.meta file

            //Get the difference between the PVGs found in the objects files and the PVGs referenced in the PedRaceToPVG tags or peds.meta
            difference = pvgs.Except(pvgsReferencedByPedRaceToPvgs).Except(pvgsReferencedByPeds);
            //Write out the unreferenced PVGs
            w.WriteLine("<h3>Unreferenced PVGs</h3>");
            w.WriteLine("<p><b>Definition: Any PVGs that are not referenced by a PedRaceToPVG (unless referenced directly by peds.meta).</b></p>");
            List<string> uniquePVGs = difference.ToList();
            uniquePVGs.Sort();
            if (!difference.Any())
            {
                w.WriteLine("<p>None</p>");
            }
            else
            {
                w.WriteLine("<p>Count: " + uniquePVGs.Count + "</p>");
                w.WriteLine("<ul>");
                foreach (var i in uniquePVGs)
                {
                    w.WriteLine("<li>" + i + "</li>");
                }
                w.WriteLine("</ul>");
            }

            //Write out the PVGs that are invalidly referenced in a PedRaceToPVG from the objects files

            //Get the difference between the PVGs referenced in the PedRaceToPVG tags and the PVGs found in the objects files
            difference = pvgsReferencedByPedRaceToPvgs.Except(pvgs);
            //Write out the invalid PVG references
            w.WriteLine("<h3>Invalid PedRaceToPVG PVG Referencers</h3>");
            w.WriteLine("<p><b>Definition: Any PVGs that are referenced by a PedRaceToPVG, but where the PVG doesn't exist.</b></p>");
            uniquePVGs = difference.ToList();
            uniquePVGs.Sort();
            if (!difference.Any())
            {
                w.WriteLine("<p>None</p>");
            }
            else
            {
                w.WriteLine("<p>Count: " + uniquePVGs.Count + "</p>");
                w.WriteLine("<ul>");
                foreach (var i in uniquePVGs)
                {
                    w.WriteLine("<li>" + i + "</li>");
                }
                w.WriteLine("</ul>");
            }

            //Write out the PedRaceToPVGs that are not referenced in the peds.meta file

            //Get the difference between the PedRaceToPVG tags found in the objects file and those that are referenced in the ped.meta file
            difference = pedRaceToPedPvgs.Except(pedRaceToPvgsReferencedByPeds);
            //Write out the unreferenced PedRaceToPVGs
            w.WriteLine("<h3>Unreferenced PedRaceToPVGs</h3>");
            w.WriteLine("<p><b>Definition: Any PedRaceToPVGs not referenced anywhere in peds.meta.</b></p>");
            List<string> uniquePRTPVGs = difference.ToList();
            uniquePRTPVGs.Sort();
            if (!difference.Any())
            {
                w.WriteLine("<p>None</p>");
            }
            else
            {
                w.WriteLine("<p>Count: " + uniquePRTPVGs.Count + "</p>");
                w.WriteLine("<ul>");
                foreach (var i in uniquePRTPVGs)
                {
                    w.WriteLine("<li>" + i + "</li>");
                }
                w.WriteLine("</ul>");
            }            

            //Write out the PVGs that are explicitly referenced in the peds.meta file but don't exist in any objects files

            //Get the difference between the PVGs referenced in peds.meta and those found in the objects files
            difference = pvgsReferencedByPeds.Except(pvgs);
            //Write out the invalid PVG references
            w.WriteLine("<h3>Invalid PVG Referencers</h3>");
            w.WriteLine("<p><b>Definition: Any PVGs that are referenced in peds.meta, but where the PVG doesn't exist.</b></p>");
            uniquePVGs = difference.ToList();
            uniquePVGs.Sort();
            if (!difference.Any())
            {
                w.WriteLine("<p>None</p>");
            }
            else
            {
                w.WriteLine("<p>Count: " + uniquePVGs.Count + "</p>");
                w.WriteLine("<ul>");
                foreach (var i in uniquePVGs)
                {
                    w.WriteLine("<li>" + i + "</li>");
                }
                w.WriteLine("</ul>");
            }

            //Write out the PedRaceToPVGs that are explicitly referenced in the peds.meta file but don't exist in any objects files

            //Get the difference between the PedRaceToPVGs referenced in peds.meta and those found in the objects files
            difference = pedRaceToPvgsReferencedByPeds.Except(pedRaceToPedPvgs);
            //Write out the invalid PedRaceToPVG references
            w.WriteLine("<h3>Invalid PedRaceToPVG Referencers</h3>");
            w.WriteLine("<p><b>Definition: Any PedRaceToPVGs that are referenced in peds.meta, but where the PedRaceToPVG doesn't exist.</b></p>");
            uniquePRTPVGs = difference.ToList();
            uniquePRTPVGs.Sort();
            if (!difference.Any())
            {
                w.WriteLine("<p>None</p>");
            }
            else
            {
                w.WriteLine("<p>Count: " + uniquePRTPVGs.Count + "</p>");
                w.WriteLine("<ul>");
                foreach (var i in uniquePRTPVGs)
                {
                    w.WriteLine("<li>" + i + "</li>");
                }
                w.WriteLine("</ul>");
            }            
            
            //Close out the plugins html
            w.WriteLine("</body></html>");
            // Closing the writer flushes the buffered HTML before the popup reads the file.
            w.Close();

            //Close the filestream
            fs.Close();

            //Create and use a new report form
            frmReport report = new frmReport(name + " Report");
            // The popup renders the HTML file from disk, so the file must be fully written and
            // closed before this call.
            report.SetURL(fullPath);
            report.Show();      
        }
    }
}
