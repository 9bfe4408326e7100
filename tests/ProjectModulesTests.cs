using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using changestate;
using checkout;
using epdmconnector;
using epdmconnector.ModulesCommon;
using EPDM.Interop.epdm;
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
        protected readonly string Dir = Path.Combine(Path.GetTempPath(), "modules-" + Guid.NewGuid().ToString("N"));

        protected StandInTest()
        {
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
            long start = File.Exists(log) ? new FileInfo(log).Length : 0;
            var console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                module.Run(args.Concat(new[] { "interactive=false" }).ToArray());
            }
            finally
            {
                Console.SetOut(console);
            }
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
            SWPDMConfigManager.Init(ConfigProviderFactory.GetVaultConfigProvider(epdm), true);
            epdm.Connect("");
            return epdm;
        }

        protected static IEdmFile5 VaultFile(params string[] path)
        {
            var vault = new EdmVault5Class();
            vault.LoginAuto("Demo", 0);
            return vault.GetFileFromPath(Path.Combine(new[] { vault.RootFolderPath }.Concat(path).ToArray()), out _);
        }

        protected void EditVault(Action<XDocument> edit)
        {
            string path = Path.Combine(Dir, "vaults", "Demo.vault.xml");
            var doc = XDocument.Load(path);
            edit(doc);
            doc.Save(path);
        }
    }

    public class ProjectModulesTests : StandInTest
    {
        private static readonly string[] ProjectFiles = { "Sample project.tewzip", "Sample project.pdf", "Sample project_B1_1.dwg" };

        /// <summary>
        /// Checks the sample project in through the models, without the check-in's missing-parts dialog.
        /// </summary>
        private static void CheckIn()
        {
            var epdm = Connect();
            var design = new SweDesignModel(0, SWPDMConfigManager.SweConfig(), null);
            var project = new ProjectModel(epdm, design);
            project.LinkEdaRootFolder(design.EpdmFileId);
            design.ToProjectModel(project);
            project.LinkWithPlm();
            project.CreateInEpdm(false);
            project.SaveToDesign();
            design.ExportAll(false);
            design.ExportPdf(design.DesignPdf.FilePathForExport);
            project.PublishToEpdm(false);
            project.SaveProjectMetadata();
        }

        private static IEdmFile5 ProjectFile(string name) => VaultFile("Projects", "Sample project", name);

        [Fact]
        public void ShowOpensTheVaultAtTheArchive()
        {
            CheckIn();
            string output = Run(new ShowModule());
            Assert.Contains("Show in file explorer: " + Path.Combine(Dir, "vaults", "Demo", "Projects", "Sample project", "Sample project.tewzip"), output);
        }

        [Fact]
        public void ShowDatacardShowsTheArchiveCard()
        {
            CheckIn();
            string output = Run(new ShowDatacardModule());
            Assert.Contains("Data card of " + Path.Combine(Dir, "vaults", "Demo", "Projects", "Sample project", "Sample project.tewzip") + ":", output);
            Assert.DoesNotContain("(editable)", output);
        }

        [Fact]
        public void CheckOutThenUndoCheckOut()
        {
            CheckIn();
            Run(new CheckOutModule());
            Assert.All(ProjectFiles, f => Assert.Equal(Environment.UserName, ProjectFile(f).LockedByUser.Name));

            Run(new UndoCheckOutModule());
            Assert.All(ProjectFiles, f => Assert.False(ProjectFile(f).IsLocked));
        }

        [Fact]
        public void CheckOutRefusesAProjectCheckedOutByAnotherUser()
        {
            CheckIn();
            EditVault(doc =>
            {
                var archive = doc.Descendants("file").Single(f => (string)f.Attribute("name") == "Sample project.tewzip");
                archive.SetAttributeValue("lockUser", 1);
                archive.SetAttributeValue("lockComputer", "OTHER-PC");
            });
            string output = Run(new CheckOutModule());
            Assert.Contains(ResourceHelper.GetResourceString("CheckedOutByAnotherUser", "Admin", "OTHER-PC"), output);
            Assert.False(ProjectFile("Sample project.pdf").IsLocked);
        }

        [Fact]
        public void UndoCheckOutWithNothingCheckedOutSaysSo()
        {
            CheckIn();
            Assert.Contains(ResourceHelper.GetResourceString("NoFilesCheckedOut"), Run(new UndoCheckOutModule()));
        }

        [Fact]
        public void ChangeStateTakesTheFirstTransitionTwice()
        {
            CheckIn();
            Run(new ChangeStateModule());
            Assert.All(ProjectFiles, f => Assert.Equal("Waiting for Approval", ProjectFile(f).CurrentState.Name));

            Run(new ChangeStateModule());
            Assert.All(ProjectFiles, f => Assert.Equal("Approved", ProjectFile(f).CurrentState.Name));
        }

        [Fact]
        public void ChangeStateWithoutTransitionSaysSo()
        {
            CheckIn();
            EditVault(doc => doc.Descendants("transition").Remove());
            Assert.Contains(ResourceHelper.GetResourceString("NoWorkflowTransitions"), Run(new ChangeStateModule()));
            Assert.Equal("Work in Progress", ProjectFile("Sample project.tewzip").CurrentState.Name);
        }

        [Fact]
        public void EveryProjectModuleRefusesAProjectNotInTheVault()
        {
            string message = ResourceHelper.GetResourceString("ProjectNotInVault");
            foreach (var module in new SWPDMModule[] { new ShowModule(), new ShowDatacardModule(), new CheckOutModule(), new UndoCheckOutModule(), new ChangeStateModule() })
            {
                Assert.Contains(message, Run(module));
            }
            Assert.Empty(Directory.GetFiles(Path.Combine(Dir, "vaults", "Demo"), "*", SearchOption.AllDirectories));
        }
    }
}
