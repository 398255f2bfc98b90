/*
 * Drives the client's real main window and new-task dialog from xUnit tests. ClientRun, the class
 * fixture, fills a host folder with sample source files, writes Client.ini, clears the client's
 * static connection and starts Form1 on an STA thread, returning only once the window is shown.
 * Tests reach private controls through Field by reflection and make every UI call through Ui,
 * which marshals onto the window's thread and waits. The tests share one window and one host, so
 * order matters: the first starts the host, later ones send tasks and use the dialog, and the last
 * closes the program.
 */
extern alias client;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Lyquidity.Controls.ExtendedListViews;
using MyPacket;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;
using Form1 = client::UploadFiles.Form1;
using NewTask = client::UploadFiles.NewTask;
using static UploadTests.Temp;

namespace UploadTests
{
    /// <summary>
    /// The client as its user runs it: its own main window on a UI thread under Xvfb, started
    /// before the host, with Client.ini pointing at the host. One window serves the tests of this
    /// class, in the order they are written.
    /// </summary>
    public sealed class ClientRun : IDisposable
    {
        /// <summary>
        /// The FTP server whose TW section goes into the host's settings; Dispose releases it after
        /// the host.
        /// </summary>
        public readonly FtpServer Ftp = new FtpServer();
        public readonly HostRun Host;
        public readonly string Version = "1.2.3.4567";
        public Form1 Form;
        public Thread UiThread;

        public ClientRun()
        {
            // The host is created but not started, so the window first meets no host. The two
            // destinations are what the dialog tests select by index, 0 for TW and 1 for JP.
            Host = HostRun.Create("TW,JP", Ftp.Section("TW"));
            string dir = Host.Dir;
            // Each sample file holds its own path as content. The client and patch folders carry
            // the full Version string so the dialog can find full and slim client sources for it.
            foreach (string file in new[] { "/ClientRoot/_TW/Client/1.2.3.4567.tw/game.exe", "/ClientRoot/_TW/Client/1.2.3.4567.tw -slim client/game.exe",
                "/ClientRoot/_TW/Patch/1.2.3.4567.tw/patch.dat", "/Main/Binary/Game.exe", "/Main/Binary/Game.pdb", "/SQL/TW_GlobalDB_MAIN.mdf",
                "/Main/Resource/fdb/data.fdb", "/Main/Resource/fdb/LUAScript.fdb", "/Main/Resource/fdb/model.fdb", "/Main/Resource/wdb/a.wdb", "/Tools/tool.txt" })
            {
                // Plain concatenation works because every listed path starts with a slash.
                Directory.CreateDirectory(Path.GetDirectoryName(dir + file));
                File.WriteAllText(dir + file, file);
            }
            string clientDir = NewDir();
            // The current directory is switched to this folder before the window is created, so
            // any relative read of Client.ini by the window lands here.
            File.WriteAllText(clientDir + "/Client.ini", string.Format("[BOOT]\nHostIP={0}\nPort={1}\n", HostRun.Address, Host.Port));
            Environment.CurrentDirectory = clientDir;
            // A fresh start of the program: no connection left from the host tests' senders.
            client::MyTransmission.Transmission.socketClient = null;
            client::MyTransmission.Transmission.Connected = false;
            // The event holds the constructor until Shown has fired, so Form is assigned and has a
            // handle before any test calls Ui.
            using (ManualResetEvent shown = new ManualResetEvent(false))
            {
                UiThread = new Thread(() =>
                {
                    Form = new Form1();
                    Form.Shown += (s, e) => shown.Set();
                    Application.Run(Form);
                });
                // Windows Forms needs an STA thread. A background thread also keeps a window that
                // is left open from holding the test process alive.
                UiThread.SetApartmentState(ApartmentState.STA);
                UiThread.IsBackground = true;
                UiThread.Start();
                Assert.True(shown.WaitOne(30000), "the main window opens");
            }
        }

        /// <summary>Runs on the UI thread, as the user's click would.</summary>
        public T Ui<T>(Func<T> action)
        {
            // BeginInvoke with a bounded wait rather than Invoke: if a modal message box blocks
            // the UI thread, the test fails after 20 seconds with this message instead of hanging.
            IAsyncResult result = Form.BeginInvoke(action);
            Assert.True(result.AsyncWaitHandle.WaitOne(20000), "the window answers (no message box is open)");
            return (T)Form.EndInvoke(result);
        }

        public void Ui(Action action)
        {
            // Wraps the action as a function that returns null, so both overloads share the one
            // timed path.
            Ui<object>(() => { action(); return null; });
        }

