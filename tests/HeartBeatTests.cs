using System;
using Xunit;

namespace Tests
{
    public class HeartBeatTests
    {
        [Fact]
        public void TheHostFindsThePluginAndItsServicesAndOpensThePlugin()
        {
            HostAgent agent = HostDomain.Create<HostAgent>();
            Assert.Equal(new[] { "Zalbemex.DbTools.Plugins.OLAPHeartBeat.PluginFactory" }, agent.FactoryTypes());
            Assert.Equal(new[] { "SqlToolsEnv.HostDatabaseServices", "True", "SqlToolsEnv.HostApplicationServices" }, agent.ServiceTypes());
            Assert.Equal(new[] { "True", "Open", "True", "Monitoring - localhost" }, agent.Open("sa"));
            agent.Close();
            Assert.Equal("False", agent.Open("bob")[2]);
            agent.Close();
            Assert.Equal("Monitoring - (Not connected)", agent.CaptionWithoutConnection());
        }
    }
}
