/*
 * Builds an upload task in a form: each chosen client item, server item or typed path becomes a
 * list row of name, source and target. Client rows derive their paths from
 * Transmission.ClientRootDir, the destination and the version. Server rows take sources from the
 * selected server's StructServerPath and targets under DestPath, in a folder named UploadDirName
 * plus the DestName suffix. Handlers keep the nested checkboxes and tree nodes in step, using
 * static flags so a change does not bounce back. Sending raises SendContent per row, then
 * SendTask, and closes the form. ServerData must be filled through AddComboBoxData before a form
 * is built.
 */
namespace UploadFiles {
    using MyPacket;
    using MyTransmission;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;

    /// <summary>
    /// The path fields, flags and events below are static, so two open instances share and
    /// overwrite the same state.
    /// </summary>
    public class NewTask : Form {
        private IContainer components;
        private GroupBox groupBox1;
        private TextBox txt_Version;
        private ComboBox cmb_Server;
        private Label label3;
        private Label label2;
        private ComboBox cmb_DestName;
        private Label label1;
        private GroupBox groupBox2;
        private TextBox txt_Other;
        private Label label4;
        private GroupBox groupBox3;
        private ListView lvw_UploadList;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private ColumnHeader columnHeader3;
        private Button btn_Send;
        private CheckBox chk_ClientPatch;
        private CheckBox chk_SlimClient;
        private TextBox txt_FullClient;
        private CheckBox chk_FullClient;
        private Button btn_Add;
        private TextBox txt_SlimClient;
        private TextBox txt_ClientPatch;
        private TextBox txt_ModelSource;
        private TextBox txt_DataSource;
        private Label label5;
        private TreeView trv_Resource;
        private CheckBox chk_ServerPatch;
        private CheckBox chk_Resource;
        private CheckBox chk_GlobalDB;
        private CheckBox chk_Binary;
        private Label label6;
        private Panel panel1;
        private RadioButton rdoData_Server;
        private RadioButton rdoData_Client;
        private RadioButton rdoModel_Server;
        private RadioButton rdoModel_Client;
        private Panel panel2;
        /// <summary>
        /// Re-entrancy guards shared by all instances. Each is set while a parent box or node is
        /// being derived from its children, so the parent's own handler skips pushing its new state
        /// back down.
        /// </summary>
        private static bool chk_ServerPatch_Flag = false;
        private static bool chk_Resource_Flag = false;
        private static bool nodeFdb_Flag = false;
        /// <summary>
        /// Shared by every instance and kept after a form closes. BinaryPath and ResourcePath come
        /// from the selected server, and DestPath comes from the destination and version.
        /// UploadDirName and DestName together form the target folder name and are cleared whenever
        /// the server controls are disabled.
        /// </summary>
        private static string BinaryPath = string.Empty;
        private static string ResourcePath = string.Empty;
        private static string DestPath = string.Empty;
        private static string UploadDirName = string.Empty;
        private static string DestName = string.Empty;
        /// <summary>
        /// Current sources for data.fdb and model.fdb. Choosing a server resets both to
        /// ResourcePath\fdb, the radio handlers overwrite them, and ticking the matching tree node
        /// copies them into the source text box.
        /// </summary>
        private static string DataPath = string.Empty;
        private static string ModelPath = string.Empty;
        /// <summary>
        /// Server choices, bound to cmb_Server when a form is constructed, so they should be filled
        /// before that.
        /// </summary>
        public static List<ComboBoxData> ServerData = null;
        /// <summary>
        /// Raised by btn_Send_Click once per list row with the row's type (EM_OTHER for typed
        /// paths), its source and its target. A handler must be attached before Send is clicked,
        /// because Invoke on an event with no handlers throws and the send ends in the error
        /// message.
        /// </summary>
        public delegate void SendContentEventHandler(ContentType type, string source, string dest);
        public static event SendContentEventHandler SendContent;
        /// <summary>
        /// Raised once after all rows, with the upper-case destination name and UploadDirName
        /// without the DestName suffix.
        /// </summary>
        public delegate void SendTaskEventHandler(string country, string folder);
        public static event SendTaskEventHandler SendTask;
        /// <summary>
        /// Raised by ChangeServerPath with the full prospective target folder,
        /// DestPath\UploadDirName+DestName, each time a server item changes; it also needs a
        /// subscriber.
        /// </summary>
        public delegate void CheckExistFolderEventHandler(string folder);
        public static event CheckExistFolderEventHandler CheckFolder;
        /// <summary>
        /// Internal bridge: the static UpdateUploadDirName raises it, and each live form handles it
        /// in OnUpdateUploadDir.
        /// </summary>
        public delegate void UpdateUploadDirNameEventHandler(string dir);
        public static event UpdateUploadDirNameEventHandler UpdateUploadDir;

        /// <summary>
        /// Subscribes this instance to the static rename event, which Dispose removes again. It
        /// fills the destination list from Transmission.DestNameList and binds ServerData when
        /// present.
        /// </summary>
        public NewTask() {
            this.InitializeComponent();
            UpdateUploadDir += new UpdateUploadDirNameEventHandler(OnUpdateUploadDir);
            if (Transmission.DestNameList != null && Transmission.DestNameList.Length > 0) {
                this.cmb_DestName.Items.AddRange(Transmission.DestNameList);
            }
            if (ServerData != null) {
                // The members go first: binding the source already raises SelectedIndexChanged,
                // which reads SelectedValue as a StructServerPath.
                cmb_Server.DisplayMember = "DataName";
                cmb_Server.ValueMember = "DataValue";
                cmb_Server.DataSource = ServerData;
                // Clearing the selection after binding calls cmb_Server_SelectedIndexChanged with
                // index -1, which only disables the server controls. No server paths are set until
                // the user picks a server.
                cmb_Server.SelectedIndex = -1;
            }
            trv_Resource.ExpandAll();
            // The tooltip tells the user that a right click deletes a row, which
            // lvw_UploadList_MouseClick carries out.
            ToolTip Ctrl_ToolTip = new ToolTip();
            Ctrl_ToolTip.AutoPopDelay = 3000;
            Ctrl_ToolTip.InitialDelay = 500;
            Ctrl_ToolTip.ReshowDelay = 500;
            Ctrl_ToolTip.ShowAlways = true;
            Ctrl_ToolTip.SetToolTip(this.lvw_UploadList, "右鍵刪除項目");
        }

        #region Event Handlers

        /// <summary>
        /// Ticking proposes the default full-client folder and lists it; unticking clears the box
        /// and removes the row. Example: root R, destination tw and version 1.2.3.0456 give
        /// R\_TW\Client\1.2.3.0456.tw. The text box is enabled before the existence test, so the
        /// user can type a folder when the default is missing. txt_FullClient_TextChanged then
        /// lists it once the typed folder exists.
        /// </summary>
        private void chk_FullClient_CheckedChanged(object sender, EventArgs e) {
            try {
                if (chk_FullClient.Checked) {
                    string path = string.Format(@"{0}\_{1}\Client\{2}.{3}", Transmission.ClientRootDir,
                        cmb_DestName.SelectedItem.ToString().ToUpper(),
                        txt_Version.Text, cmb_DestName.SelectedItem.ToString().ToLower());

                    txt_FullClient.Enabled = true;
                    if (!Directory.Exists(path)) {
                        MessageBox.Show("路徑不存在！\r\n請自行輸入");
                        return;
                    }

                    // Setting the text already raises txt_FullClient_TextChanged, which adds the
                    // row. The call that follows only updates that same row, since AddListViewItem
                    // keeps one row per type.
                    txt_FullClient.Text = path;
                    AddListViewItem(ContentType.EM_FULLCLIENT);
                } else {
                    txt_FullClient.Enabled = false;
                    // Clearing the text raises TextChanged too, but that handler returns early on
                    // an empty string, so only the next line removes the row.
                    txt_FullClient.Text = string.Empty;
                    RemoveListViewItem(ContentType.EM_FULLCLIENT);
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message + "\r\nat chk_FullClient_CheckedChanged");
            }
        }

        /// <summary>
        /// Works like the full-client handler, except the default folder name carries the " -slim
        /// client" suffix, e.g. R\_TW\Client\1.2.3.0456.tw -slim client.
        /// </summary>
        private void chk_SlimClient_CheckedChanged(object sender, EventArgs e) {
            try {
                if (chk_SlimClient.Checked) {
                    string path = string.Format(@"{0}\_{1}\Client\{2}.{3} -slim client", Transmission.ClientRootDir,
                         cmb_DestName.SelectedItem.ToString().ToUpper(),
                         txt_Version.Text, cmb_DestName.SelectedItem.ToString().ToLower());

                    txt_SlimClient.Enabled = true;
                    if (!Directory.Exists(path)) {
                        MessageBox.Show("路徑不存在！\r\n請自行輸入");
                        return;
                    }

                    txt_SlimClient.Text = path;
                    AddListViewItem(ContentType.EM_SLIMCLIENT);
                } else {
                    txt_SlimClient.Enabled = false;
                    txt_SlimClient.Text = string.Empty;
                    RemoveListViewItem(ContentType.EM_SLIMCLIENT);
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message + "\r\nat chk_SlimClient_CheckedChanged");
            }
        }

