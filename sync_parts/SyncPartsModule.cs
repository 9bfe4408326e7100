/*
 * Runs the library synchronisation as an ordered list of steps handed to the base module's Run:
 * connect to the vault, check the library folder, find the parts, move them, add external links,
 * add and check in the library folder, then write vault values back to the SWE parts.
 * ConnectingVault creates the two models that every later step reads from fields, so it has to
 * stay first in Run's list.
 */
using System;
using epdmconnector;
using epdmconnector.EpdmObjects;
using epdmconnector.ModulesCommon;
using SW.Common.Attributes;
using SW.Common.Configs.Sections;

namespace sync_parts
{
    /// <summary>
    /// Synchronises the SWE library parts with the vault library folder: the whole library, or only
    /// the parts of the missing-parts report given as "partsfile=".
    /// </summary>
    public class SyncPartsModule : SWPDMModule
    {
        private SweLibraryModel sweLibrary;

        private LibraryModel library;

        public override string LoggerComponent => "SyncParts";

        public override string ModuleName => "SyncParts";

        public override void Run(string[] args)
        {
            // The array is assigned before base.Run so the steps are in place when the base module
            // takes over.
            Steps = new Action[]
            {
                ConnectingVault,
                CheckingLibraryFolder,
                SearchingParts,
                MovingParts,
                UpdatingExternalLinks,
                CreatingPartsInSwPDM,
                SavingPartsToSwPDM,
                UpdatingPartsInSWE,
                Done
            };
            base.Run(args);
        }

        [Step("ConnectingVault", true)]
        public void ConnectingVault()
        {
            ConnectToVault("");
            sweLibrary = new SweLibraryModel(SweConfiguration, null);
            library = new LibraryModel(epdm, sweLibrary);
        }

        [Step("CheckingLibraryFolder", true)]
        public void CheckingLibraryFolder()
        {
            library.CheckLibraryFolder(epdm.Interactive, true);
        }

        [Step("SearchingParts", true)]
        public void SearchingParts()
        {
            // Without a report the whole library, as the configuration filters it, is searched.
            string partsFile = Arguments.GetValue("partsfile");
            // A given path is read as a missing-parts report and only those parts are searched.
            library.SearchParts(partsFile == null ? null : LibraryModel.LoadMissingPartsReport(partsFile));
        }

        [Step("MovingParts", true)]
        public void MovingParts()
        {
            library.MovePartsToUpdatedLocations();
        }

        [Step("UpdatingExternalLinks", true)]
        public void UpdatingExternalLinks()
        {
            library.AddExternalLinksForParts();
        }

        [Step("CreatingPartsInSwPDM", true)]
        public void CreatingPartsInSwPDM()
        {
            // Adds the library folder's items to the vault; the next step checks in the same
            // folder.
            epdm.AddItemsToFolder(library.RootFolder);
        }

        [Step("SavingPartsToSwPDM", true)]
        public void SavingPartsToSwPDM()
        {
            epdm.CheckinFolder(library.RootFolder);
        }

        [Step("UpdatingPartsInSWE", true)]
        public void UpdatingPartsInSWE()
        {
            // Only files linked to a vault file whose EDA file is a purchased part are written
            // back, each with the values its vault file maps in the FullIn direction.
            foreach (FileModel fileModel in library.FileModels)
            {
                if (fileModel.IsLinked && fileModel.EdaFile is EdaPurchasedPartModel part)
                {
                    sweLibrary.UpdatePart(part, fileModel.ValuesFromSwPdm(EpdmFieldDirection.FullIn));
                }
            }
        }

        [Step("Done", true)]
        public void Done()
        {
            // The null check covers a run in which ConnectingVault never assigned sweLibrary.
            sweLibrary?.Dispose();
        }
    }
}
