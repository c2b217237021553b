/*
 * Runs CrashDiagnostic in a new AppDomain for each test, so it sees an entry assembly and a config
 * folder of its own, as a newly started program would. WithProgram starts the domain by executing
 * this assembly's Main, then creates Program inside it. It passes the cross-domain proxy and the
 * folder to the test body. The tests check the pid cookie that Init writes, the report Init gives
 * when a cookie is left from an earlier run, and the cookie's removal by Stop.
 */
using System;
using System.IO;
using System.Reflection;
using AuxiliaryFunctions.IO;
using Xunit;

namespace JalbeNix.ServiceRegistry.Tests
{
    public class CrashDiagnosticTests
    {
        /// <summary>
        /// Entry point only, so that a new AppDomain can run this assembly and CrashDiagnostic finds
        /// an entry assembly there, as in a started program.
        /// </summary>
        public static int Main(string[] args) => 0;

        /// <summary>
        /// CrashDiagnostic in a fresh AppDomain, as in a newly started program.
        /// </summary>
        public class Program : MarshalByRefObject
        {
            /// <summary>
            /// Runs in the new domain, where this test assembly is the entry assembly, so the
            /// cookie is named after it.
            /// </summary>
            public string CookiePath(string configDir) => Path.Combine(configDir, Assembly.GetEntryAssembly().GetName().Name + ".pid");

            public string Init(string configDir)
            {
                Directories.SetConfigPath(configDir);
                return CrashDiagnostic.Init(userInteraction: false);
            }

            public void Stop() => CrashDiagnostic.Stop();
        }

        private static void WithProgram(Action<Program, string> body)
        {
            string dir = Path.Combine(Path.GetTempPath(), "ServiceRegistry.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // Uses the same setup as the current domain, so the new domain finds the test
            // assemblies.
            var domain = AppDomain.CreateDomain(dir, null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // Executing the assembly makes it the entry assembly of that domain; Main returns
                // at once.
                domain.ExecuteAssembly(typeof(Program).Assembly.Location);
                // Program derives from MarshalByRefObject, so the test gets a proxy and every call
                // runs inside the new domain.
                body((Program)domain.CreateInstanceAndUnwrap(typeof(Program).Assembly.FullName, typeof(Program).FullName), dir);
            }
            finally
            {
                // Unloaded even when the body throws, so the domain does not outlive the test.
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void Init_AfterAnUncleanShutdown_ReportsIt_AndWritesThisRunsCookie()
        {
            WithProgram((program, dir) =>
            {
                string cookie = program.CookiePath(dir);
                // A cookie from an earlier run that carries a different process ID.
                File.WriteAllText(cookie, "{ \"ID\": 4242, \"Name\": \"TubeScan\", \"StartTime\": \"2020-01-01T08:00:00\" }");

                Assert.EndsWith("did not close or was not closed properly last time.", program.Init(dir));
                // Domains share the process, so the cookie now holds this test process's ID.
                Assert.Contains("\"ID\": " + System.Diagnostics.Process.GetCurrentProcess().Id, File.ReadAllText(cookie));
            });
        }

        [Fact]
        public void Init_AfterACleanShutdown_WritesThePidCookie_AndStopRemovesIt()
        {
            WithProgram((program, dir) =>
            {
                string cookie = program.CookiePath(dir);

                Assert.Equal(string.Empty, program.Init(dir));
                Assert.Contains("\"ID\": " + System.Diagnostics.Process.GetCurrentProcess().Id, File.ReadAllText(cookie));

                program.Stop();
                Assert.False(File.Exists(cookie));
            });
        }
    }
}
