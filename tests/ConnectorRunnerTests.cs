/*
 * Runs the connector runner on a Save command line and checks that the archive got a checked-in
 * version.
 */
using connector_runner;
using Xunit;

namespace SW.Tests.ProjectModules
{
    public class ConnectorRunnerTests : StandInTest
    {
        [Fact]
        public void SaveCommandReachesTheCheckIn()
        {
            new ConnectorRunner().Run(new[] { "Save", "interactive=false" });
            Assert.True(Archive().CurrentVersion > 0);
        }
    }
}
