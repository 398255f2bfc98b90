/*
 * Runs a full SQL Server backup of one database through SMO, using the server name and login given
 * to the constructor, and returns the path of the .bak file it wrote. Any failure is rethrown to
 * the caller.
 */
using System;
using System.IO;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;

namespace MyDBBackup
{
    class Database_Backup
    {
        string DBServer;
        string User;
        string Password;

        public Database_Backup(string strServer,string strUser,string strPassword)
        {
            DBServer = strServer;
            User = strUser;
            Password = strPassword;
        }

        public string BackupDatabase(string folder, string name,string country)
        {
            try
            {
                var conn = new ServerConnection(DBServer, User, Password);
                var server = new Server(conn);
                var backup = new Backup();

                // The name carries a timestamp to the minute: database "Sales" for country "TW"
                // backed up at 14:05 gives "Sales_yyyy-MM-dd-1405_For TW.bak" inside folder.
                string backupFile = Path.Combine(folder, name + "_" + DateTime.Now.ToString("yyyy-MM-dd-HHmm") + "_For " + country + ".bak");

                backup.Action = BackupActionType.Database;
                backup.Database = name;
                backup.Incremental = false;
                backup.Devices.Add(new BackupDeviceItem(backupFile, DeviceType.File));
                // Initialize overwrites any backup sets already in the file, so a second run
                // within the same minute replaces the first.
                backup.Initialize = true;
                backup.PercentCompleteNotification = 10;
                // Blocks until the backup finishes. The SQL Server service writes the file, so
                // folder is resolved on the server's machine.
                backup.SqlBackup(server);

                return backupFile;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
