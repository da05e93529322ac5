/*
 * Drives both halves of the update. StartUpdate reads the version number in ETUP/Version.txt on
 * the server and compares it with the local ETUP\Version.txt. It then has wget fetch each missing
 * numbered archive plus the new Version.txt into the local ETUP folder and launches Update.exe.
 * Replace, called from UpdateForm, unpacks those archives in version order into the program
 * directory and copies each unpacked Extract tree over the program files, reporting progress on
 * the form. Afterwards it restarts EasyTest.exe and exits. StartUpdate needs the list constructor
 * with server, user and password, because InitialFTP reads those three entries.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Security;
using System.Diagnostics;

namespace UpdateThread
{
    public class Update
    {
        /// <summary>
        /// Set by InitialFTP; Replace does not use it.
        /// </summary>
        private Ftp m_FtpOper;

        /// <summary>
        /// 读取连接设置信息 begin
        /// </summary>
        /// <returns>info[0]-ip, info[1]-用户名, info[2]-密码</returns>
        private string[] LoadAppConf()
        {
            // Reads Utility\Ftp\ftp.csl beside the executable and splits it on '#'; any failure,
            // whether a missing file or bad content, becomes one ApplicationException.
            string[] info = null;

            try
            {
                //connection正确性检查
                string xmlPath = Application.StartupPath + "\\Utility\\Ftp\\ftp.csl";
                //读取xml字符
                string connection = System.IO.File.ReadAllText(xmlPath);
                
                info = GetConnectionInfo(connection);

            }
            catch
            {
                throw new System.ApplicationException("读取配置文件失败");
            }

            return info;
        }

        /// <summary>
        /// 设置ftp链接
        /// </summary>
        /// <param name="info">info[0]-ip, info[1]-用户名, info[2]-密码</param>
        /// <returns>connectinString</returns>
        private string SetFtpConnection(string[] info)
        {
            // Needs at least three entries; only info[0] goes into the returned string.
            if (info != null && info.Length >= 3)
            {

            }
            else throw new System.ApplicationException("AddOneTestScript Parameter Error");

            string connection = String.Format("server={0};user id={1};password={2};"
                                        , info[0]
                                        , String.Empty
                                        , String.Empty);

            return connection;
        }


        /// <summary>
        /// 解析数据库信息
        /// </summary>
        /// <param name="dbStr"></param>
        /// <returns></returns>
        private string[] GetConnectionInfo(string dbStr)
        {
            // ip#user#pwd gives three entries; nothing is trimmed, so a trailing line break in the
            // file stays in the last one.
            return dbStr.Split('#');
        }

        /// <summary>
        /// Must hold server, user and password in that order before StartUpdate runs; the
        /// parameterless constructor leaves it empty, which suits Replace only.
        /// </summary>
        private List<string> FtpArr = new List<string>();
        public Update(List<string> FtpArr)
        {
            this.FtpArr = FtpArr;
        }
        public Update()
        {

        }


        private void InitialFTP()
        {
            string ftpServerIP, ftpUserID, ftpPassword;
            ftpServerIP = FtpArr[0];
            ftpUserID = FtpArr[1];
            ftpPassword = FtpArr[2];
            // Every remote path used below is relative to the Resourcepool folder on the server.
            ftpServerIP = "ftp://" + ftpServerIP + "/Resourcepool/";
            m_FtpOper = new Ftp(ftpServerIP, ftpUserID, ftpPassword, Application.StartupPath);
        }

        /// <summary>
        /// 判断是否需要更新 --- 如果ftp上的文件版本号高于本地文件版本号
        /// </summary>
        /// <returns></returns>
        public bool JudgeUpdateByVersion(int ftpVersion, int localVersion)
        {
            bool result = false;

                // The comparison is strictly greater, so an equal or lower server version never
                // triggers a download.
                if (ftpVersion > localVersion)
                {
                    result = true;
                }
           

            return result;
        }

        /// <summary>
        /// 获取FTP文件内容
        /// </summary>
        /// <param name="ftpFile"></param>
        /// <returns></returns>
        private int GetFtpFileValue(string ftpFile)
        {
            return int.Parse(m_FtpOper.GetFile(ftpFile));
        }

        /// <summary>
        /// 循环下载文件夹
        /// </summary>
        private void RecursiveDownloadFiles(int ftpVersion, int localVersion, string ftpDir, string localDir)
        {
            // The trailing separator is needed because Ftp.JudgeLocalExistsFile appends the file
            // name directly.
            string localDestPath = localDir + "\\";
            
            // Fetches each missing archive in order: with local version 3 and server version 5 it
            // downloads ETUP/4.zip and then ETUP/5.zip.
            for (int i=localVersion+1; i<=ftpVersion; i++)
            {
                string ftpPosition = ftpDir + "/" + i.ToString() + ".zip";

                // 下载文件
                bool ftpResult = m_FtpOper.DownloadFile(ftpPosition, localDestPath);

                // A failed archive throws before Version.txt is fetched below, so the local
                // version stays old and the next run retries the same range.
                if (ftpResult == false)
                {
                    throw new System.ApplicationException("下载文件失败");
                }               
            }

            // 下载Version.txt
            string ftpPos = ftpDir + "/Version.txt";

            // 下载文件
            bool result = m_FtpOper.DownloadFile(ftpPos, localDestPath);

            if (result == false)
            {
                throw new System.ApplicationException("下载文件失败");
            }
        }


        /// <summary>
        /// 从Etup下载需要的文件
        /// 
        /// </summary>
        public void StartUpdate() 
        {
            // Any exception, including version text that int.Parse rejects or a null from a failed
            // FTP read, ends in a message box instead of leaving the method.
            try
            {
                InitialFTP();
                string sLocalDir = Application.StartupPath + "\\ETUP";

                //检测download是否存在，若不存在则create
                DirectoryInfo directoryInfo = new DirectoryInfo(sLocalDir);
                if (directoryInfo.Exists == false)
                    directoryInfo.Create();

                string remoteServerDir = "ETUP";
                string FtpDir = "ETUP/Version.txt";
                string localDir = sLocalDir + "\\Version.txt";

                //ftp上的版本好
                int ftpVersion = 0;
                ftpVersion = GetFtpFileValue(FtpDir);

                //本地的版本好
                int localVersion = 0;
                // A missing local Version.txt counts as version 0, so all archives from 1.zip
                // onward are downloaded.
                if (File.Exists(localDir))
                {
                    localVersion = int.Parse(File.ReadAllText(localDir));
                }

                if (JudgeUpdateByVersion(ftpVersion, localVersion))
                {
                    //不是当前版本
                    RecursiveDownloadFiles(ftpVersion, localVersion, remoteServerDir, sLocalDir);

                    // This relative path is resolved against the current directory, not
                    // StartupPath.
                    FileInfo file = new FileInfo("Update.exe");
                    if (file.Exists == true)
                    {
                        System.Diagnostics.Process.Start("Update.exe");
                    }
                    else
                    {
                        throw new System.ApplicationException("没有找到执行文件update.exe");
                    }
                }
            }
            catch (System.Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// 替换 ---  主要完成客户机在启动后的文件替换。
        /// </summary>
        public void Replace(UpdateForm fr)
        {
            // Runs on the form's thread. Only ArgumentException, IOException and
            // UnauthorizedAccessException are caught and shown on the form together with the OK
            // button; any other exception leaves this method.
            try
            {
                //本地ETUP文件夹
                string sDir = Application.StartupPath + "\\ETUP";

                //程序目录
                string sDestDir = Application.StartupPath;

                //获取文件夹下的所有压缩包
                string[] FileArr = Directory.GetFiles(sDir);
                //按版本号顺序解压，9.zip在10.zip之前
                Array.Sort(FileArr, (a, b) => a.Length != b.Length ? a.Length - b.Length : string.CompareOrdinal(a, b));

                // Sorting by path length first and then ordinally gives version order: ...\9.zip
                // is shorter than ...\10.zip, whereas a plain string sort would put 10.zip first.
                if (FileArr.Length > 0)
                {
                    ZipOper ExtractFile = new ZipOper();
                    foreach (string file in FileArr)
                    {
                        if (file.Contains(".zip"))//防止winrar等产生的临时文件
                        {
                            //解压文件到程序目录
                            ExtractFile.ExtractOper(file, sDestDir);
                            
                            //删除压缩文件
                            File.Delete(file);

                            //执行替换
                            string sExtractDir = sDestDir + "\\Extract";
                            // Each archive is expected to unpack into an Extract folder under the
                            // program directory. That tree is copied over the program files and
                            // then removed, so the next archive starts with no Extract folder.
                            if (Directory.Exists(sExtractDir))
                            {
                                int nfilesCount = 0;
                                //获取解压缩出来的文件夹下的文件总数
                                fr.progressBar.Maximum = GetFilesCount(new DirectoryInfo(sExtractDir));

                                //执行
                                newCopyFolder(sExtractDir, sDestDir, fr, ref nfilesCount);

                                deleteFolder(sExtractDir);
                            }
                            
                        }
                    }
                }

                //检查EasyTest文件是否存在
                FileInfo file1 = new FileInfo("EasyTest.exe");
                // Relative path resolved against the current directory; if the file is missing,
                // ArgumentException is thrown, and its handler shows the message and the OK
                // button.
                if (file1.Exists == true)
                {
                    fr.m_info.Text = "启动程序...";
                    Application.DoEvents();
                    Process.Start("EasyTest.exe");
                    System.Threading.Thread.Sleep(1000);
                    Application.Exit();
                }
                else
                    throw new System.ArgumentException("没有找到程序入口，无法重启！");

                Application.Exit();
            }
            catch (System.ArgumentException e1)
            {
                fr.m_info.Text = e1.Message;
                Application.DoEvents();
                fr.m_buttonOK.Visible = true;
            }
            catch (System.IO.IOException e2)
            {
                fr.m_info.Text += "\n" + e2.Message + "\n\n请关闭上述程序后重新启动EasyTest程序"; 
                Application.DoEvents();
                fr.m_buttonOK.Visible = true;
            }
            catch (System.UnauthorizedAccessException e3)
            {
                fr.m_info.Text = e3.Message + "\n\n请确定上述文件为非只读！";
                Application.DoEvents();
                fr.m_buttonOK.Visible = true;
            }
        }


        /// <summary>
        /// Deletes a directory tree bottom-up. Read-only files are reset to Normal first because
        /// File.Delete refuses them, and every entry that is not a file is treated as a
        /// subdirectory.
        /// </summary>
        public void deleteFolder(string dir)
        {
            string[] fileArr = Directory.GetFileSystemEntries(dir);
            foreach (string file in fileArr)
            {
                if (File.Exists(file))
                {
                    FileInfo dfile = new FileInfo(file);
                    if (dfile.Attributes.ToString().IndexOf("ReadOnly") != -1)
                        dfile.Attributes = FileAttributes.Normal;
                    File.Delete(file);
                }
                else
                {
                    deleteFolder(file);
                }
            }
            Directory.Delete(dir);
        }

        private void ChangeFileToNormal(string filePath)
        {
            FileInfo fileAttributeInfo = new FileInfo(filePath);
            fileAttributeInfo.IsReadOnly = false;
        }
        /// <summary>
        /// Merges srcFolderPath into destFolderPath recursively, creating missing folders and
        /// overwriting files with the same name. The progress bar advances once per file, which
        /// matches the Maximum set from GetFilesCount. nfilesCount, passed by ref, carries the
        /// running total through the recursion. DoEvents lets the form repaint because the copy
        /// runs on the UI thread.
        /// </summary>
        public void newCopyFolder(string srcFolderPath, string destFolderPath, UpdateForm fr, ref int nfilesCount)
        {
            if (Directory.Exists(destFolderPath) == false)
                Directory.CreateDirectory(destFolderPath);

            //复制根目录中的文件
            string[] filePathList = Directory.GetFiles(srcFolderPath);
            foreach (string filePath in filePathList)
            {
                string destFilePathName = destFolderPath + "\\" + Path.GetFileName(filePath);

                if (File.Exists(destFilePathName))
                {
                    // 设置文件属性为非只读，否则不能覆盖。
                    ChangeFileToNormal(destFilePathName);
                }

                File.Copy(filePath, destFilePathName, true);  //覆盖同名文件

                fr.m_info.Text = "正在替换" + Path.GetFileName(filePath);
                nfilesCount += 1;
                fr.progressBar.Increment(1);
                Application.DoEvents();
            }

            DirectoryInfo directoryInfo = new DirectoryInfo(srcFolderPath);
            DirectoryInfo[] subDirs = directoryInfo.GetDirectories();

            foreach (DirectoryInfo subDir in subDirs)
            {
                string srcFolderPathName = srcFolderPath + "\\" + subDir.Name;
                string destFolderPathName = destFolderPath + "\\" + subDir.Name;
                newCopyFolder(srcFolderPathName, destFolderPathName, fr, ref nfilesCount);
            }
        }

        /// <summary>
        /// Counts the files in the whole tree: two files in the root and three in one subfolder
        /// give 5.
        /// </summary>
        public static int GetFilesCount(DirectoryInfo dirInfo)
        {
            int nCount = 0;
            nCount += dirInfo.GetFiles().Length;
            foreach (DirectoryInfo subdir in dirInfo.GetDirectories())
            {
                nCount += GetFilesCount(subdir);
            }
            return nCount;
        }
    }
}
