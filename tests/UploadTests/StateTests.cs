/*
 * Tests what the host keeps across restarts. A task saved in the Tasks folder comes back paused,
 * with its contents reset to not uploaded, and the earlier saved files are kept once under other
 * names. A dated WillDelete.txt list has its old folders deleted at start and is rewritten with
 * only the lines that are kept.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using MyPacket;
using Xunit;
using static UploadTests.Temp;

namespace UploadTests
{
    /// <summary>The host's saved task list and its daily clean-up.</summary>
    public class StateTests
    {
        [Fact]
        public void TasksSavedByOneStartAreListedByTheNext()
        {
            using (HostRun host = HostRun.Create())
            {
                // A Binary source whose .exe is a named pipe with no writer: its copy never ends.
                Directory.CreateDirectory(host.Dir + "/Main/Binary");
                // mkfifo requires a Unix-like system. Copying from the pipe blocks, so the task
                // stays in the copying state.
                Process.Start("mkfifo", host.Dir + "/Main/Binary/Game.exe").WaitForExit();
                host.Start();
                Guid id;
                using (HostClient client = host.Connect())
                {
                    client.Send(new RequestSetting_Packet());
                    client.Next<ReturnServerList_Packet>(p => p.LocalServerName == "Test");
                    id = client.SendTask("XX", Row(ContentType.EM_BINARY, host.Dir + "/Main/Binary", host.Dir + @"\Out\Binary"));
                    // Waits until the Binary content reports copying, so the saved state holds a
                    // task in progress.
                    client.NextContent(client.Next<AddContent_Packet>().content.ID, c => c.Status == ProgressStatus.EM_COPYING);
                }
                // Stopped right after a save: the host rewrites both files every half second.
                string saved = host.Dir + "/Tasks/_Conts.dat";
                // Waiting for a fresh write and then 50 ms puts the stop just after a save rather
                // than during one.
                DateTime last = File.GetLastWriteTimeUtc(saved);
                Wait.Until(() => File.GetLastWriteTimeUtc(saved) != last, 10, "the host saves again");
                System.Threading.Thread.Sleep(50);
                host.Stop();
                host.Start();
                using (HostClient client = host.Connect())
                {
                    client.Send(new RequestCurrentTasks_Packet());
                    UploadTask task = client.Next<AddTask_Packet>().Task;
                    Assert.Equal(id, task.ID);
                    // A task restored from file comes back paused, and its copying content comes
                    // back as not uploaded.
                    Assert.True(task.Paused);
                    Assert.Equal(ProgressStatus.EM_NOTUPLOAD, client.Next<AddContent_Packet>().content.Status);
                    client.Next<FinishAddNodes_Packet>();
                }
                // Exactly one file of each kind carries a space before _Tasks.dat or _Conts.dat.
                Assert.Single(Directory.GetFiles(host.Dir + "/Tasks", "* *_Tasks.dat"));
                Assert.Single(Directory.GetFiles(host.Dir + "/Tasks", "* *_Conts.dat"));

                // A third start right after the second reads the list as the second did.
                Wait.Until(() => File.Exists(saved), 10, "the host saves the restored list");
                host.Stop();
                host.Start();
                using (HostClient client = host.Connect())
                {
                    client.Send(new RequestCurrentTasks_Packet());
                    Assert.Equal(id, client.Next<AddTask_Packet>().Task.ID);
                    Assert.Equal(ProgressStatus.EM_NOTUPLOAD, client.Next<AddContent_Packet>().content.Status);
                }
            }
        }

        [Fact]
        public void OldArchivesAreDeletedAtStartAndNewOnesKept()
        {
            using (HostRun host = HostRun.Create())
            {
                string old = host.Dir + "/ClientRoot/0101_1.2.3.4567.tw";
                string recent = host.Dir + "/ClientRoot/1214_1.2.3.4567.tw";
                Directory.CreateDirectory(old);
                File.WriteAllText(old + "/client.zip", "old");
                Directory.CreateDirectory(recent);
                // Each line holds a yyyy-MM-dd date, a tab and a folder. The folder dated six days
                // back is kept, and the one dated seven days back is deleted.
                string keep = DateTime.Now.AddDays(-6).ToString("yyyy-MM-dd") + "\t" + recent;
                File.WriteAllText(host.Dir + "/WillDelete.txt",
                    DateTime.Now.AddDays(-7).ToString("yyyy-MM-dd") + "\t" + old + Environment.NewLine + keep + Environment.NewLine);
                host.Start();
                Wait.Until(() => !Directory.Exists(old), 10, "the old folder is deleted");
                // After the start, the list holds only the kept line.
                Wait.Until(() => File.Exists(host.Dir + "/WillDelete.txt") && File.ReadAllLines(host.Dir + "/WillDelete.txt").SequenceEqual(new[] { keep }),
                    10, "the list keeps only the recent line");
                Assert.True(Directory.Exists(recent));
            }
        }
    }
}
