/*
 * Tests the save module's check-in and the search module against the per-test vault. Check-in
 * results are read back from the vault files, the project folder on disk and the design model. The
 * design's file and folder ids must point at what the save created. Repeat saves, a removed
 * project folder and another user's lock cover the later paths.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EPDM.Interop.epdm;
using save;
using search;
using Xunit;

namespace SW.Tests.ProjectModules
{
    public class SaveSearchTests : StandInTest
    {
        private string ProjectFolder => Path.Combine(Dir, "vaults", "Demo", "Projects", "Sample project");

        [Fact]
        public void CheckInAddsTheProjectAndLinksItsMetadata()
        {
            Run(new SaveModule());
            // The first set is the folder's content and the second must lie within it, so all
            // three files must be present.
            Assert.Subset(new HashSet<string>(Directory.GetFiles(ProjectFolder).Select(Path.GetFileName)),
                new HashSet<string> { "Sample project.tewzip", "Sample project.pdf", "Sample project_B1_1.dwg" });
            IEdmFile5 archive = Archive();
            Assert.Equal(1, archive.CurrentVersion);
            Assert.False(archive.IsLocked);
            var design = Design();
            Assert.Equal(archive.ID, design.Tewzip.EpdmFileId);
            Assert.Equal(1, design.PDMVersion);
            // The design's own id links to the project folder in the vault, not to a file.
            Assert.Equal(VaultFolderId(), design.EpdmFileId);
        }

        [Fact]
        public void SecondCheckInVersionsTheSameFiles()
        {
            Run(new SaveModule());
            int id = Archive().ID;
            int files = Directory.GetFiles(ProjectFolder).Length;
            var design = Design();
            design.SetProperties(new Dictionary<string, object> { { "ContractNumber", "C-2002" } });
            design.Save();

            Run(new SaveModule());
            // A second save must version the same archive, keeping its id and the file count while
            // moving to version 2.
            Assert.Equal(id, Archive().ID);
            Assert.Equal(2, Archive().CurrentVersion);
            Assert.Equal(files, Directory.GetFiles(ProjectFolder).Length);
        }

        [Fact]
        public void CheckInAfterTheFolderWasRemovedMakesItAgain()
        {
            Run(new SaveModule());
            int oldFolder = VaultFolderId();
            // The folder is removed from both the vault file and the disk, so the next save finds
            // no project folder at all.
            EditVault(doc => doc.Descendants("folder").Single(f => (string)f.Attribute("name") == "Sample project").Remove());
            Directory.Delete(ProjectFolder, true);

            Run(new SaveModule());
            Assert.NotEqual(oldFolder, VaultFolderId());
            Assert.Equal(VaultFolderId(), Design().EpdmFileId);
            // Version 1 again shows that the archive was added afresh in the new folder.
            Assert.Equal(1, Archive().CurrentVersion);
        }

        [Fact]
        public void CheckInStopsOnAnotherUsersCheckOut()
        {
            Run(new SaveModule());
            Assert.Contains(LockArchiveByAnotherUser(), Run(new SaveModule()));
            Assert.Equal(1, Archive().CurrentVersion);
            // The refused save must neither add a version nor take the lock from Admin.
            Assert.Equal("Admin", Archive().LockedByUser.Name);
        }

        [Fact]
        public void SearchOpensTheVaultSearch()
        {
            Assert.Contains("[vault] Search tool opened on vault Demo", Run(new SearchModule()));
        }

        private int VaultFolderId()
        {
            var vault = new EdmVault5Class();
            vault.LoginAuto("Demo", 0);
            return vault.GetFolderFromPath(ProjectFolder).ID;
        }
    }
}
