/*
 * Collects timestamped log lines in a static in-memory buffer and echoes each one to the console.
 * Flush appends the buffer to a log file under a date-based folder relative to the working
 * directory, then clears the buffer.
 */
using System;
using System.IO;
using System.Diagnostics;

namespace UploadHost
{
    public class Log
    {
        public static string FileName;
        /// <summary>
        /// Grows with every AddMessage call until Flush writes it out and empties it.
        /// </summary>
        private static string m_strMessage = "";

        

        public static void AddMessage(string strMessage)
        {
            // Produces lines like "14:05:09<TAB>message" ending in CRLF, using the local time.
            string strOutput = string.Format("{0:HH}:{0:mm}:{0:ss}\t{1}\r\n", DateTime.Now, strMessage);
            Console.Write(strOutput);
            m_strMessage += strOutput;            
        }

        public static void Flush()
        {
            // Builds a year folder with a month-day subfolder, in the pattern yyyy\MM-dd.
            string dir = string.Format(@"{0:yyyy}\{0:MM-dd}", DateTime.Now);
            if (string.IsNullOrEmpty(FileName))
            {
                // Falls back to the process name, for example "UploadHost.log".
                FileName = Process.GetCurrentProcess().ProcessName + ".log";
            }
            
            try
            {
                // An empty buffer skips all disk access, but FileName has already been set by
                // then.
                if (m_strMessage.Length == 0)
                {
                    return;
                }
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                using (FileStream fs = new FileStream(dir + @"\" + FileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                {
                    StreamWriter sw = new StreamWriter(fs);
                    sw.Write(m_strMessage);
                    sw.Close();
                    // The buffer is cleared only after the write, so an exception keeps the
                    // messages for the next Flush.
                    m_strMessage = string.Empty;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