        public static T Field<T>(object owner, string name)
        {
            // Searches the owner's runtime type for a private instance or static field. A name
            // that is not found makes GetField return null, and the GetValue call then throws.
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).GetValue(owner);
        }

        public TreeListView Tree
        {
            // Read anew on every access. Touch the tree only on the UI thread, as Rows does.
            get { return Field<TreeListView>(Form, "treeListView1"); }
        }

        /// <summary>The tree as rows of "level|name|country|status|size|time|path".</summary>
        public List<string> Rows()
        {
            // Depth-first, each parent before its children, so a task at level 0 is followed by
            // its items at level 1 and their parts at level 2. A Binary item with an empty country
            // column reads "1|Binary||<status>|...".
            return Ui(() =>
            {
                List<string> rows = new List<string>();
                // Declared as null first so the lambda can call itself for child nodes.
                Action<TreeListNodeCollection, int> walk = null;
                walk = (nodes, level) =>
                {
                    foreach (TreeListNode node in nodes)
                    {
                        rows.Add(level + "|" + node.Text + "|" + string.Join("|", node.SubItems.Select(s => s.Text)));
                        walk(node.Nodes, level + 1);
                    }
                };
                walk(Tree.Nodes, 0);
                return rows;
            });
        }

        public void WaitForRows(Func<List<string>, bool> condition, string what, int seconds = 60)
        {
            // The latest snapshot is kept so that a timeout can report what the tree held at the
            // end.
            List<string> rows = null;
            try { Wait.Until(() => condition(rows = Rows()), seconds, what); }
            catch (TimeoutException e) { throw new TimeoutException(e.Message + "; the tree: " + string.Join(" / ", rows)); }
        }

