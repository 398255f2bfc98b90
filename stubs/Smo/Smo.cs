// Stand-in for SQL Server and the SQL Server Management Objects (SMO) that Database_Backup calls.
// No SQL Server runs here: the server name stands for an instance folder on this machine that
// holds one file <database>.mdf per database, and a backup writes a copy of that file.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.SqlServer.Management.Common
{
    public class ServerConnection
    {
        public string ServerInstance;
        public string Login;
        public string Password;

        public ServerConnection(string serverInstance, string login, string password)
        {
            ServerInstance = serverInstance;
            Login = login;
            Password = password;
        }
    }
}

namespace Microsoft.SqlServer.Management.Smo
{
    using Microsoft.SqlServer.Management.Common;

    public enum BackupActionType { Database }

    public enum DeviceType { File }

    public class Server
    {
        public ServerConnection ConnectionContext;

        public Server(ServerConnection connection)
        {
            ConnectionContext = connection;
        }
    }

    public class BackupDeviceItem
    {
        public string Name;
        public DeviceType DeviceType;

        public BackupDeviceItem(string name, DeviceType deviceType)
        {
            Name = name;
            DeviceType = deviceType;
        }
    }

    public class Backup
    {
        public BackupActionType Action;
        public string Database;
        public bool Incremental;
        public bool Initialize;
        public int PercentCompleteNotification;
        public List<BackupDeviceItem> Devices = new List<BackupDeviceItem>();

        public void SqlBackup(Server server)
        {
            string dataFile = Path.Combine(server.ConnectionContext.ServerInstance, Database + ".mdf");
            if (!File.Exists(dataFile))
                throw new InvalidOperationException(string.Format("Backup failed for Server '{0}': database '{1}' does not exist.",
                    server.ConnectionContext.ServerInstance, Database));
            foreach (BackupDeviceItem device in Devices)
                File.Copy(dataFile, device.Name, Initialize);
        }
    }
}
