/*
 * Checks that CSVFile, created on a new file and disposed at once, writes its header as the first
 * line and the start comment as the second.
 */
using System;
using System.IO;
using Xunit;

namespace TubeScan.Tests
{
    public class RecordTests
    {
        [Fact]
        public void CSVFile_OnANewFile_WritesTheHeaderAndTheStartCommentOnRowsOfTheirOwn()
        {
            // The random name makes sure the file is new.
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".csv");
            try
            {
                using (new CSVFile(file)) { }
                var lines = File.ReadAllLines(file);
                Assert.EndsWith("\"Description\"", lines[0]);
                Assert.StartsWith("#Settings log started at", lines[1]);
            }
            finally { File.Delete(file); }
        }
    }
}
