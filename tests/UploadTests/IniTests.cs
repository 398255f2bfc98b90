extern alias client;
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace UploadTests
{
    /// <summary>The profile rules both programs' settings rest on, through IniFunc.Ini.</summary>
    public class IniTests
    {
        private static object Call(string method, params object[] args)
        {
            Type ini = typeof(client::UploadFiles.Form1).Assembly.GetType("IniFunc.Ini");
            return ini.GetMethod(method, BindingFlags.Public | BindingFlags.Static).Invoke(null, args);
        }

        [Fact]
        public void ProfileRules()
        {
            string dir = Temp.NewDir();
            string file = Path.Combine(dir, "Test.ini");
            File.WriteAllText(file, "; settings\n[BOOT]\n Port = 4321abc \nHostIP=  10.0.0.1  \n\n[Other]\nKey=1\n");
            Environment.CurrentDirectory = dir;
            Call("SetPath", @".\Test.ini");

            Assert.Equal(4321, Call("ReadInt", "boot", "port", 54321));
            Assert.Equal("10.0.0.1", Call("Read", "Boot", "HostIP", ""));
            Assert.Equal(54321, Call("ReadInt", "BOOT", "Missing", 54321));
            Assert.Equal("none", Call("Read", "Missing", "HostIP", "none"));

            Call("Write", "boot", "HostIP", "127.0.0.1");
            Call("Write", "BOOT", "Added", "yes");
            Call("Write", "New", "Key", "2");
            Assert.Equal("127.0.0.1", Call("Read", "BOOT", "HostIP", ""));
            Assert.Equal(new[] { "; settings", "[BOOT]", " Port = 4321abc ", "HostIP=127.0.0.1", "Added=yes", "", "[Other]", "Key=1", "[New]", "Key=2" },
                File.ReadAllText(file).Replace("\r", "").TrimEnd('\n').Split('\n'));

            object[] args = { null };
            Assert.Equal(0, Call("GetAllSectionNames", args));
            Assert.Equal(new[] { "BOOT", "Other", "New" }, (string[])args[0]);

            Call("SetPath", Path.Combine(dir, "Absent.ini"));
            Assert.Equal("def", Call("Read", "BOOT", "HostIP", "def"));
        }
    }
}