        /// <summary>
        /// Uses the same pattern with the Patch folder instead of Client, e.g.
        /// R\_TW\Patch\1.2.3.0456.tw.
        /// </summary>
        private void chk_ClientPatch_CheckedChanged(object sender, EventArgs e) {
            try {
                if (chk_ClientPatch.Checked) {
                    string path = string.Format(@"{0}\_{1}\Patch\{2}.{3}", Transmission.ClientRootDir,
                        cmb_DestName.SelectedItem.ToString().ToUpper(),
                        txt_Version.Text, cmb_DestName.SelectedItem.ToString().ToLower());

                    txt_ClientPatch.Enabled = true;
                    if (!Directory.Exists(path)) {
                        MessageBox.Show("路徑不存在！\r\n請自行輸入");
                        return;
                    }

                    txt_ClientPatch.Text = path;
                    AddListViewItem(ContentType.EM_CLIENTPATCH);
                } else {
                    txt_ClientPatch.Enabled = false;
                    txt_ClientPatch.Text = string.Empty;
                    RemoveListViewItem(ContentType.EM_CLIENTPATCH);
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message + "\r\nat chk_ClientPatch_CheckedChanged");
            }
        }

        /// <summary>
        /// Lists or refreshes the full-client row whenever the typed text names an existing folder.
        /// Empty or non-existent text is ignored, so a row already listed keeps the last folder
        /// that existed.
        /// </summary>
        private void txt_FullClient_TextChanged(object sender, EventArgs e) {
            try {
                if (string.IsNullOrEmpty(txt_FullClient.Text) || !Directory.Exists(txt_FullClient.Text))
                    return;

                AddListViewItem(ContentType.EM_FULLCLIENT);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message + "\r\nat txt_FullClient_TextChanged");
            }
        }

