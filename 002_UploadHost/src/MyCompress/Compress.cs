using System;
using System.IO;
using System.Windows.Forms;


namespace MyCompress
{
    /// <summary>
    /// Chooses between a split RAR archive and a single zip for one file or folder, and runs WinRAR
    /// to build it.
    /// </summary>
    class Compress
    {
        private string SourcePath;
        private string DestPath;
        private string FileName;
        private bool DoDelete = false;

        public Compress(string sourcepath, string destpath, string filename, bool doDeleteSource)
        {

            this.SourcePath = sourcepath;
            this.DestPath = destpath;
            this.FileName = filename;
            this.DoDelete = doDeleteSource;

        }

        /// <summary>
        /// Returns the archive path it built; if the source is missing it shows a message and
        /// throws, so the caller's catch marks the item as failed.
        /// </summary>
        public string CheckDir_Compress()
        {
            long dirSize = 0;
            string Dest = "";
            if (Directory.Exists(this.SourcePath))
            {
                DirectoryInfo directory = new DirectoryInfo(this.SourcePath);
                dirSize = CalculateDirectorySize(directory);
                directory = null;
            }
            else if (File.Exists(this.SourcePath))
            {
                FileInfo fileinfo = new FileInfo(this.SourcePath);
                dirSize = fileinfo.Length;
                fileinfo = null;
            }
            else
            {
                MessageBox.Show(string.Format("{0} 目錄不存在", this.SourcePath));
                throw new DirectoryNotFoundException(string.Format("{0} 目錄不存在", this.SourcePath));
            }

            try
            {
                if (this.DestPath == string.Empty)
                {
                    // An empty destination means the archive goes beside the source: for
                    // C:\data\logs this gives C:\data\.
                    this.DestPath = this.SourcePath.Substring(0, (this.SourcePath.LastIndexOf('\\') + 1));
                }
                if (this.FileName == string.Empty)
                {
                    // An empty name takes the last path segment, so C:\data\logs becomes logs; a
                    // source ending in a backslash gives an empty name.
                    this.FileName = this.SourcePath.Substring(this.SourcePath.LastIndexOf('\\') + 1);
                }

                if (!this.DestPath.EndsWith("\\"))
                {
                    this.DestPath += "\\";
                }
 

                // 100 * 1024 * 1024 * 4 is 419,430,400 bytes (400 MB), which still fits in int. At
                // or above it the output is a RAR split into 200 MB volumes.
                if (dirSize >= (100 * 1024 * 1024 * 4))
                {
                    Dest = this.DestPath + this.FileName + ".rar";
                    this.RAR(this.SourcePath, this.DestPath, Dest, true);
                }
                else
                {
                    Dest = this.DestPath + this.FileName + ".zip";
                    // An old zip is deleted so WinRAR builds a fresh one instead of adding to it;
                    // old RAR volumes are left in place.
                    if (File.Exists(Dest))
                    {
                        File.Delete(Dest);
                    }

                    if (this.RAR(this.SourcePath, this.DestPath, Dest, false) && this.DoDelete)
                    {
                        // The source goes only once WinRAR reports success; a file source is
                        // deleted as a file.
                        if (File.Exists(this.SourcePath))
                            File.Delete(this.SourcePath);
                        else
                            System.IO.Directory.Delete(this.SourcePath, true);
                    }
                }
                return Dest;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// The return value is true once WinRAR has exited with exit code 0; any other exit code
        /// returns false.
        /// </summary>
        public bool RAR(string source, string rarPath, string rarName, bool isCut)
        {
            bool bl = false;
            String FullCommand;
            String arg = String.Empty;
            try
            {
                // A backslash before the closing quote would escape it, so the source goes without one.
                source = source.TrimEnd('\\');
                if (!System.IO.Directory.Exists(rarPath))
                {
                    System.IO.Directory.CreateDirectory(rarPath);
                }
                // When the archive sits in the same parent folder as the source and the source has
                // subfolders, -ap prefixes paths inside the archive with the archive's base name.
                // A file source has no subfolders.
                if (rarName.Substring(0, rarName.LastIndexOf('\\') + 1).CompareTo(source.Substring(0, source.TrimEnd('\\').LastIndexOf('\\') + 1)) == 0)
                {
                    if (System.IO.Directory.Exists(source) && System.IO.Directory.GetDirectories(source).Length > 0)
                    {
                        arg = "-ap" + System.IO.Path.GetFileNameWithoutExtension(rarName);
                    }
                }
                if (isCut)
                {
                    // -m0 stores without compression and -v200m splits into 200 MB volumes; -ep1
                    // drops the source's base folder from stored paths. With no -ap, arg is empty
                    // and WinRAR receives an empty quoted argument.
                    FullCommand = string.Format("a -r -m0 -v200m -ep1 \"{2}\" \"{0}\" \"{1}\"", rarName, source, arg);
                }
                else
                {
                    // -afzip makes WinRAR write zip format instead of RAR.
                    FullCommand = string.Format("a -afzip -r -ep1 \"{2}\" \"{0}\" \"{1}\"", rarName, source, arg);
                }


                System.Diagnostics.Process fileCompress = new System.Diagnostics.Process();

                // WinRAR.exe must be resolvable from the process search path; the working
                // directory is the destination folder, without its final backslash.
                fileCompress.StartInfo.FileName = "WinRAR.exe";
                fileCompress.StartInfo.Arguments = FullCommand;
                fileCompress.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal;
                fileCompress.StartInfo.WorkingDirectory = rarPath.TrimEnd('\\');
                fileCompress.Start();
                fileCompress.WaitForExit();
                if (fileCompress.HasExited)
                {
                    bl = fileCompress.ExitCode == 0;
                }
                fileCompress.Close();
            }
            catch (Exception e)
            {
                throw e;
            }
            return bl;
        }

        #region 静态方法
        /// <summary>
        /// Sums file sizes recursively. A failure in any folder shows a message box, and the sum
        /// gathered so far for that folder is still returned.
        /// </summary>
        public static long CalculateDirectorySize(DirectoryInfo directory)
        {
            long totalSize = 0;
            try
            {
                FileInfo[] files = directory.GetFiles();
                foreach (FileInfo file in files)
                {
                    totalSize += file.Length;
                }
                DirectoryInfo[] dirs = directory.GetDirectories();
                foreach (DirectoryInfo dir in dirs)
                {
                    totalSize += CalculateDirectorySize(dir);
                }
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message);
            }
            return totalSize;
        }

        #endregion

    }
}
