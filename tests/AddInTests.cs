/*
 * Checks end to end that a command line reaching SWE through the add-in keeps a quoted archive
 * path with a space as one parameter, by saving a project under a vault folder whose name holds a
 * space and running the open command on its archive.
 */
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
        [Fact]
        public void QuotedOpenLineReachesTheOpenModule()
        {
            // A space in the vault's path: the archive path must reach the module as one parameter.
            Environment.SetEnvironmentVariable("PDM_VAULTS_DIR", Path.Combine(Dir, "vaults dir"));
            Run(new SaveModule());
            string archive = Path.Combine(Dir, "vaults dir", "Demo", "Projects", "Sample project", "Sample project.tewzip");
            var application = new EwInteropFactoryX().getEwApplication("", out _);
            new SWEAddIn().onConnect(application);

            var errorCode = application.runCommand($"PdmConnectorCommandOpen \"tewzip={archive}\" checkout_tewzip=true interactive=false");

            Assert.Equal(EwErrorCode.EW_NO_ERROR, errorCode);
            // A locked archive shows that checkout_tewzip=true reached the open module.
            Assert.True(Archive().IsLocked);
        }
    }
}