        /// <summary>
        /// Slim-client counterpart of txt_FullClient_TextChanged.
        /// </summary>
        private void txt_SlimClient_TextChanged(object sender, EventArgs e) {
            try {
                if (string.IsNullOrEmpty(txt_SlimClient.Text) || !Directory.Exists(txt_SlimClient.Text))
                    return;

                AddListViewItem(ContentType.EM_SLIMCLIENT);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message + "\r\nat txt_SlimClient_TextChanged");
            }
        }

        /// <summary>
        /// Client-patch counterpart of txt_FullClient_TextChanged.
        /// </summary>
        private void txt_ClientPatch_TextChanged(object sender, EventArgs e) {
            try {
                if (string.IsNullOrEmpty(txt_ClientPatch.Text) || !Directory.Exists(txt_ClientPatch.Text))
                    return;

                AddListViewItem(ContentType.EM_CLIENTPATCH);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message + "\r\nat txt_ClientPatch_TextChanged");
            }
        }

        /// <summary>
        /// The master box pushes its state to the three parts. status is read once up front: while
        /// the children change, Check_chk_ServerPatch may flip chk_ServerPatch, yet each child still
        /// gets the original state. The flag stops this handler from propagating again when it is
        /// set from a child.
        /// </summary>
        private void chk_ServerPatch_CheckedChanged(object sender, EventArgs e) {
            bool status = chk_ServerPatch.Checked;
            if (!NewTask.chk_ServerPatch_Flag) {
                NewTask.chk_ServerPatch_Flag = true;
                // Each child is set only when it differs, so no CheckedChanged is raised for boxes
                // already in the wanted state.
                if (chk_Binary.Checked != status)
                    chk_Binary.Checked = status;
                if (chk_GlobalDB.Checked != status)
                    chk_GlobalDB.Checked = status;
                if (chk_Resource.Checked != status)
                    chk_Resource.Checked = status;
                NewTask.chk_ServerPatch_Flag = false;
            }
        }

        /// <summary>
        /// ChangeServerPath runs first, so DestName reflects the new set of ticked items before
        /// AddListViewItem builds this row's target; it also rewrites the targets of rows already
        /// listed. Check_chk_ServerPatch then re-derives the master box with its guard flag set, so
        /// the master's handler does not push back down.
        /// </summary>
        private void chk_Binary_CheckedChanged(object sender, EventArgs e) {
            try {
                ChangeServerPath();
                if (chk_Binary.Checked) {
                    AddListViewItem(ContentType.EM_BINARY);
                } else {
                    RemoveListViewItem(ContentType.EM_BINARY);
                }
                Check_chk_ServerPatch();
            } catch (Exception ex) {
                MessageBox.Show(ex.Message + "\r\nat chk_Binary_CheckedChanged");
            }
        }

        /// <summary>
        /// GlobalDB counterpart of chk_Binary_CheckedChanged. Its row's source is a name built from
        /// the selected server, not a folder.
        /// </summary>
        private void chk_GlobalDB_CheckedChanged(object sender, EventArgs e) {
            try {
                ChangeServerPath();
                if (chk_GlobalDB.Checked) {
                    AddListViewItem(ContentType.EM_GLOBALDB);
                } else {
                    RemoveListViewItem(ContentType.EM_GLOBALDB);
                }
                Check_chk_ServerPatch();
            } catch (Exception ex) {
                MessageBox.Show(ex.Message + "\r\nat chk_GlobalDB_CheckedChanged");
            }
        }

        /// <summary>
        /// Resource is both a child of Server Patch and the parent of the fdb and wdb tree nodes.
        /// The new state is read before Check_chk_ServerPatch runs. It is then pushed to both nodes
        /// unless Check_chk_Resource is the one changing this box (flag set). Setting a node's
        /// Checked raises trv_Resource_AfterCheck for that node, which does the listing.
        /// </summary>
        private void chk_Resource_CheckedChanged(object sender, EventArgs e) {
            bool status = chk_Resource.Checked;
            Check_chk_ServerPatch();
            try {
                if (!NewTask.chk_Resource_Flag) {
                    NewTask.chk_Resource_Flag = true;
                    if (trv_Resource.Nodes["nodeFdb"].Checked != status) {
                        trv_Resource.Nodes["nodeFdb"].Checked = status;
                    }
                    if (trv_Resource.Nodes["nodeWdb"].Checked != status) {
                        trv_Resource.Nodes["nodeWdb"].Checked = status;
                    }
                    NewTask.chk_Resource_Flag = false;
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message + "\r\nat chk_Resource_CheckedChanged");
            }
        }

        /// <summary>
        /// Handles every tree node, dispatched by node name. Nodes[0] is the fdb node, because the
        /// tree is built with fdb first and wdb second, so the three fdb children are reached
        /// through it. A node name not listed here only shows a message.
        /// </summary>
        private void trv_Resource_AfterCheck(object sender, TreeViewEventArgs e) {
            try {
                bool status;
                switch (e.Node.Name) {
                    case "nodeFdb":                         //fdb
                        status = trv_Resource.Nodes["nodeFdb"].Checked;
                        Check_chk_Resource();
                        // Unless CheckFDBNodes is deriving this node from its children, the fdb
                        // state is pushed to data, LUAScript and model. Each change raises this
                        // handler again for that child, and those calls do the listing.
                        if (!NewTask.nodeFdb_Flag) {
                            NewTask.nodeFdb_Flag = true;
                            if (trv_Resource.Nodes[0].Nodes["nodeData"].Checked != status) {
                                trv_Resource.Nodes[0].Nodes["nodeData"].Checked = status;
                            }
                            if (trv_Resource.Nodes[0].Nodes["nodeLUAScript"].Checked != status) {
                                trv_Resource.Nodes[0].Nodes["nodeLUAScript"].Checked = status;
                            }
                            if (trv_Resource.Nodes[0].Nodes["nodeModel"].Checked != status) {
                                trv_Resource.Nodes[0].Nodes["nodeModel"].Checked = status;
                            }
                            NewTask.nodeFdb_Flag = false;
                        }
                        break;
                    case "nodeWdb":                         //wdb
                        status = trv_Resource.Nodes["nodeWdb"].Checked;
                        // wdb adds or removes its own row after ChangeServerPath has recomputed
                        // the folder suffix, then updates the Resource box.
                        ChangeServerPath();
                        if (status)
                            AddListViewItem(ContentType.EM_WDB);
                        else
                            RemoveListViewItem(ContentType.EM_WDB);
                        Check_chk_Resource();
                        break;
                    case "nodeData":                        //fdb-data
                        status = trv_Resource.Nodes[0].Nodes["nodeData"].Checked;
                        // Ticking data enables the source choice and fills the source box from
                        // DataPath. That text change may already list the row, and AddListViewItem
                        // then only refreshes it. Unticking disables and clears those controls and
                        // drops the row. CheckFDBNodes then updates the fdb parent.
                        ChangeServerPath();                        
                        if (status) {
                            rdoData_Client.Enabled = true;
                            rdoData_Server.Enabled = true;
                            txt_DataSource.Enabled = true;
                            txt_DataSource.Text = DataPath;
                            AddListViewItem(ContentType.EM_DATAFDB);
                        } else {
                            rdoData_Client.Enabled = false;
                            rdoData_Server.Enabled = false;
                            txt_DataSource.Text = string.Empty;
                            txt_DataSource.Enabled = false;
                            RemoveListViewItem(ContentType.EM_DATAFDB);
                        }                        
                        CheckFDBNodes();
                        break;
                    case "nodeLUAScript":                        //fdb-lua
                        // LUAScript has no source choice: its source is always ResourcePath\fdb,
                        // taken in GetTaskSource.
                        status = trv_Resource.Nodes[0].Nodes["nodeLUAScript"].Checked;
                        ChangeServerPath();                       
                        if (status) {
                            AddListViewItem(ContentType.EM_LUAFDB);
                        } else {
                            RemoveListViewItem(ContentType.EM_LUAFDB);                            
                        }                       
                        CheckFDBNodes();
                        break;
                    case "nodeModel":                       //fdb-model
                        // model mirrors data, using ModelPath and the model source controls.
                        status = trv_Resource.Nodes[0].Nodes["nodeModel"].Checked;
                        ChangeServerPath();                        
                        if (status) {
                            rdoModel_Client.Enabled = true;
                            rdoModel_Server.Enabled = true;
                            txt_ModelSource.Enabled = true;
                            txt_ModelSource.Text = ModelPath;
                            AddListViewItem(ContentType.EM_MODELFDB);
                        } else {
                            rdoModel_Client.Enabled = false;
                            rdoModel_Server.Enabled = false;
                            txt_ModelSource.Text = string.Empty;
                            txt_ModelSource.Enabled = false;
                            RemoveListViewItem(ContentType.EM_MODELFDB);
                        }                      
                        CheckFDBNodes();
                        break;
                    default:
                        MessageBox.Show(string.Format("Wrong tree node name: {0}", e.Node.Name));
                        break;
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message + "\r\nat trv_Resource_AfterCheck");
            }
        }

        /// <summary>
        /// RadioButton raises CheckedChanged both for the button losing the check and for the one
        /// gaining it. Only the newly checked one acts, and only while the data node is ticked.
        /// Client source example: R\_TW\Client\1.2.3.0456.tw\fdb.
        /// </summary>
        private void rdoData_Client_CheckedChanged(object sender, EventArgs e) {
            try {
                if(rdoData_Client.Checked && trv_Resource.Nodes[0].Nodes["nodeData"].Checked) {
                    DataPath = string.Format(@"{0}\_{1}\Client\{2}.{3}\fdb", Transmission.ClientRootDir, cmb_DestName.SelectedItem.ToString().ToUpper(), txt_Version.Text, cmb_DestName.SelectedItem.ToString().ToLower());
                    txt_DataSource.Text = DataPath;
                    AddListViewItem(ContentType.EM_DATAFDB);
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message + "\r\nat rdoData_Client_CheckedChanged");
            }
        }

        /// <summary>
        /// The server source for data.fdb is ResourcePath\fdb. With the data node unticked the
        /// choice is ignored and DataPath is left as it was.
        /// </summary>
        private void rdoData_Server_CheckedChanged(object sender, EventArgs e) {
            try {
                if (rdoData_Server.Checked && trv_Resource.Nodes[0].Nodes["nodeData"].Checked) {
                    DataPath = Path.Combine(ResourcePath, "fdb");
                    txt_DataSource.Text = DataPath;
                    AddListViewItem(ContentType.EM_DATAFDB);
                } 
            } catch (Exception ex) {
                MessageBox.Show(ex.Message + "\r\nat rdoData_Server_CheckedChanged");
            }
        }

        /// <summary>
        /// The client source for model.fdb is the same folder as the client source for data.fdb.
        /// </summary>
        private void rdoModel_Client_CheckedChanged(object sender, EventArgs e) {
            try {
                if (rdoModel_Client.Checked && trv_Resource.Nodes[0].Nodes["nodeModel"].Checked) {
                    ModelPath = string.Format(@"{0}\_{1}\Client\{2}.{3}\fdb", Transmission.ClientRootDir, cmb_DestName.SelectedItem.ToString().ToUpper(), txt_Version.Text, cmb_DestName.SelectedItem.ToString().ToLower());
                    txt_ModelSource.Text = ModelPath;
                    AddListViewItem(ContentType.EM_MODELFDB);
                } 
            } catch (Exception ex) {
                MessageBox.Show(ex.Message + "\r\nat rdoModel_Client_CheckedChanged");
            }
        }

        /// <summary>
        /// The server source for model.fdb sits under BinaryPath (BinaryPath\fdb), unlike data.fdb,
        /// which uses ResourcePath.
        /// </summary>
        private void rdoModel_Server_CheckedChanged(object sender, EventArgs e) {
            try {
                if (rdoModel_Server.Checked && trv_Resource.Nodes[0].Nodes["nodeModel"].Checked) {
                    ModelPath = string.Format(@"{0}\fdb", BinaryPath);
                    txt_ModelSource.Text = ModelPath;
                    AddListViewItem(ContentType.EM_MODELFDB);
                } 
            } catch (Exception ex) {
                MessageBox.Show(ex.Message + "\r\nat rdoModel_Server_CheckedChanged");
            }
        }

        /// <summary>
        /// A typed data source is listed only when the folder exists. Empty or non-existent text
        /// leaves any existing row untouched.
        /// </summary>
        private void txt_DataSource_TextChanged(object sender, EventArgs e) {
            try {
                if (Directory.Exists(txt_DataSource.Text)) {
                    AddListViewItem(ContentType.EM_DATAFDB);
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message + "\r\nat txt_DataSource_TextChanged");
            }
        }

        /// <summary>
        /// Model counterpart of txt_DataSource_TextChanged.
        /// </summary>
        private void txt_ModelSource_TextChanged(object sender, EventArgs e) {
            try {
                if (Directory.Exists(txt_ModelSource.Text)) {
                    AddListViewItem(ContentType.EM_MODELFDB);
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message + "\r\nat txt_ModelSource_TextChanged");
            }
        }

        private void cmb_DestName_SelectedIndexChanged(object sender, EventArgs e) {
            bool status = false;
            try {
                // Client items need only a destination and a non-empty version here.
                // txt_Version_TextChanged, called next, narrows this to the version pattern.
                if (cmb_DestName.SelectedIndex > -1 && !string.IsNullOrEmpty(txt_Version.Text))
                    status = true;
                EnableClientControls(status);
                // The version rules and the server folder for this destination are worked out
                // again, whichever of the two was set first.
                txt_Version_TextChanged(null, null);
                txt_Other_TextChanged(null, null);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message + "\r\nat cmb_DestName_SelectedIndexChanged");
            }
        }

        /// <summary>
        /// Selecting a server stores its Binary and Resource folders and resets both fdb sources to
        /// ResourcePath\fdb. Server controls are enabled only when a destination and a version are
        /// also set. At index -1 nothing is stored and the controls are disabled, which also clears
        /// UploadDirName and DestName. Errors are rethrown instead of shown.
        /// </summary>
        private void cmb_Server_SelectedIndexChanged(object sender, EventArgs e) {
            bool status = false;
            try {
                if (cmb_Server.SelectedIndex > -1) {
                    if (cmb_DestName.SelectedIndex > -1 && !string.IsNullOrEmpty(txt_Version.Text))
                        status = true;
                    // SelectedValue is the DataValue member of the bound ComboBoxData, so it has
                    // to be a StructServerPath.
                    NewTask.BinaryPath = ((StructServerPath)cmb_Server.SelectedValue).Binary;
                    NewTask.ResourcePath = ((StructServerPath)cmb_Server.SelectedValue).Resource;
                    NewTask.DataPath = Path.Combine(NewTask.ResourcePath, "fdb");
                    NewTask.ModelPath = Path.Combine(NewTask.ResourcePath, "fdb");
                }
                EnableServerControls(status);
            } catch (Exception ex) {
                throw new Exception(ex.Message + "\r\nat cmb_Server_SelectedIndexChanged");
            }
        }

        /// <summary>
        /// Validates the version and sets the server-side base folder. The pattern wants three
        /// dot-separated digit groups followed by exactly four digits, e.g. 1.2.3.0456. Anything
        /// else disables both groups of items.
        /// </summary>
        private void txt_Version_TextChanged(object sender, EventArgs e) {
            try {
                Regex regex = new Regex(@"^\d*\.\d*\.\d*\.\d{4}$");
                if (!regex.IsMatch(txt_Version.Text)) {
                    EnableClientControls(false);
                    EnableServerControls(false);
                    return;
                }

                if (!string.IsNullOrEmpty(txt_Version.Text) && cmb_DestName.SelectedIndex > -1) {
                    EnableClientControls(true);
                    if (cmb_Server.SelectedIndex > -1) {
                        EnableServerControls(true);
                    }
                    // DestPath drops the last version part. For destination tw and version
                    // 1.2.3.0456, LastIndexOf('.') is 5, so the result is ServerRootDir\_TW\1.2.3.
                    // Rows already listed are not rewritten here; their targets change on the next
                    // ChangeServerPath.
                    NewTask.DestPath = Transmission.ServerRootDir + "\\_" + cmb_DestName.SelectedItem.ToString().ToUpper() + "\\" + txt_Version.Text.Substring(0, txt_Version.Text.LastIndexOf('.'));
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message + "\r\nat txt_Version_TextChanged");
            }
        }

        /// <summary>
        /// Enables Add for non-empty text only when a destination is chosen and the text names an
        /// existing file or folder. Otherwise the button's state is left as it was, and
        /// btn_Add_Click checks the path again.
        /// </summary>
        private void txt_Other_TextChanged(object sender, EventArgs e) {
            string source = txt_Other.Text;
            try {
                if (string.IsNullOrEmpty(source)) {
                    btn_Add.Enabled = false;
                } else {
                    if (cmb_DestName.SelectedIndex < 0 || !(Directory.Exists(source) || File.Exists(source)))
                        return;
                    btn_Add.Enabled = true;
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message + "\r\nat txt_Other_TextChanged");
            }
        }

        private void btn_Add_Click(object sender, EventArgs e) {
            string source = txt_Other.Text;
            try {
                if (Directory.Exists(source) || File.Exists(source)) {
                    AddListViewItem_Other(source);
                } else {
                    MessageBox.Show("路徑不存在！");
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message + "\r\nat btn_Add_Click");
            }
        }

        /// <summary>
        /// Transmission.NewTask is reset before the rows are raised. Any exception, including a
        /// missing SendContent or SendTask handler, stops the loop, shows a message and leaves the
        /// form open.
        /// </summary>
        private void btn_Send_Click(object sender, EventArgs e) {
            try {
                Transmission.NewTask = null;
                foreach (ListViewItem lvItem in lvw_UploadList.Items) {
                    // Rows added by path carry the source string as their Tag, so Tag text equals
                    // the source column; those are sent as EM_OTHER. All other rows carry their
                    // ContentType in Tag.
                    if (string.Equals(lvItem.Tag.ToString(), lvItem.SubItems[1].Text)) {
                        SendContent.Invoke(ContentType.EM_OTHER, lvItem.SubItems[1].Text, lvItem.SubItems[2].Text);
                    } else {
                        SendContent.Invoke((ContentType)lvItem.Tag, lvItem.SubItems[1].Text, lvItem.SubItems[2].Text);
                    }
                }
                
                // The task name is built from the upper-case destination and UploadDirName alone.
                // The DestName suffix appears only in each row's target.
                SendTask.Invoke(cmb_DestName.SelectedItem.ToString().ToUpper(), UploadDirName);

                Close();
            } catch (Exception ex) {
                MessageBox.Show(ex.Message + "\r\nat btn_Send_Click");
            }
        }

        /// <summary>
        /// A right click removes the selected row. For a row tagged with a ContentType, ResetOption
        /// first unticks the matching option, and that option's handler removes the row and updates
        /// the parent boxes. A typed-path row, whose Tag equals its source text, is only removed.
        /// </summary>
        private void lvw_UploadList_MouseClick(object sender, MouseEventArgs e) {
            if (lvw_UploadList.SelectedItems == null)
                return;
            try {
                if (e.Button == MouseButtons.Right) {
                    ListViewItem selectItem = lvw_UploadList.SelectedItems[0];
                    if (!object.Equals(selectItem.Tag, selectItem.SubItems[1].Text)) {
                        ResetOption((ContentType)selectItem.Tag);
                    }
                    lvw_UploadList.Items.Remove(selectItem);
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message + "\r\nat lvw_UploadList_MouseClick");
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Derives the master box from its three children. The flag is held during the change so
        /// chk_ServerPatch_CheckedChanged does not push the new state back down. Without it,
        /// unticking Binary would untick the master, which would then untick GlobalDB and Resource.
        /// </summary>
        private void Check_chk_ServerPatch() {
            NewTask.chk_ServerPatch_Flag = true;
            if (chk_Binary.Checked && chk_GlobalDB.Checked && chk_Resource.Checked) {
                if (!chk_ServerPatch.Checked)
                    chk_ServerPatch.Checked = true;
            } else if (!chk_Binary.Checked || !chk_GlobalDB.Checked || !chk_Resource.Checked) {
                if (chk_ServerPatch.Checked)
                    chk_ServerPatch.Checked = false;
            }
            NewTask.chk_ServerPatch_Flag = false;
        }

        /// <summary>
        /// Derives Resource from the fdb and wdb nodes the same way. The flag is cleared on both
        /// the normal and the failing path, so an error does not stop Resource from pushing down
        /// later.
        /// </summary>
        private void Check_chk_Resource() {
            NewTask.chk_Resource_Flag = true;
            try {
                if (trv_Resource.Nodes["nodeFdb"].Checked && trv_Resource.Nodes["nodeWdb"].Checked) {
                    if (!chk_Resource.Checked)
                        chk_Resource.Checked = true;
                } else if (!trv_Resource.Nodes["nodeFdb"].Checked || !trv_Resource.Nodes["nodeWdb"].Checked) {
                    if (chk_Resource.Checked)
                        chk_Resource.Checked = false;
                }
            } catch (Exception ex) {
                NewTask.chk_Resource_Flag = false;
                throw new Exception(ex.Message + "\r\nat Check_chk_Resource");
            }
            NewTask.chk_Resource_Flag = false;
        }
        
        /// <summary>
        /// Ticks the fdb node only when data, LUAScript and model are all ticked. Holding
        /// nodeFdb_Flag stops the fdb AfterCheck from pushing its new state down. Without it,
        /// unticking data would untick fdb, and then LUAScript and model too.
        /// </summary>
        private void CheckFDBNodes() {
            try {
                NewTask.nodeFdb_Flag = true;
                if (trv_Resource.Nodes[0].Nodes["nodeData"].Checked &&
                    trv_Resource.Nodes[0].Nodes["nodeLUAScript"].Checked &&
                    trv_Resource.Nodes[0].Nodes["nodeModel"].Checked) {
                    if (!trv_Resource.Nodes[0].Checked)
                        trv_Resource.Nodes[0].Checked = true;
                } else if (!trv_Resource.Nodes[0].Nodes["nodeData"].Checked ||
                    !trv_Resource.Nodes[0].Nodes["nodeLUAScript"].Checked ||
                    !trv_Resource.Nodes[0].Nodes["nodeModel"].Checked) {
                    if (trv_Resource.Nodes[0].Checked)
                        trv_Resource.Nodes[0].Checked = false;
                }
                NewTask.nodeFdb_Flag = false;
            } catch (Exception ex) {
                throw new Exception(ex.Message + "\r\nat CheckFDBNodes");
            }
        }
        
        /// <summary>
        /// Enables or disables the three client items. Their ticked state and listed rows are left
        /// as they are.
        /// </summary>
        private void EnableClientControls(bool enable) {
            if (chk_FullClient.Enabled != enable)
                chk_FullClient.Enabled = enable;
            if (chk_SlimClient.Enabled != enable)
                chk_SlimClient.Enabled = enable;
            if (chk_ClientPatch.Enabled != enable)
                chk_ClientPatch.Enabled = enable;
        }

        /// <summary>
        /// Enables or disables the server items and the tree. Disabling also clears UploadDirName
        /// and DestName, so the next ChangeServerPath builds a fresh date-and-version folder name.
        /// </summary>
        private void EnableServerControls(bool enable) {
            if (chk_ServerPatch.Enabled != enable)
                chk_ServerPatch.Enabled = enable;
            if (chk_Binary.Enabled != enable)
                chk_Binary.Enabled = enable;
            if (chk_GlobalDB.Enabled != enable)
                chk_GlobalDB.Enabled = enable;
            if (chk_Resource.Enabled != enable)
                chk_Resource.Enabled = enable;
            if (trv_Resource.Enabled != enable)
                trv_Resource.Enabled = enable;
            if (!enable) {
                NewTask.UploadDirName = string.Empty;
                NewTask.DestName = string.Empty;
            }
        }

        /// <summary>
        /// Display name for a typed row. Types not listed return an empty string, which makes
        /// AddListViewItem skip them.
        /// </summary>
        private string GetTaskTypeName(ContentType type) {
            string name = string.Empty;
            switch (type) {
                case ContentType.EM_FULLCLIENT:                    //Full Client
                    name = "Full Client";
                    break;
                case ContentType.EM_SLIMCLIENT:                    //Slim Client
                    name = "Slim Client";
                    break;
                case ContentType.EM_CLIENTPATCH:                    //Client Path
                    name = "Client Path";
                    break;
                case ContentType.EM_BINARY:                        //Binary
                    name = "Binary";
                    break;
                case ContentType.EM_GLOBALDB:                      //GlobalDB
                    name = "GlobalDB";
                    break;
                case ContentType.EM_DATAFDB:                      //fdb-data
                    name = "data.fdb";
                    break;
                case ContentType.EM_LUAFDB:
                    name = "LUAScript.fdb";
                    break;
                case ContentType.EM_MODELFDB:                     //fdb-model
                    name = "model.fdb";
                    break;
                case ContentType.EM_WDB:                           //wdb
                    name = "wdb";
                    break;
                default:                                        //other
                    break;
            }
            return name;
        }

        /// <summary>
        /// Source column for each type: text-box values for the client items and for data and
        /// model, and folders under the server paths for Binary, LUAScript and wdb. GlobalDB's
        /// source is a name made from the selected server's display name in upper case, not a
        /// folder, and it needs a selected server.
        /// </summary>
        private string GetTaskSource(ContentType type) {
            string source = string.Empty;
            switch (type) {
                case ContentType.EM_FULLCLIENT:                    //Full Client
                    source = txt_FullClient.Text;
                    break;
                case ContentType.EM_SLIMCLIENT:                    //Slim Client
                    source = txt_SlimClient.Text;
                    break;
                case ContentType.EM_CLIENTPATCH:                    //Client Path
                    source = txt_ClientPatch.Text;
                    break;
                case ContentType.EM_BINARY:                        //Binary
                    source = BinaryPath;
                    break;
                case ContentType.EM_GLOBALDB:                      //GlobalDB
                    source = "TW_GlobalDB_" + ((ComboBoxData)cmb_Server.SelectedItem).DataName.ToUpper();
                    break;
                case ContentType.EM_DATAFDB:                      //fdb-data
                    source = txt_DataSource.Text;
                    break;
                case ContentType.EM_LUAFDB:
                    source = Path.Combine(ResourcePath, "fdb");
                    break;
                case ContentType.EM_MODELFDB:                     //fdb-model
                    source = txt_ModelSource.Text;
                    break;
                case ContentType.EM_WDB:                           //wdb
                    source = Path.Combine(ResourcePath, "wdb");
                    break;
                default:                                        //other

                    break;
            }
            return source;
        }
        
        /// <summary>
        /// Target column. Client items are copied beside their source with the current month and
        /// day in front of the last folder name: R\_TW\Client\1.2.3.0456.tw becomes
        /// R\_TW\Client\MMdd_1.2.3.0456.tw.
        /// </summary>
        private string GetUploadPath(ContentType type) {
            string uploadLocation = string.Empty;
            switch (type) {
                case ContentType.EM_FULLCLIENT:                    //Full Client
                    uploadLocation = txt_FullClient.Text.Insert(txt_FullClient.Text.LastIndexOf('\\') + 1, DateTime.Now.ToString("MMdd") + "_");
                    break;
                case ContentType.EM_SLIMCLIENT:                    //Slim Client
                    uploadLocation = txt_SlimClient.Text.Insert(txt_SlimClient.Text.LastIndexOf('\\') + 1, DateTime.Now.ToString("MMdd") + "_");
                    break;
                case ContentType.EM_CLIENTPATCH:                    //Client Path
                    uploadLocation = txt_ClientPatch.Text.Insert(txt_ClientPatch.Text.LastIndexOf('\\') + 1, DateTime.Now.ToString("MMdd") + "_");
                    break;
                case ContentType.EM_BINARY:                        //Binary
                    // Server items first create DestPath if needed, so this call writes to disk.
                    // They then aim at a subfolder of DestPath\UploadDirName+DestName. Example:
                    // DestPath S\_TW\1.2.3, UploadDirName MMdd_1.2.3.0456 and DestName (bi) give
                    // S\_TW\1.2.3\MMdd_1.2.3.0456(bi)\Binary.
                    if (!Directory.Exists(NewTask.DestPath))
                        Directory.CreateDirectory(NewTask.DestPath);
                    uploadLocation = string.Format(@"{0}\{1}{2}\Binary", NewTask.DestPath, NewTask.UploadDirName, NewTask.DestName);
                    break;
                case ContentType.EM_GLOBALDB:                      //GlobalDB
                    if (!Directory.Exists(NewTask.DestPath))
                        Directory.CreateDirectory(NewTask.DestPath);
                    uploadLocation = string.Format(@"{0}\{1}{2}\Database", NewTask.DestPath, NewTask.UploadDirName, NewTask.DestName);
                    break;
                // data, LUAScript and model all share the Resource\fdb target.
                case ContentType.EM_DATAFDB:                       //fdb-data
                    if (!Directory.Exists(NewTask.DestPath))
                        Directory.CreateDirectory(NewTask.DestPath);
                    uploadLocation = string.Format(@"{0}\{1}{2}\Resource\fdb", NewTask.DestPath, NewTask.UploadDirName, NewTask.DestName);
                    break;
                case ContentType.EM_LUAFDB:
                    if (!Directory.Exists(NewTask.DestPath))
                        Directory.CreateDirectory(NewTask.DestPath);
                    uploadLocation = string.Format(@"{0}\{1}{2}\Resource\fdb", NewTask.DestPath, NewTask.UploadDirName, NewTask.DestName);
                    break;
                case ContentType.EM_MODELFDB:                      //fdb-model
                    if (!Directory.Exists(NewTask.DestPath))
                        Directory.CreateDirectory(NewTask.DestPath);
                    uploadLocation = string.Format(@"{0}\{1}{2}\Resource\fdb", NewTask.DestPath, NewTask.UploadDirName, NewTask.DestName);
                    break;
                case ContentType.EM_WDB:                            //wdb
                    if (!Directory.Exists(NewTask.DestPath))
                        Directory.CreateDirectory(NewTask.DestPath);
                    uploadLocation = string.Format(@"{0}\{1}{2}\Resource\wdb", NewTask.DestPath, NewTask.UploadDirName, NewTask.DestName);
                    break;
                default:                                        //other
                    break;
            }
            return uploadLocation;
        }

        /// <summary>
        /// Grows the folder suffix inside parentheses. Empty plus bi gives (bi). (bi) plus db
        /// inserts before the last ')' to give (bi,db).
        /// </summary>
        private void AdjustDestName(ref string temp, string name) {
            try {
                if (string.IsNullOrEmpty(temp)) {
                    temp = string.Format("({0})", name);
                } else {
                    temp = temp.Insert(temp.LastIndexOf(')'), "," + name);
                }
            } catch (Exception ex) {
                throw new Exception(ex.Message + "\r\nat AdjustDestName");
            }
        }
        
        /// <summary>
        /// Recomputes DestName from the ticked server items, refreshes every server row, then fixes
        /// UploadDirName and announces the folder. Each item has a bit: Binary 32, GlobalDB 16,
        /// data 8, LUAScript 4, model 2, wdb 1.
        /// </summary>
        private void ChangeServerPath() {
            int index = 0;
            string temp = string.Empty;
            NewTask.DestName = string.Empty;
            try {
                if (chk_Binary.Checked) {
                    index += 32;
                }
                if (chk_GlobalDB.Checked) {
                    index += 16;
                }
                if (trv_Resource.Nodes[0].Nodes["nodeData"].Checked) {
                    index += 8;
                }
                if (trv_Resource.Nodes[0].Nodes["nodeLUAScript"].Checked) {
                    index += 4;
                }
                if (trv_Resource.Nodes[0].Nodes["nodeModel"].Checked) {
                    index += 2;
                }
                if (trv_Resource.Nodes["nodeWdb"].Checked) {
                    index += 1;
                }
                // All six ticked gives no suffix at all.
                if (index == 63) {      //全部勾選，資料夾不加後綴
                    index -= 63;
                    temp = string.Empty;
                }
                if (index >= 32) {      //Binary
                    index -= 32;
                    AdjustDestName(ref temp, "bi");
                }
                if (index >= 16) {      //GlobalDB
                    index -= 16;
                    AdjustDestName(ref temp, "db");
                }
                // The ==15 test must come before >=14. The four resource parts together give re,
                // but if >=14 went first, 15 would yield fdb and then wdb. Example: Binary, data
                // and model give 42, so bi leaves 10, then data, then model: (bi,data,model).
                // Binary, GlobalDB and the three fdb parts give 62: bi, db, then 14 gives fdb, so
                // (bi,db,fdb).
                if (index == 15) {      //Fdb全部勾選，資料夾命名為re
                    index -= 15;
                    AdjustDestName(ref temp, "re");
                }
                if (index >= 14) {      //Fdb
                    index -= 14;
                    AdjustDestName(ref temp, "fdb");
                }
                if (index >= 8) {       //data
                    index -= 8;
                    AdjustDestName(ref temp, "data");
                }
                if (index >= 4) {       //lua
                    index -= 4;
                    AdjustDestName(ref temp, "lua");
                }
                if (index >= 2) {       //model
                    index -= 2;
                    AdjustDestName(ref temp, "model");
                }
                if (index == 1) {       //wdb
                    AdjustDestName(ref temp, "wdb");
                }
                
                NewTask.DestName = temp;
            } catch (Exception ex) {
                throw new Exception(ex.Message + "\r\nat ChangeServerPath-1");
            }

            // Server rows are refreshed with the new suffix. Client and typed-path rows are
            // skipped, as their targets do not depend on it.
            foreach (ListViewItem lvItem in lvw_UploadList.Items) {  
                try {
                    // Rows added by path hold their source in Tag and are skipped like Other rows.
                    ContentType type = lvItem.Tag is ContentType ? (ContentType)lvItem.Tag : ContentType.EM_OTHER;
                    if (type == ContentType.EM_OTHER || type == ContentType.EM_FULLCLIENT || type == ContentType.EM_SLIMCLIENT || type == ContentType.EM_CLIENTPATCH)
                        continue;
                    lvItem.SubItems[1].Text = GetTaskSource(type);
                    lvItem.SubItems[2].Text = GetUploadPath(type);
                } catch (Exception ex) {
                    throw new Exception(ex.Message + "\r\nat ChangeServerPath-2");
                }
            }

            try {
                // The folder name is fixed as MMdd_version the first time and kept until the
                // server controls are disabled; only DestName changes between calls. CheckFolder
                // needs a subscriber, or the call fails with the rethrown error.
                if (string.IsNullOrEmpty(UploadDirName)) {
                    UploadDirName = string.Format("{0}_{1}", DateTime.Now.ToString("MMdd"), txt_Version.Text);
                }
                CheckFolder.Invoke(string.Format(@"{0}\{1}{2}", NewTask.DestPath, NewTask.UploadDirName, NewTask.DestName));
            } catch (Exception ex) {
                throw new Exception(ex.Message + "\r\nat ChangeServerPath-3");
            }
        }

        /// <summary>
        /// Keeps at most one row per ContentType; an existing row is updated in place. If the name,
        /// source or target comes out empty, nothing is added; types without a name, such as
        /// EM_OTHER, are never listed here.
        /// </summary>
        private void AddListViewItem(ContentType type) {
            string itemName = GetTaskTypeName(type);
            string source = GetTaskSource(type);
            string uploadLocation = GetUploadPath(type);
            
            if (string.IsNullOrEmpty(itemName) || string.IsNullOrEmpty(source) || string.IsNullOrEmpty(uploadLocation))
                return;

            foreach (ListViewItem lvItem in lvw_UploadList.Items) {
                try {
                    if (object.Equals(lvItem.Tag, type)) {
                        if (type == ContentType.EM_OTHER)
                            continue;
                        lvItem.SubItems[1].Text = source;
                        lvItem.SubItems[2].Text = uploadLocation;
                        return;
                    }
                } catch (Exception ex) {
                    throw new Exception(string.Format("{0} \r\nat AddListViewItem-1 \r\nType : {1}", ex.Message, type));
                }
            }

            ListViewItem newItem = null;
            try {
                newItem = new ListViewItem(new string[] { itemName, source, uploadLocation });
                newItem.Tag = type;
                lvw_UploadList.Items.Add(newItem);

                // A row has just been added, so the list is non-empty and Send becomes available.
                if (lvw_UploadList.Items.Count > 0)
                    btn_Send.Enabled = true;
            } catch (Exception ex) {
                throw new Exception(string.Format("{0} \r\nat AddListViewItem-2 \r\nType : {1}", ex.Message, type));
            }
        }

        /// <summary>
        /// Lists a typed file or folder as an Other row. Trailing backslashes are trimmed so the
        /// date prefix lands on the last name: D:\Files\tool\ becomes D:\Files\tool, with target
        /// D:\Files\MMdd_tool. A path without a backslash gets the prefix at the start. The trimmed
        /// source is also the Tag, which btn_Send_Click and the right-click handler use to tell
        /// these rows apart. Adding the same path again only refreshes its row.
        /// </summary>
        private void AddListViewItem_Other(string source) {
            if (string.IsNullOrEmpty(source)) return;

            source = source.TrimEnd('\\');
            string uploadLocation = source.Insert(source.LastIndexOf('\\') + 1, DateTime.Now.ToString("MMdd") + "_");

            foreach (ListViewItem lvItem in lvw_UploadList.Items) {
                try {
                    if (object.Equals(lvItem.Tag, source)) {
                        lvItem.SubItems[1].Text = source;
                        lvItem.SubItems[2].Text = uploadLocation;
                        return;
                    }
                } catch (Exception ex) {
                    throw new Exception(string.Format("{0} \r\nat AddListViewItem_Other-1 \r\nSource : {1}", ex.Message, source));
                }
            }
            
            ListViewItem newItem = null;
            try {
                newItem = new ListViewItem(new string[] { "Other", source, uploadLocation });
                newItem.Tag = source;
                lvw_UploadList.Items.Add(newItem);
                
                if (lvw_UploadList.Items.Count > 0)
                    btn_Send.Enabled = true;
            } catch (Exception ex) {
                throw new Exception(string.Format("{0} \r\nat AddListViewItem_Other-2 \r\nSource : {1}", ex.Message, source));
            }
        }

        /// <summary>
        /// Removes the first row tagged with this type and stops, because removing from the
        /// collection inside the foreach would break the enumeration. Send is disabled when no rows
        /// remain.
        /// </summary>
        private void RemoveListViewItem(ContentType type) {
            foreach (ListViewItem lvItem in lvw_UploadList.Items) {
                try {
                    if (object.Equals(lvItem.Tag, type)) {
                        lvw_UploadList.Items.Remove(lvItem);
                        break;
                    }
                } catch (Exception ex) {
                    throw new Exception(string.Format("{0} \r\nat AddListViewItem_Other", ex.Message));
                }
            }
            if (lvw_UploadList.Items.Count == 0)
                btn_Send.Enabled = false;
        }

        /// <summary>
        /// Unticks the option behind a row. The option's own handler removes the row and updates
        /// the parent boxes and DestName. Other rows are left alone.
        /// </summary>
        private void ResetOption(ContentType type) {
            switch (type) {
                case ContentType.EM_FULLCLIENT:
                    chk_FullClient.Checked = false;
                    break;
                case ContentType.EM_SLIMCLIENT:
                    chk_SlimClient.Checked = false;
                    break;
                case ContentType.EM_CLIENTPATCH:
                    chk_ClientPatch.Checked = false;
                    break;
                case ContentType.EM_BINARY:
                    chk_Binary.Checked = false;
                    break;
                case ContentType.EM_GLOBALDB:
                    chk_GlobalDB.Checked = false;
                    break;
                case ContentType.EM_DATAFDB:
                    trv_Resource.Nodes["nodeFdb"].Nodes["nodeData"].Checked = false;
                    break;
                case ContentType.EM_LUAFDB:
                    trv_Resource.Nodes["nodeFdb"].Nodes["nodeLUAScript"].Checked = false;
                    break;
                case ContentType.EM_MODELFDB:
                    trv_Resource.Nodes["nodeFdb"].Nodes["nodeModel"].Checked = false;
                    break;
                case ContentType.EM_WDB:
                    trv_Resource.Nodes["nodeWdb"].Checked = false;
                    break;
                default:                        //other
                    break;
            }
        }

        /// <summary>
        /// Renames the upload folder in the target of every server row, replacing the current
        /// UploadDirName+DestName text with dir. Called from a thread other than the list's, it
        /// re-posts itself to the UI thread with BeginInvoke and returns at once. Client and
        /// typed-path rows are skipped: "as ContentType?" yields null for a string Tag, and client
        /// types fall outside the case list.
        /// </summary>
        private void OnUpdateUploadDir(string dir) {
            try {
                if (lvw_UploadList.InvokeRequired) {
                    UpdateUploadDirNameEventHandler method = new UpdateUploadDirNameEventHandler(OnUpdateUploadDir);
                    lvw_UploadList.BeginInvoke(method, new object[] { dir });
                } else {
                    for (int i = 0; i < lvw_UploadList.Items.Count; i++) {
                        ListViewItem item = lvw_UploadList.Items[i];
                        switch (item.Tag as ContentType?) {
                            case ContentType.EM_GLOBALDB:
                            case ContentType.EM_BINARY:
                            case ContentType.EM_DATAFDB:
                            case ContentType.EM_LUAFDB:
                            case ContentType.EM_MODELFDB:
                            case ContentType.EM_WDB:
                                if (item.SubItems[2].Text.Contains(NewTask.UploadDirName + NewTask.DestName)) {
                                    item.SubItems[2].Text = item.SubItems[2].Text.Replace(NewTask.UploadDirName + NewTask.DestName, dir);
                                }
                                break;
                        }
                    }                   
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message + "\tat OnUpdateUploadDir");
            }
        }

        #endregion   

        #region Public Method
        
        /// <summary>
        /// Registers a server for the combo box. An empty name is ignored, and duplicates, as
        /// judged by ComboBoxData's equality, are not added. Call it before building a form, since
        /// the list is bound in the constructor.
        /// </summary>
        public static void AddComboBoxData(string Server,StructServerPath Path) {
            if (string.IsNullOrEmpty(Server)) return;
            if (ServerData == null)
                ServerData = new List<ComboBoxData>();
            ComboBoxData Data = new ComboBoxData(Server, Path);
            try {
                if (!ServerData.Contains(Data)) {
                    ServerData.Add(Data);
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message + "\tat AddComboBoxData");
            }
        }

        /// <summary>
        /// Static entry point for a new folder name. Empty names and the name already in use are
        /// ignored; otherwise every open form receives the name through UpdateUploadDir.
        /// </summary>
        public static void UpdateUploadDirName(string dir) {
            try {
                if (string.IsNullOrEmpty(dir)) return;               

                if (string.Equals(NewTask.UploadDirName + NewTask.DestName, dir)) return;

                UpdateUploadDir.Invoke(dir);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message + "\tat UpdateUploadDirName");
            }
        }

        #endregion

        protected override void Dispose(bool disposing) {
            // Unsubscribing is needed, or the static event would keep this form reachable and call
            // OnUpdateUploadDir on it after disposal. A new delegate with the same target and
            // method removes the one added in the constructor.
            UpdateUploadDir -= new UpdateUploadDirNameEventHandler(OnUpdateUploadDir);
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.Windows.Forms.TreeNode treeNode1 = new System.Windows.Forms.TreeNode("data");
            System.Windows.Forms.TreeNode treeNode2 = new System.Windows.Forms.TreeNode("LUAScript");
            System.Windows.Forms.TreeNode treeNode3 = new System.Windows.Forms.TreeNode("model");
            System.Windows.Forms.TreeNode treeNode4 = new System.Windows.Forms.TreeNode("fdb", new System.Windows.Forms.TreeNode[] {
            treeNode1,
            treeNode2,
            treeNode3});
            System.Windows.Forms.TreeNode treeNode5 = new System.Windows.Forms.TreeNode("wdb");
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.txt_Version = new System.Windows.Forms.TextBox();
            this.cmb_Server = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.cmb_DestName = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.rdoModel_Server = new System.Windows.Forms.RadioButton();
            this.rdoModel_Client = new System.Windows.Forms.RadioButton();
            this.panel1 = new System.Windows.Forms.Panel();
            this.rdoData_Server = new System.Windows.Forms.RadioButton();
            this.rdoData_Client = new System.Windows.Forms.RadioButton();
            this.chk_Resource = new System.Windows.Forms.CheckBox();
            this.chk_GlobalDB = new System.Windows.Forms.CheckBox();
            this.chk_Binary = new System.Windows.Forms.CheckBox();
            this.label6 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.trv_Resource = new System.Windows.Forms.TreeView();
            this.chk_ServerPatch = new System.Windows.Forms.CheckBox();
            this.txt_ClientPatch = new System.Windows.Forms.TextBox();
            this.txt_ModelSource = new System.Windows.Forms.TextBox();
            this.chk_ClientPatch = new System.Windows.Forms.CheckBox();
            this.txt_DataSource = new System.Windows.Forms.TextBox();
            this.txt_FullClient = new System.Windows.Forms.TextBox();
            this.chk_FullClient = new System.Windows.Forms.CheckBox();
            this.btn_Add = new System.Windows.Forms.Button();
            this.txt_Other = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.lvw_UploadList = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.btn_Send = new System.Windows.Forms.Button();
            this.txt_SlimClient = new System.Windows.Forms.TextBox();
            this.chk_SlimClient = new System.Windows.Forms.CheckBox();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel1.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this.txt_Version);
            this.groupBox1.Controls.Add(this.cmb_Server);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.cmb_DestName);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Location = new System.Drawing.Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(754, 69);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "上傳設定";
            // 
            // txt_Version
            // 
            this.txt_Version.Location = new System.Drawing.Point(584, 21);
            this.txt_Version.Name = "txt_Version";
            this.txt_Version.Size = new System.Drawing.Size(100, 22);
            this.txt_Version.TabIndex = 10;
            this.txt_Version.TextChanged += new System.EventHandler(this.txt_Version_TextChanged);
            // 
            // cmb_Server
            // 
            this.cmb_Server.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmb_Server.FormattingEnabled = true;
            this.cmb_Server.Location = new System.Drawing.Point(384, 21);
            this.cmb_Server.Name = "cmb_Server";
            this.cmb_Server.Size = new System.Drawing.Size(121, 20);
            this.cmb_Server.TabIndex = 9;
            this.cmb_Server.SelectedIndexChanged += new System.EventHandler(this.cmb_Server_SelectedIndexChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("PMingLiU", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.label3.Location = new System.Drawing.Point(534, 24);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(44, 12);
            this.label3.TabIndex = 8;
            this.label3.Text = "版號：";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("PMingLiU", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.label2.Location = new System.Drawing.Point(298, 24);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(80, 12);
            this.label2.TabIndex = 7;
            this.label2.Text = "Server來源：";
            // 
            // cmb_DestName
            // 
            this.cmb_DestName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmb_DestName.FormattingEnabled = true;
            this.cmb_DestName.Location = new System.Drawing.Point(143, 21);
            this.cmb_DestName.Name = "cmb_DestName";
            this.cmb_DestName.Size = new System.Drawing.Size(121, 20);
            this.cmb_DestName.TabIndex = 5;
            this.cmb_DestName.SelectedIndexChanged += new System.EventHandler(this.cmb_DestName_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("PMingLiU", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.label1.Location = new System.Drawing.Point(54, 24);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(83, 12);
            this.label1.TabIndex = 6;
            this.label1.Text = "上傳目的端：";
            // 
            // groupBox2
            // 
            this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox2.Controls.Add(this.panel2);
            this.groupBox2.Controls.Add(this.panel1);
            this.groupBox2.Controls.Add(this.chk_Resource);
            this.groupBox2.Controls.Add(this.chk_GlobalDB);
            this.groupBox2.Controls.Add(this.chk_Binary);
            this.groupBox2.Controls.Add(this.label6);
            this.groupBox2.Controls.Add(this.label5);
            this.groupBox2.Controls.Add(this.trv_Resource);
            this.groupBox2.Controls.Add(this.chk_ServerPatch);
            this.groupBox2.Controls.Add(this.txt_ClientPatch);
            this.groupBox2.Controls.Add(this.txt_ModelSource);
            this.groupBox2.Controls.Add(this.chk_ClientPatch);
            this.groupBox2.Controls.Add(this.txt_DataSource);
            this.groupBox2.Controls.Add(this.txt_SlimClient);
            this.groupBox2.Controls.Add(this.chk_SlimClient);
            this.groupBox2.Controls.Add(this.txt_FullClient);
            this.groupBox2.Controls.Add(this.chk_FullClient);
            this.groupBox2.Controls.Add(this.btn_Add);
            this.groupBox2.Controls.Add(this.txt_Other);
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Location = new System.Drawing.Point(12, 87);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(754, 428);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "上傳項目";
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.rdoModel_Server);
            this.panel2.Controls.Add(this.rdoModel_Client);
            this.panel2.Location = new System.Drawing.Point(402, 252);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(188, 31);
            this.panel2.TabIndex = 30;
            // 
            // rdoModel_Server
            // 
            this.rdoModel_Server.AutoSize = true;
            this.rdoModel_Server.Checked = true;
            this.rdoModel_Server.Enabled = false;
            this.rdoModel_Server.Location = new System.Drawing.Point(94, 10);
            this.rdoModel_Server.Name = "rdoModel_Server";
            this.rdoModel_Server.Size = new System.Drawing.Size(53, 16);
            this.rdoModel_Server.TabIndex = 0;
            this.rdoModel_Server.TabStop = true;
            this.rdoModel_Server.Text = "Server";
            this.rdoModel_Server.UseVisualStyleBackColor = true;
            this.rdoModel_Server.CheckedChanged += new System.EventHandler(this.rdoModel_Server_CheckedChanged);
            // 
            // rdoModel_Client
            // 
            this.rdoModel_Client.AutoSize = true;
            this.rdoModel_Client.Enabled = false;
            this.rdoModel_Client.Location = new System.Drawing.Point(3, 10);
            this.rdoModel_Client.Name = "rdoModel_Client";
            this.rdoModel_Client.Size = new System.Drawing.Size(51, 16);
            this.rdoModel_Client.TabIndex = 0;
            this.rdoModel_Client.TabStop = true;
            this.rdoModel_Client.Text = "Client";
            this.rdoModel_Client.UseVisualStyleBackColor = true;
            this.rdoModel_Client.CheckedChanged += new System.EventHandler(this.rdoModel_Client_CheckedChanged);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.rdoData_Server);
            this.panel1.Controls.Add(this.rdoData_Client);
            this.panel1.Location = new System.Drawing.Point(402, 191);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(188, 31);
            this.panel1.TabIndex = 31;
            // 
            // rdoData_Server
            // 
            this.rdoData_Server.AutoSize = true;
            this.rdoData_Server.Checked = true;
            this.rdoData_Server.Enabled = false;
            this.rdoData_Server.Location = new System.Drawing.Point(94, 9);
            this.rdoData_Server.Name = "rdoData_Server";
            this.rdoData_Server.Size = new System.Drawing.Size(53, 16);
            this.rdoData_Server.TabIndex = 0;
            this.rdoData_Server.TabStop = true;
            this.rdoData_Server.Text = "Server";
            this.rdoData_Server.UseVisualStyleBackColor = true;
            this.rdoData_Server.CheckedChanged += new System.EventHandler(this.rdoData_Server_CheckedChanged);
            // 
            // rdoData_Client
            // 
            this.rdoData_Client.AutoSize = true;
            this.rdoData_Client.Enabled = false;
            this.rdoData_Client.Location = new System.Drawing.Point(3, 9);
            this.rdoData_Client.Name = "rdoData_Client";
            this.rdoData_Client.Size = new System.Drawing.Size(51, 16);
            this.rdoData_Client.TabIndex = 0;
            this.rdoData_Client.TabStop = true;
            this.rdoData_Client.Text = "Client";
            this.rdoData_Client.UseVisualStyleBackColor = true;
            this.rdoData_Client.CheckedChanged += new System.EventHandler(this.rdoData_Client_CheckedChanged);
            // 
            // chk_Resource
            // 
            this.chk_Resource.AutoSize = true;
            this.chk_Resource.Enabled = false;
            this.chk_Resource.Location = new System.Drawing.Point(29, 191);
            this.chk_Resource.Name = "chk_Resource";
            this.chk_Resource.Size = new System.Drawing.Size(67, 16);
            this.chk_Resource.TabIndex = 27;
            this.chk_Resource.Text = "Resource";
            this.chk_Resource.UseVisualStyleBackColor = true;
            this.chk_Resource.CheckedChanged += new System.EventHandler(this.chk_Resource_CheckedChanged);
            // 
            // chk_GlobalDB
            // 
            this.chk_GlobalDB.AutoSize = true;
            this.chk_GlobalDB.Enabled = false;
            this.chk_GlobalDB.Location = new System.Drawing.Point(29, 169);
            this.chk_GlobalDB.Name = "chk_GlobalDB";
            this.chk_GlobalDB.Size = new System.Drawing.Size(71, 16);
            this.chk_GlobalDB.TabIndex = 28;
            this.chk_GlobalDB.Text = "GlobalDB";
            this.chk_GlobalDB.UseVisualStyleBackColor = true;
            this.chk_GlobalDB.CheckedChanged += new System.EventHandler(this.chk_GlobalDB_CheckedChanged);
            // 
            // chk_Binary
            // 
            this.chk_Binary.AutoSize = true;
            this.chk_Binary.Enabled = false;
            this.chk_Binary.Location = new System.Drawing.Point(29, 147);
            this.chk_Binary.Name = "chk_Binary";
            this.chk_Binary.Size = new System.Drawing.Size(56, 16);
            this.chk_Binary.TabIndex = 29;
            this.chk_Binary.Text = "Binary";
            this.chk_Binary.UseVisualStyleBackColor = true;
            this.chk_Binary.CheckedChanged += new System.EventHandler(this.chk_Binary_CheckedChanged);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(316, 266);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(80, 12);
            this.label6.TabIndex = 25;
            this.label6.Text = "model.fdb來源:";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(316, 204);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(70, 12);
            this.label5.TabIndex = 26;
            this.label5.Text = "data.fdb來源:";
            // 
            // trv_Resource
            // 
            this.trv_Resource.CheckBoxes = true;
            this.trv_Resource.Enabled = false;
            this.trv_Resource.ItemHeight = 17;
            this.trv_Resource.Location = new System.Drawing.Point(101, 204);
            this.trv_Resource.Name = "trv_Resource";
            treeNode1.Name = "nodeData";
            treeNode1.Text = "data";
            treeNode2.Name = "nodeLUAScript";
            treeNode2.Text = "LUAScript";
            treeNode3.Name = "nodeModel";
            treeNode3.Text = "model";
            treeNode4.Name = "nodeFdb";
            treeNode4.Text = "fdb";
            treeNode5.Name = "nodeWdb";
            treeNode5.Text = "wdb";
            this.trv_Resource.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            treeNode4,
            treeNode5});
            this.trv_Resource.Size = new System.Drawing.Size(201, 114);
            this.trv_Resource.TabIndex = 24;
            this.trv_Resource.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.trv_Resource_AfterCheck);
            // 
            // chk_ServerPatch
            // 
            this.chk_ServerPatch.AutoSize = true;
            this.chk_ServerPatch.Enabled = false;
            this.chk_ServerPatch.Font = new System.Drawing.Font("PMingLiU", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.chk_ServerPatch.Location = new System.Drawing.Point(17, 125);
            this.chk_ServerPatch.Name = "chk_ServerPatch";
            this.chk_ServerPatch.Size = new System.Drawing.Size(98, 16);
            this.chk_ServerPatch.TabIndex = 23;
            this.chk_ServerPatch.Text = "Server Patch:";
            this.chk_ServerPatch.UseVisualStyleBackColor = true;
            this.chk_ServerPatch.CheckedChanged += new System.EventHandler(this.chk_ServerPatch_CheckedChanged);
            // 
            // txt_ClientPatch
            // 
            this.txt_ClientPatch.Enabled = false;
            this.txt_ClientPatch.Location = new System.Drawing.Point(120, 80);
            this.txt_ClientPatch.Name = "txt_ClientPatch";
            this.txt_ClientPatch.Size = new System.Drawing.Size(406, 22);
            this.txt_ClientPatch.TabIndex = 19;
            this.txt_ClientPatch.TextChanged += new System.EventHandler(this.txt_ClientPatch_TextChanged);
            // 
            // txt_ModelSource
            // 
            this.txt_ModelSource.Enabled = false;
            this.txt_ModelSource.Location = new System.Drawing.Point(308, 286);
            this.txt_ModelSource.Name = "txt_ModelSource";
            this.txt_ModelSource.Size = new System.Drawing.Size(406, 22);
            this.txt_ModelSource.TabIndex = 20;
            this.txt_ModelSource.TextChanged += new System.EventHandler(this.txt_ModelSource_TextChanged);
            // 
            // chk_ClientPatch
            // 
            this.chk_ClientPatch.AutoSize = true;
            this.chk_ClientPatch.Enabled = false;
            this.chk_ClientPatch.Font = new System.Drawing.Font("PMingLiU", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.chk_ClientPatch.Location = new System.Drawing.Point(18, 82);
            this.chk_ClientPatch.Name = "chk_ClientPatch";
            this.chk_ClientPatch.Size = new System.Drawing.Size(96, 16);
            this.chk_ClientPatch.TabIndex = 17;
            this.chk_ClientPatch.Text = "Client Patch:";
            this.chk_ClientPatch.UseVisualStyleBackColor = true;
            this.chk_ClientPatch.CheckedChanged += new System.EventHandler(this.chk_ClientPatch_CheckedChanged);
            // 
            // txt_DataSource
            // 
            this.txt_DataSource.Enabled = false;
            this.txt_DataSource.Location = new System.Drawing.Point(308, 224);
            this.txt_DataSource.Name = "txt_DataSource";
            this.txt_DataSource.Size = new System.Drawing.Size(406, 22);
            this.txt_DataSource.TabIndex = 22;
            this.txt_DataSource.TextChanged += new System.EventHandler(this.txt_DataSource_TextChanged);
            // 
            // txt_FullClient
            // 
            this.txt_FullClient.Enabled = false;
            this.txt_FullClient.Location = new System.Drawing.Point(120, 21);
            this.txt_FullClient.Name = "txt_FullClient";
            this.txt_FullClient.Size = new System.Drawing.Size(406, 22);
            this.txt_FullClient.TabIndex = 21;
            this.txt_FullClient.TextChanged += new System.EventHandler(this.txt_FullClient_TextChanged);
            // 
            // chk_FullClient
            // 
            this.chk_FullClient.AutoSize = true;
            this.chk_FullClient.Enabled = false;
            this.chk_FullClient.Font = new System.Drawing.Font("PMingLiU", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.chk_FullClient.Location = new System.Drawing.Point(18, 23);
            this.chk_FullClient.Name = "chk_FullClient";
            this.chk_FullClient.Size = new System.Drawing.Size(88, 16);
            this.chk_FullClient.TabIndex = 18;
            this.chk_FullClient.Text = "Full Client:";
            this.chk_FullClient.UseVisualStyleBackColor = true;
            this.chk_FullClient.CheckedChanged += new System.EventHandler(this.chk_FullClient_CheckedChanged);
            // 
            // btn_Add
            // 
            this.btn_Add.Enabled = false;
            this.btn_Add.Location = new System.Drawing.Point(674, 372);
            this.btn_Add.Name = "btn_Add";
            this.btn_Add.Size = new System.Drawing.Size(72, 23);
            this.btn_Add.TabIndex = 16;
            this.btn_Add.Text = "加入";
            this.btn_Add.UseVisualStyleBackColor = true;
            this.btn_Add.Click += new System.EventHandler(this.btn_Add_Click);
            // 
            // txt_Other
            // 
            this.txt_Other.Location = new System.Drawing.Point(66, 372);
            this.txt_Other.Name = "txt_Other";
            this.txt_Other.Size = new System.Drawing.Size(602, 22);
            this.txt_Other.TabIndex = 15;
            this.txt_Other.TextChanged += new System.EventHandler(this.txt_Other_TextChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("PMingLiU", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.label4.Location = new System.Drawing.Point(16, 376);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(44, 12);
            this.label4.TabIndex = 14;
            this.label4.Text = "其它：";
            // 
            // groupBox3
            // 
            this.groupBox3.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox3.Controls.Add(this.lvw_UploadList);
            this.groupBox3.Location = new System.Drawing.Point(12, 521);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(754, 289);
            this.groupBox3.TabIndex = 2;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "準備上傳的資料";
            // 
            // lvw_UploadList
            // 
            this.lvw_UploadList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3});
            this.lvw_UploadList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvw_UploadList.FullRowSelect = true;
            this.lvw_UploadList.GridLines = true;
            this.lvw_UploadList.Location = new System.Drawing.Point(3, 18);
            this.lvw_UploadList.Name = "lvw_UploadList";
            this.lvw_UploadList.Size = new System.Drawing.Size(748, 268);
            this.lvw_UploadList.TabIndex = 0;
            this.lvw_UploadList.UseCompatibleStateImageBehavior = false;
            this.lvw_UploadList.View = System.Windows.Forms.View.Details;
            this.lvw_UploadList.MouseClick += new System.Windows.Forms.MouseEventHandler(this.lvw_UploadList_MouseClick);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "項目";
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "來源目錄或檔案";
            this.columnHeader2.Width = 300;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "目標目錄";
            this.columnHeader3.Width = 383;
            // 
            // btn_Send
            // 
            this.btn_Send.Enabled = false;
            this.btn_Send.Location = new System.Drawing.Point(683, 819);
            this.btn_Send.Name = "btn_Send";
            this.btn_Send.Size = new System.Drawing.Size(75, 23);
            this.btn_Send.TabIndex = 3;
            this.btn_Send.Text = "送出";
            this.btn_Send.UseVisualStyleBackColor = true;
            this.btn_Send.Click += new System.EventHandler(this.btn_Send_Click);
            // 
            // txt_SlimClient
            // 
            this.txt_SlimClient.Enabled = false;
            this.txt_SlimClient.Location = new System.Drawing.Point(120, 49);
            this.txt_SlimClient.Name = "txt_SlimClient";
            this.txt_SlimClient.Size = new System.Drawing.Size(406, 22);
            this.txt_SlimClient.TabIndex = 21;
            this.txt_SlimClient.TextChanged += new System.EventHandler(this.txt_SlimClient_TextChanged);
            // 
            // chk_SlimClient
            // 
            this.chk_SlimClient.AutoSize = true;
            this.chk_SlimClient.Enabled = false;
            this.chk_SlimClient.Font = new System.Drawing.Font("PMingLiU", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(136)));
            this.chk_SlimClient.Location = new System.Drawing.Point(18, 51);
            this.chk_SlimClient.Name = "chk_SlimClient";
            this.chk_SlimClient.Size = new System.Drawing.Size(91, 16);
            this.chk_SlimClient.TabIndex = 18;
            this.chk_SlimClient.Text = "Slim Client:";
            this.chk_SlimClient.UseVisualStyleBackColor = true;
            this.chk_SlimClient.CheckedChanged += new System.EventHandler(this.chk_SlimClient_CheckedChanged);
            // 
            // NewTask
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(778, 854);
            this.Controls.Add(this.btn_Send);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.Name = "NewTask";
            this.Text = "新任務";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

    }
}
