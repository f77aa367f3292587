using System;
using System.IO;
using System.Xml.Linq;
using System.Collections.Generic;
using System.Linq;
using Rave.Instance;
using Rave.Types.Infrastructure;
using Rave.Utils;
using Rave.WaveBrowser.Infrastructure.Interfaces;

namespace Rave.WaveBrowser.WaveBrowser
{
    public class PendingWavesMetadataStore : MetadataStore
    {
        private string packFilePath;

        public PendingWavesMetadataStore(IWaveBrowser waveBrowser, string packFile):base(waveBrowser)
        {
            packFilePath = packFile;
            // The constructor ignores the result, so a failed load leaves Document as the base
            // class set it.
            ReloadXml();
        }

        public bool ReloadXml()
        {
            try
            {
                if (File.Exists(packFilePath))
                {
                    this.Document = XDocument.Load(packFilePath);
                }
                else
                {
                    // A missing file is not an error; it starts an empty record with a
                    // PendingWaves root.
                    this.Document = new XDocument(new XElement("PendingWaves"));
                }

                return true;
            }
            catch
            {
            }

            // Any load failure, such as malformed XML, leaves Document unchanged and is reported
            // only through this return value.
            return false;
        }

        public string getLoadedXmlPath()
        {
            return packFilePath;
        }
        
