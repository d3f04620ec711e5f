using System;
using System.IO;

namespace Tests
{
    /// <summary>
    /// An app domain whose entry assembly is the plugin host (SqlToolsEnv.exe, run once with a
    /// database name so that it returns), with the host's folder as its base; HostAgent runs
    /// the tests' calls inside it.
    /// </summary>
    static class HostDomain
    {
        static readonly Lazy<AppDomain> _domain = new Lazy<AppDomain>(delegate
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            // both stand-ins answer to the one name
            string server = StandIns.SqlServer;
            server = StandIns.AnalysisServices;
            AppDomain domain = AppDomain.CreateDomain("SqlToolsEnv", null, new AppDomainSetup { ApplicationBase = folder });
            domain.ExecuteAssembly(Path.Combine(folder, "SqlToolsEnv.exe"), new[] { server, "master" });
            return domain;
        });

        public static T Create<T>() where T : MarshalByRefObject
        {
            return (T)_domain.Value.CreateInstanceAndUnwrap(typeof(T).Assembly.FullName, typeof(T).FullName);
        }
    }
}
