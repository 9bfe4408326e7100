/*
 * Provides the shared test base and the tests for the show, data card, check-out, undo check-out
 * and change-state modules. Each test instance points the vault and SWE data environment variables
 * at its own temporary folder and deletes that folder on disposal. Helpers run a module
 * non-interactively and collect its console and new log text. Others reconnect to read the design
 * model, look up vault files by folder path, and edit the vault's XML file directly to set locks
 * or remove workflow transitions. Tests assert on the collected text and on lock and workflow
 * state.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using changestate;
using checkout;
using epdmconnector;
using epdmconnector.ModulesCommon;
using EPDM.Interop.epdm;
using save;
using show;
using show_datacard;
using SW.Common;
using SW.Common.Configs;
using SW.Common.Helpers;
using SW.Common.Logger;
using undocheckout;
using Xunit;

namespace SW.Tests.ProjectModules
{
    /// <summary>
    /// Fresh stand-in state folders for each test; modules run without windows.
    /// </summary>
    public abstract class StandInTest : IDisposable
    {
        /// <summary>
        /// Each instance gets a new GUID, and xUnit builds a new instance for every test, so no two
        /// tests share a folder.
        /// </summary>
        protected readonly string Dir = Path.Combine(Path.GetTempPath(), "modules-" + Guid.NewGuid().ToString("N"));

        protected StandInTest()
        {
            // These variables choose where the vault and SWE data live, so they are set before any
            // module runs.
            Environment.SetEnvironmentVariable("PDM_VAULTS_DIR", Path.Combine(Dir, "vaults"));
            Environment.SetEnvironmentVariable("SWE_DATA_DIR", Path.Combine(Dir, "swe"));
        }

        public void Dispose()
        {
            Directory.Delete(Dir, true);
        }

        /// <summary>
        /// What the run printed and logged.
        /// </summary>
        protected static string Run(SWPDMModule module, params string[] args)
        {
            string log = LogManager.GetLogger("tests").FileName;
            // Only log text written during this run is returned: if the log holds 1200 bytes
            // before and 1500 after, the last 300 are read.
            long start = File.Exists(log) ? new FileInfo(log).Length : 0;
            var console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // interactive=false is always appended so that no module stops on a prompt.
                module.Run(args.Concat(new[] { "interactive=false" }).ToArray());
            }
            finally
            {
                // Restored in finally so that a throwing module does not leave later output going
                // into this StringWriter.
                Console.SetOut(console);
            }
            // FileShare.ReadWrite lets this read open the log even while another handle still has
            // it open for writing.
            using (var stream = new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                stream.Seek(start, SeekOrigin.Begin);
                return output + new StreamReader(stream).ReadToEnd();
            }
        }

        /// <summary>
        /// Connects as the modules do, so that the configuration can be changed and saved in the vault.
        /// </summary>
        protected static EpdmConnectionManager Connect()
        {
            var epdm = new EpdmConnectionManager(null, 0, new UserInteractionProvider(false));
            // The config manager is initialised from the vault before connecting, and Design then
            // reads SweConfig from it.
            SWPDMConfigManager.Init(ConfigProviderFactory.GetVaultConfigProvider(epdm), true);
            epdm.Connect("");
            return epdm;
        }

        protected static IEdmFile5 VaultFile(params string[] path)
        {
            var vault = new EdmVault5Class();
            vault.LoginAuto("Demo", 0);
            // The path segments are joined under the vault's root folder, and the folder output is
            // discarded.
            return vault.GetFileFromPath(Path.Combine(new[] { vault.RootFolderPath }.Concat(path).ToArray()), out _);
        }

        protected static SweDesignModel Design()
        {
            // Reconnects so that the design model is built from the configuration currently saved
            // in the vault.
            Connect();
            return new SweDesignModel(0, SWPDMConfigManager.SweConfig(), null);
        }

        protected static IEdmFile5 ProjectFile(string name) => VaultFile("Projects", "Sample project", name);

        protected static IEdmFile5 Archive() => ProjectFile("Sample project.tewzip");

        protected string ArchivePath => Path.Combine(Dir, "vaults", "Demo", "Projects", "Sample project", "Sample project.tewzip");

        protected void EditVault(Action<XDocument> edit)
        {
            // Loading, editing and saving this file changes what the next module run finds in the
            // vault.
            string path = Path.Combine(Dir, "vaults", "Demo.vault.xml");
            var doc = XDocument.Load(path);
            edit(doc);
            doc.Save(path);
        }

        /// <summary>
        /// Gives the archive to user Admin on OTHER-PC; returns the warning the modules show for it.
        /// </summary>
        protected string LockArchiveByAnotherUser()
        {
            EditVault(doc =>
            {
                // Single throws unless exactly one such file element exists, so the project must
                // have been checked in first.
                var archive = doc.Descendants("file").Single(f => (string)f.Attribute("name") == "Sample project.tewzip");
                archive.SetAttributeValue("lockUser", 1);
                archive.SetAttributeValue("lockComputer", "OTHER-PC");
            });
            return ResourceHelper.GetResourceString("CheckedOutByAnotherUser", "Admin", "OTHER-PC");
        }
    }

    public class ProjectModulesTests : StandInTest
    {
        /// <summary>
        /// The files a checked-in sample project holds; the lock and state assertions run over all
        /// three.
        /// </summary>
        private static readonly string[] ProjectFiles = { "Sample project.tewzip", "Sample project.pdf", "Sample project_B1_1.dwg" };

        [Fact]
        public void ShowOpensTheVaultAtTheArchive()
        {
            Run(new SaveModule());
            string output = Run(new ShowModule());
            Assert.Contains("Show in file explorer: " + ArchivePath, output);
        }

        [Fact]
        public void ShowDatacardShowsTheArchiveCard()
        {
            Run(new SaveModule());
            string output = Run(new ShowDatacardModule());
            Assert.Contains("Data card of " + ArchivePath + ":", output);
            // The archive is checked in and not held, so the card must show without the editable
            // marker.
            Assert.DoesNotContain("(editable)", output);
        }

        [Fact]
        public void CheckOutThenUndoCheckOut()
        {
            Run(new SaveModule());
            Run(new CheckOutModule());
            // Check-out locks every project file to the account running the tests, and undo then
            // releases all three.
            Assert.All(ProjectFiles, f => Assert.Equal(Environment.UserName, ProjectFile(f).LockedByUser.Name));

            Run(new UndoCheckOutModule());
            Assert.All(ProjectFiles, f => Assert.False(ProjectFile(f).IsLocked));
        }

        [Fact]
        public void CheckOutRefusesAProjectCheckedOutByAnotherUser()
        {
            Run(new SaveModule());
            Assert.Contains(LockArchiveByAnotherUser(), Run(new CheckOutModule()));
            // The PDF staying unlocked shows that the refusal comes before any file is checked
            // out.
            Assert.False(ProjectFile("Sample project.pdf").IsLocked);
        }

        [Fact]
        public void UndoCheckOutWithNothingCheckedOutSaysSo()
        {
            Run(new SaveModule());
            Assert.Contains(ResourceHelper.GetResourceString("NoFilesCheckedOut"), Run(new UndoCheckOutModule()));
        }

        [Fact]
        public void ChangeStateTakesTheFirstTransition()
        {
            Run(new SaveModule());
            Run(new ChangeStateModule());
            Assert.All(ProjectFiles, f => Assert.Equal("Waiting for Approval", ProjectFile(f).CurrentState.Name));
        }

        [Fact]
        public void ChangeStateWithoutTransitionSaysSo()
        {
            Run(new SaveModule());
            // Removing every transition element leaves the workflow with no way out of its current
            // state.
            EditVault(doc => doc.Descendants("transition").Remove());
            Assert.Contains(ResourceHelper.GetResourceString("NoWorkflowTransitions"), Run(new ChangeStateModule()));
            Assert.Equal("Work in Progress", Archive().CurrentState.Name);
        }

        [Fact]
        public void ProjectModulesRefuseAProjectNotInTheVault()
        {
            // No save runs here, so the project has never been added to the vault.
            string message = ResourceHelper.GetResourceString("ProjectNotInVault");
            // Show has its own rule for "in the vault"; the others share ProjectModule's.
            foreach (var module in new SWPDMModule[] { new ShowModule(), new CheckOutModule() })
            {
                Assert.Contains(message, Run(module));
            }
            // While refusing, neither module may add any file to the vault folder.
            Assert.Empty(Directory.GetFiles(Path.Combine(Dir, "vaults", "Demo"), "*", SearchOption.AllDirectories));
        }
    }
}
