/*
 * Exercises the host's MyFTP.FTP class against a local FTP server rooted in a temp folder. The
 * type is loaded by name from the host assembly and each method is called by reflection, with
 * paths relative to the working folder /Patch given to the constructor. Every result is checked
 * against the server's files on disk.
 */
extern alias host;
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace UploadTests
{
    /// <summary>MyFTP.FTP's calls besides Upload, against the real FTP server.</summary>
    public class FtpHelperTests
    {
        [Fact]
        public void ListDownloadDateRemoveCheckAndCreateFolders()
        {
            using (FtpServer server = new FtpServer())
            {
                Directory.CreateDirectory(server.Root + "/Patch");
                File.WriteAllText(server.Root + "/Patch/a.zip", "archive");
                File.SetLastWriteTime(server.Root + "/Patch/a.zip", new DateTime(2026, 1, 31, 14, 5, 0));
                Type type = typeof(host::UploadHost.Log).Assembly.GetType("MyFTP.FTP");
                object ftp = Activator.CreateInstance(type, "127.0.0.1", "upload", "secret", "/Patch", server.Port, 1);
                // Finds the method by name alone, so an overloaded name would make GetMethod
                // throw.
                Func<string, object[], object> call = (name, args) => type.GetMethod(name).Invoke(ftp, args);

                Assert.Equal(new[] { "a.zip" }, (string[])call("GetFileList", new object[0]));
                // The modification time set above comes back as one long made of its year, month,
                // day, hour, minute and second digits.
                Assert.Equal(20260131140500L, call("GetLastModified", new object[] { "a.zip" }));
                string local = Temp.NewDir();
                // Downloads into the local folder under the same file name.
                Assert.True((bool)call("Download", new object[] { local, "a.zip" }));
                Assert.Equal("archive", File.ReadAllText(local + "/a.zip"));

                // CheckPath and CreateDir take absolute paths. CreateDir makes every missing level
                // of a nested path.
                Assert.True((bool)call("CheckPath", new object[] { "/Patch" }));
                Assert.False((bool)call("CheckPath", new object[] { "/Missing" }));
                Assert.True((bool)call("CreateDir", new object[] { "/New/Sub" }));
                Assert.True(Directory.Exists(server.Root + "/New/Sub"));

                Assert.True((bool)call("Remove", new object[] { "a.zip" }));
                Assert.False(File.Exists(server.Root + "/Patch/a.zip"));

                File.WriteAllText(local + "/b.zip", "upload");
                // Upload makes the folder "Up" under the working folder /Patch and puts the file
                // in it.
                Assert.True((bool)call("Upload", new object[] { "Up", local + "/b.zip" }));
                Assert.Equal("upload", File.ReadAllText(server.Root + "/Patch/Up/b.zip"));
            }
        }
    }
}