        public void Dispose()
        {
            // After EndClosesTheProgram the UI thread has ended and there is no message loop left
            // to invoke on, so only a live thread gets the close.
            if (UiThread.IsAlive)
                Ui(() => Form.Close());
            Host.Dispose();
            Ftp.Dispose();
        }
    }

    public class InWrittenOrder : ITestCaseOrderer
    {
        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase
        {
            // Sorting by method MetadataToken puts the tests in the order they are declared in the
            // class, which the shared window depends on.
            return testCases.OrderBy(t => ((IReflectionMethodInfo)t.TestMethod.Method).MethodInfo.MetadataToken);
        }
    }

    /// <summary>
    /// The client's window runs last: its receive thread reads the client's static socket, which
    /// the other tests' senders set, for the rest of the run.
    /// </summary>
    public class ClientLast : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            // Collections whose name ends in ".ClientTests" get key 1 and all others 0. OrderBy is
            // stable, so the other collections keep their relative order.
            return testCollections.OrderBy(c => c.DisplayName.EndsWith(".ClientTests") ? 1 : 0);
        }
    }

    /// <summary>
    /// The orderer is named by type and assembly strings, so renaming either one silently drops the
    /// ordering.
    /// </summary>
    [TestCaseOrderer("UploadTests.InWrittenOrder", "UploadTests")]
    public class ClientTests : IClassFixture<ClientRun>
    {
        private readonly ClientRun run;

        public ClientTests(ClientRun run)
        {
            this.run = run;
        }

        private string Title
        {
            // A control's Text is read on its own thread, through Ui.
            get { return run.Ui(() => run.Form.Text); }
        }

        [Fact]
        public void StartsConnectsWhenTheHostComesAndEnablesNewTask()
        {
            // The host is not started yet, so the title must show the disconnected state and New
            // Task must stay disabled until a connection exists.
            Wait.Until(() => Title == "上傳工具 - 連線中", 10, "the title says the host is away");
            Assert.False(run.Ui(() => ClientRun.Field<ToolStripMenuItem>(run.Form, "tsmi_NewTask").Enabled));
            run.Host.Start();
            Wait.Until(() => Title == "上傳工具 - 已連線", 20, "the title says connected");
            Assert.True(run.Ui(() => ClientRun.Field<ToolStripMenuItem>(run.Form, "tsmi_NewTask").Enabled));
            // A count of 2 matches the two servers the host lists, Main and Test.
            Wait.Until(() => client::MyTransmission.Transmission.DestNameList != null && NewTask.ServerData != null && NewTask.ServerData.Count == 2, 20, "the settings arrive");
            // Later tests build their expected paths from this root, which the host's settings
            // place under Host.Dir.
            Assert.Equal(run.Host.Dir + "/ClientRoot", client::MyTransmission.Transmission.ClientRootDir);

            // A host that goes away and comes back is connected to again.
            run.Host.Stop();
            Wait.Until(() => Title == "上傳工具 - 連線中", 20, "the title says the host went away");
            run.Host.Start();
            Wait.Until(() => Title == "上傳工具 - 已連線", 20, "the title says connected again");
        }

        [Fact]
        public void TreeFollowsTheHostsTaskToItsEnd()
        {
            string dir = run.Host.Dir;
            // Host.Dir uses "/" while the rest uses backslashes, as in the paths the client
            // builds. The fixed "0101_" prefix lets the last check of the dialog test tell these
            // tasks from that test's, which carry today's MMdd.
            string server = dir + @"/ServerRoot\_TW\1.2.3\0101_1.2.3.4567";
            // Sent through the main window's own connection, as its dialog does: first a task
            // without Resource parts, then one with them.
            Form1.client.AddNewContent(ContentType.EM_OTHER, dir + @"\Tools", dir + @"\0101_Tools");
            // Uses the window's static sender: AddNewContent queues a row, and SendNewTask sends
            // the queued rows as one task for the destination.
            Form1.client.SendNewTask("TW", "0101_Tools");
            // A task holding only an Other row shows its item as a level-1 row named 其它.
            run.WaitForRows(rows => rows.Any(r => r.StartsWith("1|其它|")), "the first task shows");
            Form1.client.AddNewContent(ContentType.EM_BINARY, dir + "/Main/Binary", server + @"\Binary");
            Form1.client.AddNewContent(ContentType.EM_DATAFDB, dir + "/Main/Resource/fdb", server + @"\Resource\fdb");
            Form1.client.AddNewContent(ContentType.EM_WDB, dir + "/Main/Resource/wdb", server + @"\Resource\wdb");
            Form1.client.SendNewTask("TW", "0101_1.2.3.4567");
            // The second task's level-0 row carries TW in its country column, followed by its
            // progress text.
            run.WaitForRows(rows => rows.Any(r => r.StartsWith("0|") && r.Contains("|TW|完成比例：")),
                "the task shows");
            // The fdb files and the wdb folder appear as level-2 parts, grouped under one item, as
            // the host groups Resource rows.
            run.WaitForRows(rows => rows.Any(r => r.StartsWith("2|data.fdb|")) && rows.Any(r => r.StartsWith("2|wdb|")), "the Resource parts show under it");
            // Either status is accepted, because the copy may already have finished when the tree
            // is read.
            run.WaitForRows(rows => rows.Any(r => r.StartsWith("1|Binary||上傳中|") || r.StartsWith("1|Binary||完成|")), "the Binary item's state follows");
            run.WaitForRows(rows => !rows.Any(r => r.StartsWith("2|")), "the parts leave the tree");
            // Parts leave first, then the whole task, once the host finishes it.
            run.WaitForRows(rows => rows.Count == 0, "the finished task leaves the tree");
        }

        [Fact]
        public void NewTaskDialogSendsEveryRowAndTheTask()
        {
            string dir = run.Host.Dir;
            // Creating today's MMdd_version folder makes the host's folder check answer with "-1"
            // for the Binary target.
            string folder = DateTime.Now.ToString("MMdd") + "_" + run.Version;
            Directory.CreateDirectory(dir + "/ServerRoot/_TW/1.2.3/" + folder);
            // A dialog opened and closed before is no longer told of the host's answer.
            run.Ui(() => ClientRun.Field<ToolStripMenuItem>(run.Form, "tsmi_NewTask").PerformClick());
            run.Ui(() => ClientRun.Field<NewTask>(run.Form, "NewTaskForm").Close());
            run.Ui(() => ClientRun.Field<ToolStripMenuItem>(run.Form, "tsmi_NewTask").PerformClick());
            NewTask dialog = run.Ui(() => ClientRun.Field<NewTask>(run.Form, "NewTaskForm"));
            Func<string, Control> control = name => ClientRun.Field<Control>(dialog, name);
            // Each dialog row is read as kind|source|destination, joined from its sub-items.
            Func<List<string>> list = () => run.Ui(() => ((ListView)control("lvw_UploadList")).Items.Cast<ListViewItem>()
                .Select(i => string.Join("|", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).ToList());

            run.Ui(() => ((ComboBox)control("cmb_DestName")).SelectedIndex = 0);
            // The version is set before the boxes are ticked, because the paths are derived from
            // it: "1.2.3.4567" gives the version folder "1.2.3" in the target below.
            run.Ui(() => control("txt_Version").Text = run.Version);
            run.Ui(() => ((CheckBox)control("chk_FullClient")).Checked = true);
            run.Ui(() => ((CheckBox)control("chk_SlimClient")).Checked = true);
            // Index 0 selects the first server listed by the host, Main, whose Binary and Resource
            // folders are the sources asserted below.
            run.Ui(() => ((ComboBox)control("cmb_Server")).SelectedIndex = 0);
            // The Other source is given with a backslash. Its destination becomes a sibling folder
            // named MMdd_Tools.
            run.Ui(() => control("txt_Other").Text = dir + @"\Tools");
            run.Ui(() => ((Button)control("btn_Add")).PerformClick());
            // Ticking the server patch adds the Binary, GlobalDB and Resource rows asserted below,
            // all under one target folder.
            run.Ui(() => ((CheckBox)control("chk_ServerPatch")).Checked = true);

            string target = dir + @"/ServerRoot\_TW\1.2.3\" + folder;
            // The target folder exists already, so the host's answer renames it with "-1". Wait
            // for that answer before reading the rows.
            Wait.Until(() => list().Any(r => r.Contains(target + @"-1\Binary")), 20, "the existing folder is renamed -1");
            List<string> rows = list();
            // Client rows keep the source folder's name and put today's MMdd_ in front of it:
            // "1.2.3.4567.tw" becomes "MMdd_1.2.3.4567.tw".
            Assert.Contains("Full Client|" + dir + @"/ClientRoot\_TW\Client\1.2.3.4567.tw|" + dir + @"/ClientRoot\_TW\Client\" + DateTime.Now.ToString("MMdd") + "_1.2.3.4567.tw", rows);
            Assert.Contains("Slim Client|" + dir + @"/ClientRoot\_TW\Client\1.2.3.4567.tw -slim client|" + dir + @"/ClientRoot\_TW\Client\" + DateTime.Now.ToString("MMdd") + "_1.2.3.4567.tw -slim client", rows);
            Assert.Contains("Other|" + dir + @"\Tools|" + dir + @"\" + DateTime.Now.ToString("MMdd") + "_Tools", rows);
            Assert.Contains("Binary|" + dir + "/Main/Binary|" + target + @"-1\Binary", rows);
            // The GlobalDB row shows the database name taken from the .mdf file name, without its
            // extension, with a Database folder under the target.
            Assert.Contains("GlobalDB|TW_GlobalDB_MAIN|" + target + @"-1\Database", rows);
            // Each fdb file is its own row, while wdb is one row for the whole folder.
            Assert.Contains(rows, r => r.StartsWith("data.fdb|") && r.EndsWith(@"-1\Resource\fdb"));
            Assert.Contains(rows, r => r.StartsWith("LUAScript.fdb|"));
            Assert.Contains(rows, r => r.StartsWith("model.fdb|"));
            Assert.Contains(rows, r => r.StartsWith("wdb|" + dir + "/Main/Resource/wdb|"));

            // A right click removes a row and unticks its box; a path row just goes.
            Action<string> rightClick = name => run.Ui(() =>
            {
                ListView view = (ListView)control("lvw_UploadList");
                // First throws if no row carries the name. The selection tells the handler which
                // row the click applies to.
                view.Items.Cast<ListViewItem>().First(i => i.Text == name).Selected = true;
                // The private mouse handler is called directly with a right-button event, because
                // the test has no real mouse.
                typeof(NewTask).GetMethod("lvw_UploadList_MouseClick", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(dialog, new object[] { view, new MouseEventArgs(MouseButtons.Right, 1, 5, 5, 0) });
            });
            rightClick("Slim Client");
            rightClick("Other");
            Assert.False(run.Ui(() => ((CheckBox)control("chk_SlimClient")).Checked));
            // Exactly two rows are gone, and removing the Slim Client row also unticked its box.
            Assert.Equal(rows.Count - 2, list().Count);

            // Send hides the dialog right away and the task then reaches the main tree through the
            // host.
            run.Ui(() => ((Button)control("btn_Send")).PerformClick());
            Assert.False(run.Ui(() => dialog.Visible));
            run.WaitForRows(r => r.Any(x => x.StartsWith("1|Full Client|")) && r.Any(x => x.StartsWith("2|model.fdb|")) && !r.Any(x => x.StartsWith("1|Slim Client|")),
                "the sent task shows in the main window");
            // The earlier test's tasks, marked by "0101_", have finished and left the tree.
            Assert.DoesNotContain(run.Rows(), r => r.Contains("0101_"));
        }

        [Fact]
        public void DialogRulesVersionSuffixAndSources()
        {
            string dir = run.Host.Dir;
            run.Ui(() => ClientRun.Field<ToolStripMenuItem>(run.Form, "tsmi_NewTask").PerformClick());
            NewTask dialog = run.Ui(() => ClientRun.Field<NewTask>(run.Form, "NewTaskForm"));
            Func<string, Control> control = name => ClientRun.Field<Control>(dialog, name);
            Action<string, bool> tick = (name, on) => run.Ui(() => ((CheckBox)control(name)).Checked = on);
            // Nodes.Find searches all levels. Indexing [0] throws if no node has that key.
            Action<string, bool> node = (name, on) => run.Ui(() => ((TreeView)control("trv_Resource")).Nodes.Find(name, true)[0].Checked = on);
            // Gives a row's source|destination, or null if the row is absent. SingleOrDefault
            // throws if two rows share the name.
            Func<string, string> row = name => run.Ui(() => ((ListView)control("lvw_UploadList")).Items.Cast<ListViewItem>()
                .Where(i => i.Text == name).Select(i => i.SubItems[1].Text + "|" + i.SubItems[2].Text).SingleOrDefault());

            // The version typed first, then the destination, which can change afterwards.
            run.Ui(() => control("txt_Version").Text = "2.0.0.001");
            run.Ui(() => ((ComboBox)control("cmb_DestName")).SelectedIndex = 1);
            Assert.False(run.Ui(() => control("chk_FullClient").Enabled));
            run.Ui(() => control("txt_Version").Text = "2.0.0.0001");
            Assert.True(run.Ui(() => control("chk_FullClient").Enabled));
            run.Ui(() => ((ComboBox)control("cmb_DestName")).SelectedIndex = 0);
            run.Ui(() => ((ComboBox)control("cmb_Server")).SelectedIndex = 0);

            // The target folder, to which the suffix for the parts ticked is added: version folder
            // "2.0.0", then today's MMdd_ and the version.
            string folder = dir + @"/ServerRoot\_TW\2.0.0\" + DateTime.Now.ToString("MMdd") + "_2.0.0.0001";
            tick("chk_Binary", true);
            tick("chk_GlobalDB", true);
            // Binary with GlobalDB gives the suffix "(bi,db)". Ticking Resource as well (all three
            // parts) drops the suffix.
            Assert.EndsWith(folder + @"(bi,db)\Binary", row("Binary"));
            tick("chk_Resource", true);
            Assert.EndsWith(folder + @"\Binary", row("Binary"));
            tick("chk_Binary", false);
            tick("chk_GlobalDB", false);
            // Resource alone gives "(re)". Unticking the wdb node leaves only fdb files, so the
            // suffix becomes "(fdb)".
            Assert.EndsWith(folder + @"(re)\Resource\wdb", row("wdb"));
            node("nodeWdb", false);
            Assert.EndsWith(folder + @"(fdb)\Resource\fdb", row("data.fdb"));
            node("nodeLUAScript", false);
            // With LUAScript also unticked, the suffix names the fdb files that remain,
            // "(data,model)", and the wdb row is gone.
            Assert.EndsWith(folder + @"(data,model)\Resource\fdb", row("data.fdb"));
            Assert.Null(row("wdb"));

            run.Ui(() => ((RadioButton)control("rdoData_Client")).Checked = true);
            // The client data source takes fdb from the client folder of this version and
            // destination.
            Assert.StartsWith(dir + @"/ClientRoot\_TW\Client\2.0.0.0001.tw\fdb|", row("data.fdb"));
            run.Ui(() => ((RadioButton)control("rdoData_Server")).Checked = true);
            // The server data source returns to the Main server's Resource path, joined with
            // Path.Combine.
            Assert.StartsWith(Path.Combine(dir + "/Main/Resource", "fdb") + "|", row("data.fdb"));
            run.Ui(() => dialog.Close());
        }

        [Fact]
        public void EndClosesTheProgram()
        {
            // Must run last: it ends Application.Run, so the UI thread finishes and the fixture's
            // Dispose then skips the close.
            run.Ui(() => ClientRun.Field<ToolStripMenuItem>(run.Form, "tsmi_End").PerformClick());
            Assert.True(run.UiThread.Join(20000), "Application.Run returns");
            Assert.True(run.Form.IsDisposed);
        }
    }
}
