using System;
using System.IO;
using EwAPI;
using save;
using swe_addin;
using Xunit;

namespace SW.Tests.ProjectModules
{
    public class AddInTests : StandInTest
    {
        public AddInTests()
        {
            // A space in the vault's path: the archive path must reach the module as one parameter.
            Environment.SetEnvironmentVariable("PDM_VAULTS_DIR", Path.Combine(Dir, "vaults dir"));
        }

        private static EwApplicationX Connected(SWEAddIn addIn)
        {
            var application = new EwInteropFactoryX().getEwApplication("", out _);
            addIn.onConnect(application);
            return application;
        }

        [Fact]
        public void QuotedOpenLineReachesTheOpenModule()
        {
            Run(new SaveModule());
            string archive = Path.Combine(Dir, "vaults dir", "Demo", "Projects", "Sample project", "Sample project.tewzip");

            var errorCode = Connected(new SWEAddIn()).runCommand(
                $"PdmConnectorCommandOpen \"tewzip={archive}\" checkout_tewzip=true interactive=false");

            Assert.Equal(EwErrorCode.EW_NO_ERROR, errorCode);
            Assert.True(VaultFile("Projects", "Sample project", "Sample project.tewzip").IsLocked);
        }

        [Fact]
        public void DisconnectRemovesTheCommands()
        {
            var addIn = new SWEAddIn();
            var application = Connected(addIn);
            addIn.onDisconnect();
            Assert.Equal(EwErrorCode.EW_UNKNOWN_COMMAND, application.runCommand("PdmConnectorCommandShow"));
        }
    }
}
