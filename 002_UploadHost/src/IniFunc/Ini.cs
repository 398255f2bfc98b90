/*
 * Wraps the Windows private-profile (INI) functions from kernel32 behind static methods that all
 * work on one file, whose path is kept in the shared static strFilePath. SetPath has to run before
 * any read or write, because every call passes strFilePath as the file name and it starts out
 * empty. Read, ReadInt and Write hand section, key and default straight to the API.
 * GetAllSectionNames copies the API's null-separated name list out of unmanaged memory into a
 * string array.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Runtime.CompilerServices;

namespace IniFunc
{
    class Ini
    {
        /// <summary>
        /// Shared by every method in the class and set only by SetPath.
        /// </summary>
        public static string strFilePath = "";

        [DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern int GetPrivateProfileInt(string lpApplicationName, string lpKeyName, int nDefault, string lpFileName);
        [DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        public static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        public static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
        [DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        public static extern int GetPrivateProfileSectionNames(IntPtr lpszReturnBuffer, int nSize, string filePath);

        public static void SetPath(string strPath)
        {
            // Only a leading ".\" is treated as relative. With a current directory of "C:\app",
            // ".\cfg\a.ini" loses its dot, becomes "\cfg\a.ini", and is stored as
            // "C:\app\cfg\a.ini". Any other path, including a relative one without ".\", is stored
            // unchanged.
            if (strPath.StartsWith(".\\"))
            {
                strPath = strPath.Substring(1);
                //获取应用程序的当前工作目录
                strFilePath = System.Environment.CurrentDirectory + strPath;
            }
            else
            {
                strFilePath = strPath;
            }
        }

        /// <summary>
        /// Returns -1 and null sections when the file has no sections or cannot be read.
        /// </summary>
        public static int GetAllSectionNames(out string[] sections)
        {
            int MAX_BUFFER = 32767;
            // Unmanaged buffer of 32767 bytes, freed on both the empty and the success path.
            IntPtr buffer = Marshal.AllocCoTaskMem(MAX_BUFFER);
            int rc = GetPrivateProfileSectionNames(buffer, MAX_BUFFER, strFilePath);

            if (rc == 0)
            {
                Marshal.FreeCoTaskMem(buffer);
                sections = null;
                return -1;
            }

            // rc counts the copied characters without the final terminator. For sections "a" and
            // "b" the buffer holds "a\0b\0\0" and rc is 4, so names is "a\0b\0". Dropping the last
            // character and splitting on '\0' then gives ["a", "b"].
            string names = Marshal.PtrToStringAnsi(buffer, rc);
            Marshal.FreeCoTaskMem(buffer);
            sections = names.Substring(0, names.Length - 1).Split('\0');
            return 0;
        }

        public static string Read(string Section, string Key, string strDef)
        {
            // The size passed includes the terminator, so values longer than 254 characters come
            // back truncated.
            StringBuilder strText = new StringBuilder(255);
            GetPrivateProfileString(Section, Key, strDef, strText, 255, strFilePath);
            return strText.ToString();
        }

        public static int ReadInt(string Section, string Key, int iDef)
        {
            // Returns iDef when the key is missing.
            return GetPrivateProfileInt(Section, Key, iDef, strFilePath);
        }

        public static void Write(string Section, string Key, string Value)
        {
            WritePrivateProfileString(Section, Key, Value, strFilePath);
        }

    }
}
