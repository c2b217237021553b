using System;
using System.IO;
using System.Linq;
using AuxiliaryFunctions.IO;

namespace Brilato.Core
{
    /// <summary>
    /// Moves the log files of earlier runs out of the log folder into Archive\&lt;time&gt;, so the
    /// folder holds the logs of the current run only.
    /// </summary>
    public static class NLogArchiver
    {
        public static void Archive()
        {
            if (!Directory.Exists(Directories.PathLog))
            {
                return;
            }
            var logs = Directory.GetFiles(Directories.PathLog, "*.log");
            if (!logs.Any())
            {
                return;
            }
            var target = Path.Combine(Directories.PathLog, "Archive", DateTime.Now.ToString("yyyyMMdd_HHmmss"));
            Directory.CreateDirectory(target);
            foreach (var file in logs)
            {
                File.Move(file, Path.Combine(target, Path.GetFileName(file)));
            }
        }
    }
}