        public bool SaveXml()
        {
            try
            {
                var assetManager = RaveInstance.AssetManager;

                // Saves only if the file is a checked-out asset or is marked for add; otherwise
                // nothing is written and true is still returned.
                if (assetManager.ExistsAsAsset(packFilePath, false) && assetManager.IsCheckedOut(packFilePath, false) || assetManager.IsMarkedForAdd(packFilePath))
                {
                    this.Document.Save(packFilePath);
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Combine our metadata store with another one and remove any banks and data elements that have no
        /// add or delete information after the combine
        /// </summary>
        /// <param name="store"></param>
        /// <param name="builtWavesMetadataStore">metadata store containing built wave info used to see if pending waves banks will now be empty</param>
        public void Combine(MetadataStore store, MetadataStore builtWavesMetadataStore)
        {
            base.Combine(store);

            // Stripping runs before RemoveEmptyBanks so elements with neither an operation nor
            // children are gone before banks are judged.
            this.StripEmptyElements(Document.Root);

            // Remove any banks that will be empty after this build
            RemoveEmptyBanks(builtWavesMetadataStore);
        }

        /// <summary>
        /// Strip away any elements that have no 'operation' attribute and no child elements
        /// </summary>
        /// <param name="parent"></param>
        private void StripEmptyElements(XElement parent)
        {
            List<XElement> elementsToRemove = new List<XElement>();

            foreach (XElement element in parent.Elements())
            {
                // Children are stripped first, so a parent whose only children were empty becomes
                // childless and is removed in the same pass. Removal is deferred so the Elements
                // enumeration is not changed mid-loop.
                StripEmptyElements(element);

                if ( !element.Elements().Any() && null == element.Attribute("operation") )
                {
                    elementsToRemove.Add(element);
                }
            }

            foreach (XElement element in elementsToRemove)
            {
                element.Remove();
            }
        }

        /// <summary>
        /// Remove empty bank and parent nodes of banks from the xml. 
        /// </summary>
        private void RemoveEmptyBanks(MetadataStore builtWavesMetadataStore)
        {
            // Get a ref to the built waves doc so we can know if any banks will be empty after the build
            XDocument builtWavesDocumentRef = builtWavesMetadataStore.Document;

            List<XElement> banksToRemove = new List<XElement>();

            // Go through all banks of the pending waves doc
            foreach (XElement pendingWavesBank in Document.Root.Descendants("Bank"))
            {
                // Cache top parent pack node of this bank to aid with finding the right bank
                // below from the built waves doc
                XElement parentPackNode = pendingWavesBank.Ancestors("Pack").First();
                // Assumes each pending bank sits inside a Pack that has a name attribute;
                // otherwise First or Value throws.
                string packName = parentPackNode.Attribute("name").Value;

                // Retrieve the bank with the same name as this bank, within this pack, from the built waves doc
                IEnumerable<XElement> filterResults = builtWavesDocumentRef.Root.
                Descendants("Bank").Where(bank => bank.Attribute("name").Value == pendingWavesBank.Attribute("name").Value).
                Where(bank => bank.Ancestors("Pack"). // Filter on pack 
                                Any(pack => pack.Attribute("name") != null &&
                                            pack.Attribute("name").Value == packName));

                // Should be only 1 or 0 potential matching banks
                if (filterResults.Count() > 1)
                {
                    // Two or more banks with this name under one pack make the match ambiguous, so
                    // the whole combine stops rather than guess which built bank to compare.
                    throw new Exception(string.Format("Failed to locate bank in built waves; {0} matching banks found", filterResults.Count()));
                }

                XElement builtWavesBank = filterResults.FirstOrDefault();
                
                // No matching bank from built waves means the pending waves bank is completely new and will get rebuilt
                // so remove it from the pending waves bank doc if it will be emptied by the build
                if ( builtWavesBank == null )
                {
                    if (BankIsEmpty(pendingWavesBank))
                    {
                        // Bank is empty, we know why: because the waves for this pending branch doc must be new and 
                        // must all be rebuilt. Remove it next
                        banksToRemove.Add(pendingWavesBank);
                    }
                }
                else
                {
                    if (WillBankBeEmptyAfterBuild(pendingWavesBank, builtWavesBank))
                    {
                        // SUBTLE: If the built bank already has items with remove operations, then the bank will be empty, 
                        // but we don't actually want to remove it because the remove entire pack/bank operation needs to be signalled
                        // so the build knows to delete the whole sound bank
                        pendingWavesBank.SetAttributeValue("operation", "remove");
                    }
                }
            }

            // Remove banks from the document
            foreach (XElement bank in banksToRemove)
            {
                // Keep a ref to this up the chain because we might want to run over it if it is now empty
                XElement upChainElement = bank.Parent;
                bank.Remove();

                // 'Clean up' empty packs up the chain. We've removed the bank so maybe there are now empty packs. Remove them
                while (upChainElement != null && !upChainElement.HasElements && upChainElement != Document.Root)
                {
                    XElement emptyElement = upChainElement;
                    // The parent must be read before Remove, because a removed element no longer
                    // has a parent to climb to.
                    upChainElement = upChainElement.Parent;
                    emptyElement.Remove();
                }
            }
        }

        /// <summary>
        /// Determine whether a pending waves bank will empty after the pending waves are built
        /// </summary>
        /// <param name="pendingWavesBank"></param>
        /// <param name="builtWavesBank"></param>
        /// <returns></returns>
        private static bool WillBankBeEmptyAfterBuild(XElement pendingWavesBank, XElement builtWavesBank)
        {
            try
            {
                // Look for any pending add operations
                int numberOfPendingAdds = pendingWavesBank.Descendants("Wave").
                    Where(wave => wave.Attribute("operation") != null &&
                                    wave.Attribute("operation").Value == "add").Count();

                int numberOfPendingRemoves = pendingWavesBank.Descendants("Wave").
                    Where(wave => wave.Attribute("operation") != null &&
                                    wave.Attribute("operation").Value == "remove").Count();

                // Any pending add keeps the bank alive, and a bank with no removes and no adds is
                // not being emptied, so both must hold before the built count matters.
                if (numberOfPendingAdds == 0 && numberOfPendingRemoves > 0)
                {
                    // Phew...made it past the first filter. Now ensure that the number of waves in the built bank matches
                    // the number of removes pending. Otherwise, the bank will not really be empty and the pak needs to be rebuilt
                    // in order to facilitate those extra removes
                    int numberOfBuiltWavesInBank = builtWavesBank.Descendants("Wave").Count();
                    // Counts all Wave descendants of the built bank, so with 3 built waves and 3
                    // pending removes the bank empties (true), while 2 removes against 3 built
                    // waves leaves one wave and returns false. Using >= means more removes than
                    // built waves still counts as empty.
                    return numberOfPendingRemoves >= numberOfBuiltWavesInBank;
                }
            }
            catch ( Exception ex )
            {
                ErrorManager.HandleError(ex, false);
                // A failure while counting is reported without stopping, and the bank is then
                // treated as empty, so the caller marks it with a remove operation.
                return true;
            }

            return false;

        }

        /// <summary>
        /// Determine whether a pending waves bank will be empty after it is built. This is made easy by the pendingWavesBank
        /// just being empty initrnically when its branch is new
        /// </summary>
        /// <param name="pendingWavesBank"></param>
        /// <returns></returns>
        private static bool BankIsEmpty(XElement pendingWavesBank)
        {
            bool foundAnAdd = false;
            foreach (XElement wave in pendingWavesBank.Descendants("Wave"))
            {
                if ( wave.Attribute("operation") != null && wave.Attribute("operation").Value == "add")
                {
                    foundAnAdd = true;
                    break;
                }
            }

            // A bank with no Wave descendants at all also counts as empty.
            return !foundAnAdd;
        }
    }
}
