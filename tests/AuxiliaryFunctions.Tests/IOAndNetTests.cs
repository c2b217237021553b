/*
 * Checks folder copying and path cleanup. A recursive copy without overwrite must leave files the
 * target already has untouched at every depth while still adding missing ones, and MakeSafePath
 * must keep the double leading separator of a network share path.
 */
using System.IO;
using AuxiliaryFunctions.IO;
using Xunit;

namespace AuxiliaryFunctionsTests
{
    public class IOAndNetTests
    {
        [Fact]
        public void CopyWithoutOverwriteKeepsTheFilesTheTargetHoldsInEveryFolder()
        {
            using (var root = new TempDir())
            {
                var source = root.Sub("source");
                var target = root.Sub("target");
                foreach (var dir in new[] { source, target })
                    Directory.CreateDirectory(Path.Combine(dir, "sub"));
                File.WriteAllText(Path.Combine(source, "a.txt"), "new");
                File.WriteAllText(Path.Combine(source, "sub", "b.txt"), "new");
                File.WriteAllText(Path.Combine(source, "sub", "c.txt"), "new");
                File.WriteAllText(Path.Combine(target, "a.txt"), "old");
                File.WriteAllText(Path.Combine(target, "sub", "b.txt"), "old");

                // With overwrite off, a.txt and sub/b.txt keep "old", and only sub/c.txt, which
                // the target lacked, is copied in.
                CopyDir.Copy(source, target, true, false);

                Assert.Equal("old", File.ReadAllText(Path.Combine(target, "a.txt")));
                Assert.Equal("old", File.ReadAllText(Path.Combine(target, "sub", "b.txt")));
                Assert.Equal("new", File.ReadAllText(Path.Combine(target, "sub", "c.txt")));
            }
        }

        [Fact]
        public void SafePathKeepsTheLeadingSeparatorsOfANetworkPath()
        {
            var s = Path.DirectorySeparatorChar;
            // The expected value is the input itself: the two leading separators must not be
            // collapsed into one.
            Assert.Equal($"{s}{s}server{s}share{s}x.db", Files.MakeSafePath($"{s}{s}server{s}share{s}x.db"));
        }
    }
}
