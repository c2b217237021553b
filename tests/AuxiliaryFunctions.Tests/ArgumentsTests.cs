/*
 * Checks the command-line parser, which is set up by registering switch names, optional value
 * counts and regex patterns and is then fed the raw argument tokens, and checks the early path
 * scan that places the log folder. Every parser test after the first builds its own parser, so
 * registrations cannot carry from one test into another; the first test goes through
 * Arguments.Instance. TempDir, which the other test classes here also use, gives each test a fresh
 * folder under the system temp path and deletes it with its contents on dispose.
 */
using System;
using System.IO;
using AuxiliaryFunctions.CommandLineParser;
using AuxiliaryFunctions.IO;
using NLog;
using Xunit;

namespace AuxiliaryFunctionsTests
{
    public class ArgumentsTests
    {
        [Fact]
        public void ParsesPlainSwitchesSwitchesWithValuesAndRegexSwitches()
        {
            // The regex switch has no value count. Its capture group has to supply the value, so
            // the test needs "/TestLimit" and "30" to match as one switch and yield "30".
            var args = Arguments.Instance
                .AddArgument("TestCreateKeys")
                .AddArgument("TestCustomer", 1)
                .AddArgument(@"TestLimit\s+(\d+)");

            args.EvaluateArguments(new[] { "/TestCreateKeys", "/TestCustomer", "ACME", "/TestLimit", "30" });

            Assert.True(args["TestCreateKeys"].IsSet);
            Assert.Empty(args["TestCreateKeys"].Values);
            Assert.Equal(new[] { "ACME" }, args["TestCustomer"].Values);
            Assert.Equal(new[] { "30" }, args[@"TestLimit\s+(\d+)"].Values);
            // Indexing a name that was never registered gives an entry that reads as not set
            // rather than throwing.
            Assert.False(args["NotRegistered"].IsSet);
        }

        [Fact]
        public void DuplicateSwitchKeepsFirstValues()
        {
            var args = new Arguments(false).AddArgument("Customer", 1);
            args.EvaluateArguments(new[] { "/Customer", "A", "/Customer", "B" });
            // The second "/Customer" and its "B" are ignored, so the first occurrence wins.
            Assert.Equal(new[] { "A" }, args["Customer"].Values);
        }

        [Fact]
        public void SwitchWithMissingValueStaysUnset()
        {
            var args = new Arguments(false).AddArgument("Customer", 1);
            args.EvaluateArguments(new[] { "/Customer" });
            // A switch registered with one value but given none is treated as absent, not as set
            // with an empty value.
            Assert.False(args["Customer"].IsSet);
        }

        [Fact]
        public void RegexGroupsCannotBeCombinedWithValueCount()
        {
            // A pattern that captures its own value may not also declare a value count.
            Assert.Throws<ArgumentException>(() => new Arguments(false).AddArgument(@"Port:(\d+)", 1));
        }

        [Fact]
        public void PreEvaluatePathSetsLogDirUnderGivenPath()
        {
            using (var root = new TempDir())
            {
                // "/other" comes ahead of "/PATH", so the path switch is found anywhere in the
                // list, and the token after it is the path.
                Directories.PreEvaluatePath(new[] { "/other", "/PATH", root.Path });

                var logDir = Path.Combine(root.Path, Directories.LOG_DIR);
                Assert.Equal(logDir, GlobalDiagnosticsContext.Get("LogDir"));
                Assert.True(Directory.Exists(logDir));
            }
        }
    }

    /// <summary>
    /// Path is fixed once per instance by a new GUID, so parallel tests never share a folder. Sub
    /// creates the child folder if it is missing and returns its full path.
    /// </summary>
    internal sealed class TempDir : IDisposable
    {
        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "auxf_" + Guid.NewGuid().ToString("N"));

        public TempDir() => Directory.CreateDirectory(Path);

        public string Sub(string name) => Directory.CreateDirectory(System.IO.Path.Combine(Path, name)).FullName;

        public void Dispose() => Directory.Delete(Path, true);
    }
}
