/*
 * Drives one full upload through a running host and checks each stage by its broadcasts and by the
 * files it leaves on disk and on the FTP server. PipelineRun, the xUnit class fixture, writes the
 * sources, starts the host and sends an eight-row task. It then reads packets until the host
 * removes that task and keeps them in Packets, so every test inspects a finished run and needs no
 * waiting. States and Entries turn those packets and archives into ordered lists that the
 * assertions compare whole. The last test sends a second task of its own on a new connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using MyPacket;
using Xunit;
using static UploadTests.Temp;

namespace UploadTests
{
    /// <summary>
    /// One task sent as the client sends it, from copy to finish: a Full Client, Binary, GlobalDB,
    /// the four Resource parts and a path row, uploaded to a real FTP server. The host is started
    /// twice first, so that the upload uses the password the first start encrypted.
    /// </summary>
    public sealed class PipelineRun : IDisposable
    {
        /// <summary>
        /// Writable, unlike the error run's server, so that the uploads can succeed.
        /// </summary>
        public readonly FtpServer Ftp = new FtpServer();
        public readonly HostRun Host;
        public readonly List<object> Packets;
        public readonly Guid TaskId;
        public readonly string Server;
        public readonly string Client;
        public readonly string Backup;

        public PipelineRun()
        {
            Host = HostRun.Create("TW", Ftp.Section("TW"));
            string dir = Host.Dir;
            Make(dir + "/ClientRoot/_TW/Client/1.2.3.4567.tw/game.exe", "client game");
            Make(dir + "/ClientRoot/_TW/Client/1.2.3.4567.tw/data/x.dat", "client data");
            Make(dir + "/Main/Binary/Game.exe", "game exe");
            Make(dir + "/Main/Binary/Game.pdb", "game pdb");
            // readme.txt must not reach Binary.zip, which the compress test expects to hold only
            // Game.exe and Game.pdb.
            Make(dir + "/Main/Binary/readme.txt", "not copied");
            Make(dir + "/SQL/TW_GlobalDB_MAIN.mdf", "database");
            Make(dir + "/Main/Resource/fdb/data.fdb", "data");
            Make(dir + "/Main/Resource/fdb/LUAScript.fdb", "lua");
            Make(dir + "/Main/Resource/fdb/model.fdb", "model");
            // other.fdb matches none of the three fdb rows and must stay out of Resource.zip.
            Make(dir + "/Main/Resource/fdb/other.fdb", "not copied");
            // A nested folder, to check that Resource.zip keeps the sub path as
            // Resource/wdb/sub/b.wdb.
            Make(dir + "/Main/Resource/wdb/sub/b.wdb", "wdb");
            Make(dir + "/Tools/tool.txt", "tool");

            Host.Start();
            Host.Stop();
            Host.Start();

            // Client ends with a separator, so each row appends the folder name to it directly.
            Client = dir + @"/ClientRoot\_TW\Client\";
            Server = dir + @"/ServerRoot\_TW\1.2.3\1214_1.2.3.4567";
            Backup = dir + "/Backup";
            using (HostClient client = Host.Connect())
            {
                client.Send(new RequestSetting_Packet());
                client.Next<ReturnServerList_Packet>(p => p.LocalServerName == "Test");
                TaskId = client.SendTask("TW",
                    Row(ContentType.EM_FULLCLIENT, Client + "1.2.3.4567.tw", Client + "1214_1.2.3.4567.tw"),
                    Row(ContentType.EM_BINARY, dir + "/Main/Binary", Server + @"\Binary"),
                    Row(ContentType.EM_GLOBALDB, "TW_GlobalDB_MAIN", Server + @"\Database"),
                    Row(ContentType.EM_DATAFDB, dir + "/Main/Resource/fdb", Server + @"\Resource\fdb"),
                    Row(ContentType.EM_LUAFDB, dir + "/Main/Resource/fdb", Server + @"\Resource\fdb"),
                    Row(ContentType.EM_MODELFDB, dir + "/Main/Resource/fdb", Server + @"\Resource\fdb"),
                    Row(ContentType.EM_WDB, dir + "/Main/Resource/wdb", Server + @"\Resource\wdb"),
                    Row(ContentType.EM_OTHER, dir + @"\Tools", dir + @"\1214_Tools"));
                // Waits up to 60 seconds for this task's RemoveNode. Next adds every packet it
                // takes to Seen, so Packets then holds, in order, all packets up to and including
                // that one.
                client.Next<RemoveNode_Packet>(p => p.obj is UploadTask && ((UploadTask)p.obj).ID == TaskId, 60);
                Packets = client.Seen;
            }
        }

        private static void Make(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        /// <summary>Every state the host broadcast for the content, in order, repeats dropped.</summary>
        public List<ProgressStatus> States(ContentType type)
        {
            List<ProgressStatus> states = new List<ProgressStatus>();
            foreach (UpdateTaskView_Packet p in Packets.OfType<UpdateTaskView_Packet>())
            {
                Content c = p.obj as Content;
                // Only a state equal to the one just before it is dropped: COPYING, COPYING,
                // COPIED, COPYING gives COPYING, COPIED, COPYING.
                if (c != null && c.Type == type && (states.Count == 0 || states.Last() != c.Status))
                    states.Add(c.Status);
            }
            return states;
        }

        public static string[] Entries(string zip)
        {
            // Folder entries, whose names end in /, are skipped. The ordinal sort puts upper case
            // first, so LUAScript.fdb comes before data.fdb, and data/x.dat before game.exe.
            using (ZipArchive archive = ZipFile.OpenRead(zip))
                return archive.Entries.Where(e => !e.FullName.EndsWith("/")).Select(e => e.FullName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }

        public void Dispose()
        {
            Host.Dispose();
            Ftp.Dispose();
        }
    }

    public class PipelineTests : IClassFixture<PipelineRun>
    {
        private readonly PipelineRun run;

        public PipelineTests(PipelineRun run)
        {
            this.run = run;
        }

        [Fact]
        public void CopyStageCopiesBackupBinaryAndResourceParts()
        {
            foreach (ContentType type in new[] { ContentType.EM_GLOBALDB, ContentType.EM_BINARY, ContentType.EM_DATAFDB,
                ContentType.EM_LUAFDB, ContentType.EM_MODELFDB, ContentType.EM_WDB })
                Assert.Equal(new[] { ProgressStatus.EM_COPYING, ProgressStatus.EM_COPIED }, run.States(type).Take(2).ToArray());
            // The full client and the path row are expected to start at EM_NOTCOPY rather than
            // pass through copying.
            Assert.Equal(ProgressStatus.EM_NOTCOPY, run.States(ContentType.EM_FULLCLIENT).First());
            Assert.Equal(ProgressStatus.EM_NOTCOPY, run.States(ContentType.EM_OTHER).First());
            // Exactly one backup file, named after the database with a timestamp and the country.
            string backup = Assert.Single(Directory.GetFiles(run.Backup));
            Assert.Matches(@"TW_GlobalDB_MAIN_\d{4}-\d\d-\d\d-\d{4}_For TW\.bak$", backup);
            Assert.Equal("database", File.ReadAllText(backup));
            // Besides each content, the task as a whole is expected to be broadcast as copied.
            Assert.Contains(run.Packets.OfType<UpdateTaskView_Packet>(), p => p.obj is UploadTask && ((UploadTask)p.obj).Status == ProgressStatus.EM_COPIED);
        }

        [Fact]
        public void CompressStageZipsEveryItemAndDropsTheResourceParts()
        {
            // Paths are turned to / before the disk is read. The full client archive lies inside
            // the destination folder and is named after the source folder.
            Assert.Equal(new[] { "data/x.dat", "game.exe" }, PipelineRun.Entries(run.Client.Replace('\\', '/') + "1214_1.2.3.4567.tw/1.2.3.4567.tw.zip"));
            Assert.Equal(new[] { "Game.exe", "Game.pdb" }, PipelineRun.Entries(run.Server.Replace('\\', '/') + "/Binary.zip"));
            Assert.Single(PipelineRun.Entries(run.Server.Replace('\\', '/') + "/Database.zip"), n => n.EndsWith("_For TW.bak"));
            // The four parts end up in one Resource.zip, each under its Resource/... path.
            Assert.Equal(new[] { "Resource/fdb/LUAScript.fdb", "Resource/fdb/data.fdb", "Resource/fdb/model.fdb", "Resource/wdb/sub/b.wdb" },
                PipelineRun.Entries(run.Server.Replace('\\', '/') + "/Resource.zip"));
            // The copied Binary and Resource folders are expected to be gone once zipped.
            Assert.False(Directory.Exists(run.Server.Replace('\\', '/') + "/Binary"));
            Assert.False(Directory.Exists(run.Server.Replace('\\', '/') + "/Resource"));

            foreach (ContentType type in new[] { ContentType.EM_FULLCLIENT, ContentType.EM_BINARY, ContentType.EM_GLOBALDB, ContentType.EM_RESOURCE, ContentType.EM_OTHER })
                Assert.Contains(ProgressStatus.EM_COMPRESSED, run.States(type));
            // Each Resource part is expected to be removed from the view as a node of its own.
            foreach (ContentType part in new[] { ContentType.EM_DATAFDB, ContentType.EM_LUAFDB, ContentType.EM_MODELFDB, ContentType.EM_WDB })
                Assert.Contains(run.Packets.OfType<RemoveNode_Packet>(), p => p.obj is Content && ((Content)p.obj).Type == part);
            string willDelete = File.ReadAllText(Path.Combine(run.Host.Dir, "WillDelete.txt"));
            // WillDelete.txt is expected to list the full client's destination folder after
            // today's date and a tab.
            Assert.Contains(DateTime.Now.ToString("yyyy-MM-dd") + "\t" + run.Client + "1214_1.2.3.4567.tw", willDelete);
        }

        [Fact]
        public void UploadStageSendsEveryArchiveAndDropsTheTask()
        {
            string ftp = run.Ftp.Root;
            // Each uploaded archive must match its local copy byte for byte. The full client goes
            // under Full Client, the server archives under Server_Patch, and the path row under
            // its destination folder's name.
            Assert.Equal(File.ReadAllBytes(run.Client.Replace('\\', '/') + "1214_1.2.3.4567.tw/1.2.3.4567.tw.zip"), File.ReadAllBytes(ftp + "/Full Client/1.2.3.4567.tw.zip"));
            foreach (string name in new[] { "Binary.zip", "Database.zip", "Resource.zip" })
                Assert.Equal(File.ReadAllBytes(run.Server.Replace('\\', '/') + "/" + name), File.ReadAllBytes(ftp + "/Server_Patch/" + name));
            Assert.Equal(new[] { "tool.txt" }, PipelineRun.Entries(ftp + "/1214_Tools/Tools.zip"));

            foreach (ContentType type in new[] { ContentType.EM_FULLCLIENT, ContentType.EM_BINARY, ContentType.EM_GLOBALDB, ContentType.EM_RESOURCE, ContentType.EM_OTHER })
                Assert.Equal(new[] { ProgressStatus.EM_UPLOADING, ProgressStatus.EM_FINISH }, run.States(type).SkipWhile(s => s != ProgressStatus.EM_UPLOADING).ToArray());
            Assert.Contains(run.Packets.OfType<UpdateTaskView_Packet>(), p => p.obj is UploadTask && ((UploadTask)p.obj).Status == ProgressStatus.EM_FINISH);
            Assert.Contains("Finish!!!", run.Host.Output);

            using (HostClient client = run.Host.Connect())
            {
                client.Send(new RequestSetting_Packet());
                client.Next<ReturnServerList_Packet>(p => p.LocalServerName == "Test");
                // A fresh connection must get no AddTask within 3 seconds, which checks that the
                // finished task is no longer offered; Next throws TimeoutException when nothing
                // matches in time.
                Assert.Throws<TimeoutException>(() => client.Next<AddTask_Packet>(null, 3));
            }
        }

        [Fact]
        public void EachFinishedTaskListIsPutAsideUnderItsOwnName()
        {
            // Counts the files in the Tasks folder whose names contain a space and end in
            // _Tasks.dat.
            Func<int> lists = () => Directory.GetFiles(run.Host.Dir + "/Tasks", "* *_Tasks.dat").Length;
            // The fixture's task is expected to leave exactly one such file.
            Wait.Until(() => lists() == 1, 5, "the finished task list is put aside");
            // A second task that ends in the same minute as the first.
            using (HostClient client = run.Host.Connect())
            {
                client.Send(new RequestSetting_Packet());
                client.Next<ReturnServerList_Packet>(p => p.LocalServerName == "Test");
                Guid id = client.SendTask("TW", Row(ContentType.EM_OTHER, run.Host.Dir + @"\Tools", run.Host.Dir + @"\Again_Tools"));
                client.Next<RemoveNode_Packet>(p => p.obj is UploadTask && ((UploadTask)p.obj).ID == id, 60);
            }
            // The second task must add a file of its own rather than overwrite the first one.
            Wait.Until(() => lists() == 2, 5, "the second task list is put aside too");
        }
    }
}
