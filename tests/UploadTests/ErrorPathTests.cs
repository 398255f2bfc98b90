/*
 * Runs one host against an FTP server that refuses writes, sends it two tasks whose rows are each
 * built to fail at a different stage, and checks the error state each row ends in. ErrorRun, the
 * xUnit class fixture, lays out the folder, connects, waits for the server list, sends the TW
 * task, waits for FinishAddNodes and then sends the JP task. Its constructor returns without
 * waiting for any outcome. So each test polls, through Reaches or Wait.Until, the packets and host
 * output that the shared run keeps gathering.
 */
using System;
using System.IO;
using System.Linq;
using MyPacket;
using Xunit;
using static UploadTests.Temp;

namespace UploadTests
{
    /// <summary>
    /// Two tasks whose items fail at each stage: a missing database, missing sources, nothing for
    /// WinRAR to add, a refused upload (the TW server is read-only), and a country (JP) that
    /// FTPList.ini does not name.
    /// </summary>
    public sealed class ErrorRun : IDisposable
    {
        /// <summary>
        /// Passing false leaves out pyftpdlib's -w flag, so the account can log in but not write,
        /// and uploads are refused.
        /// </summary>
        public readonly FtpServer Ftp = new FtpServer(false);
        public readonly HostRun Host;
        public readonly HostClient Client;

        public ErrorRun()
        {
            // FTPList.ini gets only a TW section, which is why the JP task finds no FTP entry.
            Host = HostRun.Create("TW", Ftp.Section("TW"));
            string dir = Host.Dir;
            Directory.CreateDirectory(dir + "/Tools");
            File.WriteAllText(dir + "/Tools/tool.txt", "tool");
            // Empty/Binary holds only a text file, so the JP Binary row has a folder to copy but
            // no programs to put in an archive.
            Directory.CreateDirectory(dir + "/Empty/Binary");
            File.WriteAllText(dir + "/Empty/Binary/readme.txt", "no programs");
            // The SQL folder holds a database, but none named Missing_DB.
            File.WriteAllText(dir + "/SQL/Other.mdf", "another database");
            Host.Start();
            Client = Host.Connect();
            Client.Send(new RequestSetting_Packet());
            Client.Next<ReturnServerList_Packet>(p => p.LocalServerName == "Test");
            string server = dir + @"/ServerRoot\_TW\1.2.3\1214_1.2.3.4567";
            Client.SendTask("TW",
                Row(ContentType.EM_GLOBALDB, "Missing_DB", server + @"\Database"),
                Row(ContentType.EM_BINARY, dir + "/Main/Binary", server + @"\Binary"),
                Row(ContentType.EM_FULLCLIENT, dir + @"/ClientRoot\_TW\Client\1.2.3.4567.tw", dir + @"/ClientRoot\_TW\Client\1214_1.2.3.4567.tw"),
                Row(ContentType.EM_DATAFDB, dir + "/Main/Resource/fdb", server + @"\Resource\fdb"),
                Row(ContentType.EM_OTHER, dir + @"\Tools", dir + @"\1214_Tools"));
            // The JP task goes out only after the host reports that it has finished adding the TW
            // task's nodes.
            Client.Next<FinishAddNodes_Packet>();
            Client.SendTask("JP", Row(ContentType.EM_OTHER, dir + @"\Tools", dir + @"\JP_Tools"),
                Row(ContentType.EM_BINARY, dir + "/Empty/Binary", dir + @"\JP\Binary"));
        }

        public void Dispose()
        {
            Client.Dispose();
            Host.Dispose();
            Ftp.Dispose();
        }
    }

    public class ErrorPathTests : IClassFixture<ErrorRun>
    {
        private readonly ErrorRun run;

        public ErrorPathTests(ErrorRun run)
        {
            this.run = run;
        }

        /// <summary>
        /// Polls for up to 30 seconds through the packets Next has already taken and those still
        /// queued. It picks the latest Content broadcast of the given type whose Dest contains
        /// dest, and returns once that latest state equals status. The default "1214_" matches only
        /// the TW rows, because all their destinations contain it. The JP rows are told apart by
        /// passing part of their own path, as with "\JP\Binary".
        /// </summary>
        private Content Reaches(ContentType type, ProgressStatus status, string dest = "1214_")
        {
            Content seen = null;
            // Received.ToArray only snapshots the queue and takes nothing from it, so later calls
            // still see the same packets.
            Wait.Until(() => (seen = run.Client.Seen.Concat(run.Client.Received.ToArray()).OfType<UpdateTaskView_Packet>()
                .Select(p => p.obj as Content).LastOrDefault(c => c != null && c.Type == type && c.Dest.Contains(dest))) != null
                && seen.Status == status, 30, type + " reaches " + status);
            return seen;
        }

        [Fact]
        public void MissingDatabaseGivesBackupError()
        {
            Reaches(ContentType.EM_GLOBALDB, ProgressStatus.EM_DBBACKUP_ERROR);
            Assert.Contains("database 'Missing_DB' does not exist", run.Host.Output);
            // A failed backup is expected to leave the Backup folder with no file at all.
            Assert.Empty(Directory.GetFiles(Path.Combine(run.Host.Dir, "Backup")));
        }

        [Fact]
        public void MissingSourcesGiveCopyErrors()
        {
            Reaches(ContentType.EM_BINARY, ProgressStatus.EM_COPY_ERROR);
            Reaches(ContentType.EM_DATAFDB, ProgressStatus.EM_COPY_ERROR);
            // No EM_RESOURCE row is sent, yet the test expects a content of that type with a 1214_
            // destination to end in a copy error too.
            Reaches(ContentType.EM_RESOURCE, ProgressStatus.EM_COPY_ERROR);
        }

        [Fact]
        public void FailedCompressGivesCompressError()
        {
            Reaches(ContentType.EM_FULLCLIENT, ProgressStatus.EM_COMPRESS_ERROR);
            // WinRAR has nothing to add from a copied Binary folder without programs: no archive,
            // and the folder is kept.
            Reaches(ContentType.EM_BINARY, ProgressStatus.EM_COMPRESS_ERROR, @"\JP\Binary");
            Assert.True(Directory.Exists(run.Host.Dir + "/JP/Binary"));
        }

        [Fact]
        public void RefusedUploadGivesUploadError()
        {
            Reaches(ContentType.EM_OTHER, ProgressStatus.EM_UPLOAD_ERROR);
            // Nothing named 1214_Tools may appear under the FTP root.
            Assert.False(Directory.Exists(Path.Combine(run.Ftp.Root, "1214_Tools")));
        }

        [Fact]
        public void CountryWithoutFtpEntryIsLogged()
        {
            Wait.Until(() => run.Host.Output.Contains("There is not the information of JP FTP server!"), 30, "the JP task is logged");
        }
    }
}
