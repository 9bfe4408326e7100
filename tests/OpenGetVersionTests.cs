/*
 * Exercises the open and get-version modules against the vault and design state that each test
 * builds through the base class. Most tests first check the project in with the save module. They
 * then run the module under test and read back the design model and vault files to see what was
 * replaced or linked. Refusals are checked by finding the expected message in the run's console
 * and log text, and by confirming that the project id did not change.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EPDM.Interop.epdm;
using GetVersion;
using open;
using save;
using SW.Common.Helpers;
using Xunit;

namespace SW.Tests.ProjectModules
{
    public class OpenGetVersionTests : StandInTest
    {
        [Fact]
        public void OpenReadOnlyRestoresAndLinksTheProject()
        {
            Run(new SaveModule());
            int oldProject = Design().ProjectId;

            // Opening with checkout_tewzip=false must give a new project linked to the archive,
            // while leaving the archive unlocked and its local copy read-only.
            Run(new OpenModule(), "Open", "tewzip=" + ArchivePath, "checkout_tewzip=false");
            var design = Design();
            Assert.NotEqual(oldProject, design.ProjectId);
            Assert.Equal("Sample project", design.Name);
            Assert.Equal(Archive().ID, design.Tewzip.EpdmFileId);
            Assert.Equal(design.ProjectId, design.MetadataProjectId);
            Assert.False(Archive().IsLocked);
            Assert.True(new FileInfo(ArchivePath).IsReadOnly);
        }

        [Fact]
        public void OpenForEditStopsOnAnotherUsersCheckOut()
        {
            Run(new SaveModule());
            int project = Design().ProjectId;
            // The lock is written into the vault file after the save, so the open meets another
            // user's check-out and must keep the old project.
            Assert.Contains(LockArchiveByAnotherUser(), Run(new OpenModule(), "tewzip=" + ArchivePath, "checkout_tewzip=true"));
            Assert.Equal(project, Design().ProjectId);
        }

        [Fact]
        public void OpenOfAnArchiveCopiedElsewhereDropsTheOriginalsLinks()
        {
            Run(new SaveModule());
            string folder = Path.Combine(Dir, "vaults", "Demo", "Projects", "Copy");
            var vault = new EdmVault5Class();
            vault.LoginAuto("Demo", 0);
            var add = (IEdmBatchAdd)((IEdmVault7)vault).CreateUtility(EdmUtility.EdmUtil_BatchAdd);
            // Puts a second copy of the archive into Projects/Copy, so that opening it shows which
            // links from the original survive.
            add.AddFileFromPathToPath(ArchivePath, folder, 0, "", 0);
            EdmFileInfo[] added = null;
            add.CommitAdd(0, ref added, 0, null);

            Run(new OpenModule(), "tewzip=" + Path.Combine(folder, "Sample project.tewzip"), "checkout_tewzip=true");
            var design = Design();
            Assert.Equal(VaultFile("Projects", "Copy", "Sample project.tewzip").ID, design.Tewzip.EpdmFileId);
            // A zero PDF id shows that the original project's PDF link was not carried over to the
            // copy.
            Assert.Equal(0, design.DesignPdf.EpdmFileId);
        }

        [Fact]
        public void OpenOutsideTheVaultGivesTheCodesMessage()
        {
            // With no path after tewzip=, the run must report that the files are outside the Demo
            // vault.
            Assert.Contains("do not belong to the vault Demo", Run(new OpenModule(), "tewzip="));
        }

        [Fact]
        public void GetLatestReplacesTheProjectAndRecordsTheVersion()
        {
            Run(new SaveModule());
            var design = Design();
            design.SetProperties(new Dictionary<string, object> { { "ContractNumber", "C-2002" } });
            design.Save();
            Run(new SaveModule());
            design = Design();
            // This change is saved to the design only and never checked in, so fetching the latest
            // version must bring back C-2002 from version 2.
            design.SetProperties(new Dictionary<string, object> { { "ContractNumber", "unsaved" } });
            design.Save();

            Run(new GetVersionModule(), "GetVersion", "latest");
            design = Design();
            Assert.Equal("C-2002", design.GetFieldValue("ContractNumber"));
            Assert.Equal(2, design.PDMVersion);
        }

        [Fact]
        public void GetVersionStopsWhileDrawingsAreOpen()
        {
            Run(new SaveModule());
            int project = Design().ProjectId;
            string sheet = Directory.GetFiles(Path.Combine(Dir, "swe"), "*.ewg", SearchOption.AllDirectories).First();
            // FileShare.None holds the drawing open exclusively until the using block ends, and
            // the module must refuse while it is held.
            using (File.Open(sheet, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                Assert.Contains(ResourceHelper.GetResourceString("ProjectDrawingsOpened"), Run(new GetVersionModule(), "latest"));
            }
            Assert.Equal(project, Design().ProjectId);
        }
    }
}
