/*
 * Tests RollUserList, which records in a JSON file under the ticket system's lock folder who is
 * using a roll, and PIDLifeTicker, which keeps a .pid heartbeat file for each process in that
 * folder. NewList creates a TicketSystem/Pending queue holding a ticket and returns the user list
 * for it. The first test shows which usages can share a roll. The second seeds pid files and a
 * user list from other machines, showing that a user counts only while its process's heartbeat
 * file is fresh. The third shows that a disposed ticker gets replaced.
 */
using System;
using System.Diagnostics;
using System.IO;
using AuxiliaryFunctions.IO;
using Newtonsoft.Json;
using TubeSystem.Workflow;
using Xunit;

namespace TubeSystem.Tests
{
    public class RollUserListTests
    {
        /// <summary>
        /// The lock folder is the FileLock.LOCK_DIR sibling of Pending inside the system folder;
        /// the first test expects the list file to be there, named after the ticket's RollUniqueID.
        /// </summary>
        private static RollUserList NewList(out string lockDir)
        {
            string system = Isolated.NewFolder("TicketSystem");
            string queue = Path.Combine(system, "Pending");
            Directory.CreateDirectory(queue);
            lockDir = Path.Combine(system, FileLock.LOCK_DIR);
            return new RollUserList(RollTicketTests.NewTicket(queue, "U1"));
        }

        [Fact]
        public void Users_ShareOrBlockTheRollByUsage_AndTheListGoesWhenTheLastLeaves()
        {
            Isolated.Run(() =>
            {
                var users = NewList(out string lockDir);
                Assert.Equal(Path.Combine(lockDir, "SN1_U1.json"), users.RollUserListFile);

                // Readers, one editor and writers can share the roll. A second editor is refused,
                // and so is a name that is already registered. An exclusive user is refused while
                // anyone else holds the roll, which leaves three locking users.
                Assert.True(users.RegisterReader("viewer"));
                Assert.True(users.RegisterEditor("editor"));
                Assert.False(users.RegisterEditor("second editor"));
                Assert.True(users.RegisterWriter("writer"));
                Assert.False(users.RegisterReader("viewer"));
                Assert.False(users.RegisterExclusive("archiver"));
                Assert.Equal(3, users.LockingUser.Length);

                // Once the last user leaves, the list file itself is deleted.
                Assert.True(users.Unregister("viewer") && users.Unregister("editor") && users.Unregister("writer"));
                Assert.False(File.Exists(users.RollUserListFile));

                // An exclusive user is accepted on an empty list and then shuts out even readers.
                Assert.True(users.RegisterExclusive("archiver"));
                Assert.False(users.RegisterReader("viewer"));
                Assert.True(users.Unregister("archiver"));
            });
        }

        [Fact]
        public void Heartbeat_MarksThisProcessAlive_AndStaleUsersAndPidFilesAreDropped()
        {
            Isolated.Run(() =>
            {
                string lockDir = Path.Combine(Isolated.NewFolder("TicketSystem"), FileLock.LOCK_DIR);
                Directory.CreateDirectory(lockDir);
                string stalePid = Path.Combine(lockDir, "OTHERPC.4711.pid");
                string livePid = Path.Combine(lockDir, "THIRDPC.815.pid");
                File.WriteAllText(stalePid, "");
                // Backdating by ten minutes makes this heartbeat stale, while the live pid file is
                // written just now.
                File.SetLastWriteTime(stalePid, DateTime.Now.AddMinutes(-10));
                File.WriteAllText(livePid, "");
                // The heartbeat name is the machine name with spaces turned into underscores, a
                // dot, the process ID and ".pid".
                string ownPid = Path.Combine(lockDir, Environment.MachineName.Replace(' ', '_') + "." + Process.GetCurrentProcess().Id + ".pid");

                // Getting the ticker writes this process's heartbeat and deletes stale pid files,
                // as the next two assertions show.
                var ticker = PIDLifeTicker.GetLifeTicker(lockDir);

                Assert.True(File.Exists(ownPid));
                Assert.False(File.Exists(stalePid));
                // There is one ticker per lock folder, and repeated requests return the same
                // instance.
                Assert.Same(ticker, PIDLifeTicker.GetLifeTicker(lockDir));
                Assert.True(ticker.IsAlive(815, "THIRDPC"));
                Assert.False(ticker.IsAlive(4711, "OTHERPC"));

                // A user of another machine counts while its heartbeat file is fresh.
                var users = NewList(out _);
                // NewList creates a separate TicketSystem folder, so the remote heartbeat must
                // also be written into this list's own lock folder.
                string otherLocks = Path.GetDirectoryName(users.RollUserListFile);
                File.WriteAllText(Path.Combine(otherLocks, "THIRDPC.815.pid"), "");
                var remote = new FileUser("remote viewer", FileUsage.Read) { MachineName = "THIRDPC", ProcessID = 815 };
                var gone = new FileUser("crashed", FileUsage.Exclusive) { MachineName = "OTHERPC", ProcessID = 4711 };
                // Writes the list directly as a JSON array of FileUsers, standing for users of
                // other processes.
                File.WriteAllText(users.RollUserListFile, JsonConvert.SerializeObject(new[] { remote, gone }));

                // The remote viewer's fresh heartbeat blocks the exclusive request. The crashed
                // user has no pid file in this folder and is dropped, leaving a single locking
                // user.
                Assert.False(users.RegisterExclusive("archiver"));
                Assert.Equal("remote viewer", Assert.Single(users.LockingUser).Name);
                // Without its heartbeat the remote viewer no longer counts, so the exclusive
                // registration succeeds.
                File.Delete(Path.Combine(otherLocks, "THIRDPC.815.pid"));
                Assert.True(users.RegisterExclusive("archiver"));
                Assert.True(users.Unregister("archiver"));
            });
        }

        [Fact]
        public void Heartbeat_DisposedTicker_IsReplacedOnTheNextRequest()
        {
            Isolated.Run(() =>
            {
                string lockDir = Path.Combine(Isolated.NewFolder("TicketSystem"), FileLock.LOCK_DIR);
                Directory.CreateDirectory(lockDir);
                var ticker = PIDLifeTicker.GetLifeTicker(lockDir);
                ticker.Dispose();

                // A disposed ticker is not handed out again; the next request for the same folder
                // creates a new one.
                var next = PIDLifeTicker.GetLifeTicker(lockDir);
                Assert.NotSame(ticker, next);
                next.Dispose();
            });
        }
    }
}
