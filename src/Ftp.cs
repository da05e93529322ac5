using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Diagnostics;

namespace UpdateThread
{
    public class Ftp
    {
        public string ftpServerIP;
        public string ftpUserID;
        public string ftpPassword;
        /// <summary>
        /// Base directory that holds Utility\wget\wget.exe; it is also wget's working directory, so
        /// Ftplog.txt is written there.
        /// </summary>
        public string appPath;

        /// <summary>
        /// Holds the last request built by Connect; every call overwrites it, so requests on one
        /// instance must run one at a time.
        /// </summary>
        private FtpWebRequest reqFTP;


        public Ftp(string ftpServerIP, string ftpUserID, string ftpPassword, string appPath)
        {
            this.ftpServerIP = ftpServerIP;
            this.ftpUserID = ftpUserID;
            this.ftpPassword = ftpPassword;

            this.appPath = appPath;
        }

        #region 连接
        /// <summary>
        /// Creates the request for an absolute ftp URL with binary transfer, no proxy and the
        /// stored credentials; the caller then sets Method and calls GetResponse. new Uri throws on
        /// a malformed path, and the callers' catch blocks deal with that.
        /// </summary>
        private void Connect(String path)//连接ftp
        {
            // 根据uri创建FtpWebRequest对象 
            reqFTP = (FtpWebRequest)FtpWebRequest.Create(new Uri(path));

            // 指定数据传输类型
            reqFTP.UseBinary = true;

            // ftp没有代理
            reqFTP.Proxy = null;
            // ftp用户名和密码
            reqFTP.Credentials = new NetworkCredential(ftpUserID, ftpPassword);


        }
        #endregion

        /// <summary>
        /// Checks whether the folder containing a local path appears by name in the listing of
        /// ftpDir. fileDir must contain a backslash: the text from the last one onward is dropped,
        /// and the last remaining segment is compared exactly, case included, so C:\a\ETUP\x.txt is
        /// matched as ETUP. A failed listing gives false.
        /// </summary>
        public bool JudgeDirExistsFolder(string fileDir, string ftpDir)
        {
            string[] files = GetFileList(ftpDir);
            //获取列表失败
            if (files == null)
                return false;

            //获取文件夹名字，即去除最后一个'\'和之前
            fileDir = fileDir.Remove(fileDir.LastIndexOf("\\"));
            fileDir = System.IO.Path.GetFileName(fileDir);
            bool result = false;

            foreach (string fileName in files)
            {
                if (fileName == fileDir)
                {
                    result = true;
                }
            }
            return result;
        }
        /// <summary>
        /// True when the root URL in ftpServerIP can be listed, which tests the address, the
        /// credentials and the connection in one step.
        /// </summary>
        public bool JudgeRootExists()
        {
            bool flag = false;

            try
            {
                string[] files = GetFileList(ftpServerIP, WebRequestMethods.Ftp.ListDirectory);

                flag = files != null;
            }
            catch
            {
                flag = false;
            }

            return flag;
        }

        /// <summary>
        /// destinationDir must end with a separator because the file name is appended directly:
        /// ETUP/4.zip and C:\app\ETUP\ give C:\app\ETUP\4.zip.
        /// </summary>
        public bool JudgeLocalExistsFile(string sourceDir, string destinationDir)
        {
            //获取文件名字
            string fileName = System.IO.Path.GetFileName(sourceDir);
            destinationDir = destinationDir + fileName;
            return File.Exists(destinationDir);

        }

        public bool JudgeLocalExistsFolder(string sourceDir, string destinationDir)
        {
            //获取文件名字
            string folderName = System.IO.Path.GetFileName(sourceDir);

            destinationDir = destinationDir + folderName;

            return Directory.Exists(destinationDir);
        }

        #region 从ftp服务器下载文件,指定本地路径和ftp服务器上的路径
        //下面的方法参数统一如下：
        //sourceDir 表示ftp上文件或文件夹路径
        //destinationDir 表示本地路径
        public bool DownloadFile(string sourceDir, string destinationDir)
        {
            // Downloads one remote path with wget into destinationDir and blocks until wget exits.
            // Returns true only if the file then exists locally; any exception, such as wget.exe
            // being absent, gives false.
            try
            {
                string source = sourceDir;
                // Backslashes are doubled only for the quoted -P argument; the unchanged
                // destinationDir is kept for the existence check.
                string destination = destinationDir.Replace(@"\", @"\\");
                //wget规则添加ftp://IP/XXX前缀
                sourceDir = ftpServerIP + sourceDir;
                
                //计算subcut
                int subcount = 0;
                foreach (char i in sourceDir)
                {
                    if (i == '/')
                        subcount += 1;
                }

                //wget规则添加参数，用户名和密码同ftp连接
                string subparam = string.Format(@" -a Ftplog.txt -P ""{0}"" -r -nH --cut-dirs={2} --ftp-user=""{3}"" --ftp-password=""{4}"" ""{1}""", destination.Replace("\"", string.Empty), sourceDir.Replace("\"", string.Empty), subcount - 3, ftpUserID.Replace("\"", string.Empty), ftpPassword.Replace("\"", string.Empty));
                //获取wget的路径
                string wgetpath = appPath + "\\Utility\\wget\\wget.exe";
                //wget参数设置
                ProcessStartInfo wgetinfo = new ProcessStartInfo();
                // The argument string above strips double quotes from each inserted value, so none
                // can end its quoted argument early; -a appends wget's log to Ftplog.txt.
                wgetinfo.FileName = wgetpath;
                wgetinfo.Arguments = subparam;
                wgetinfo.WorkingDirectory = appPath;
                wgetinfo.WindowStyle = ProcessWindowStyle.Hidden;

                //启动进程
                Process process = Process.Start(wgetinfo);
              
            
                //wget程序始终运行到下载结束，只有下载完毕才执行后面操作
                process.WaitForExit();


                //关闭线程
                process.Close();

                //检测本地是否存在
                return JudgeLocalExistsFile(source,destinationDir);
               
            }
            catch (System.Exception)
            {
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Uses the same wget call as DownloadFile, but success means a folder named after the last
        /// segment of sourceDir now exists under destinationDir.
        /// </summary>
        public bool RecursiveDownload(string sourceDir, string destinationDir)
        {
            try
            {
                string source = sourceDir;
                string destination = destinationDir.Replace(@"\", @"\\");
                //wget规则添加ftp://IP/XXX前缀
                sourceDir = ftpServerIP + sourceDir;

                //计算subcut
                int subcount = 0;
                foreach (char i in sourceDir)
                {
                    if (i == '/')
                        subcount += 1;
                }

                //wget规则添加参数，用户名和密码同ftp连接
                string subparam = string.Format(@" -a Ftplog.txt -P ""{0}"" -r -nH --cut-dirs={2} --ftp-user=""{3}"" --ftp-password=""{4}"" ""{1}""", destination.Replace("\"", string.Empty), sourceDir.Replace("\"", string.Empty), subcount - 3, ftpUserID.Replace("\"", string.Empty), ftpPassword.Replace("\"", string.Empty));
                //获取wget的路径
                string wgetpath = appPath + "\\Utility\\wget\\wget.exe";
                //wget参数设置
                ProcessStartInfo wgetinfo = new ProcessStartInfo();
                wgetinfo.FileName = wgetpath;
                wgetinfo.Arguments = subparam;
                wgetinfo.WorkingDirectory = appPath;
                wgetinfo.WindowStyle = ProcessWindowStyle.Hidden;
                
                //启动进程
                Process process = Process.Start(wgetinfo);


                //wget程序始终运行到下载结束，只有下载完毕才执行后面操作
                process.WaitForExit();


                //关闭线程
                process.Close();

                //检测本地是否存在
                return JudgeLocalExistsFolder(source, destinationDir);

            }
            catch (System.Exception)
            {

                return false;
            }
        }

        #region 列出目录文件信息
        /// <summary>
        /// Sends one listing request (names or details) to the absolute URL Dir and returns the
        /// response lines; any exception, including a bad URL or a refused login, returns null.
        /// </summary>
        private string[] GetFileList(string Dir, string ftpMethod)
        {
            // 用来保存返回信息
            StringBuilder result = new StringBuilder();

            //对包含空格的进行处理
            Dir = Dir.Replace(" ", "%20");
            try
            {
                // 连接
                Connect(Dir);

                // 设置方法
                reqFTP.Method = ftpMethod;
                FtpWebResponse response = (FtpWebResponse)reqFTP.GetResponse();
                // Listing text is decoded with the platform default encoding, while GetFile uses
                // UTF-8.
                StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.Default);

                // Each line is followed by '\n', so the builder ends with one extra separator that
                // the else branch removes: lines a and b give a\nb\n, which is trimmed to a\nb and
                // split into two entries.
                string line = reader.ReadLine();
                while (line != null)
                {
                    result.Append(line);
                    result.Append("\n");
                    line = reader.ReadLine();
                }

                // ：如果输出的结果为空就输出时返回空数组
                if (result.Length == 0)
                {
                    reader.Close();
                    response.Close();
                    // An empty listing still yields a one-element array holding an empty string,
                    // because splitting an empty string returns one item.
                    return result.ToString().Split('\n');
                }
                else
                {
                    // 到这里才能取到有效数据
                    result.Remove(result.ToString().LastIndexOf('\n'), 1);

                    reader.Close();
                    response.Close();
                    return result.ToString().Split('\n');
                }

            }
            catch (Exception)
            {
                return null;
            }
        }


        //获取Ftp文件目录中的文件列表
        public string[] GetFileList(string path)
        {

            return GetFileList(ftpServerIP + path, WebRequestMethods.Ftp.ListDirectory);
        }


        //获取ftp目录中的文件目录列表
        public string[] GetFileList()
        {

            return GetFileList(ftpServerIP, WebRequestMethods.Ftp.ListDirectory);

        }


        //获取ftp目录中的文件详细信息(默认的目录)
        public string[] GetFilesDetailList()
        {

            return GetFileList(ftpServerIP, WebRequestMethods.Ftp.ListDirectoryDetails);

        }


        //获取Ftp文件目录中的详细文件列表
        public string[] GetFilesDetailList(string path)
        {
            return GetFileList(ftpServerIP + path, WebRequestMethods.Ftp.ListDirectoryDetails);
        }
        #endregion


        //获取目录中的指定文件的值( 目前值指名称,可以无后缀;版本等 )
        public string GetFile(string fileDir)
        {
            // Downloads a remote file and returns its whole content as UTF-8 text. On failure it
            // shows an error box and returns null, so callers must handle null;
            // Update.GetFtpFileValue passes the result to int.Parse, which then throws.
            Stream responseStream = null;
            string content = null;
            try
            {
                //重新设置路径
                string fullpath = ftpServerIP + fileDir;
                //根据设置的路径连接ftp
                Connect(fullpath);

                reqFTP.Method = WebRequestMethods.Ftp.DownloadFile;

                FtpWebResponse response = (FtpWebResponse)reqFTP.GetResponse();

                //获取文件
                responseStream = response.GetResponseStream();

                StreamReader sR = new StreamReader(responseStream,Encoding.UTF8);

                //获取读到结尾的位置
                content = sR.ReadToEnd();

                //关闭连接
                sR.Close();
                responseStream.Close();
                response.Close();
            }
            catch (System.Exception ex)
            {
                // 弹出错误信息
                MessageBox.Show(ex.Message, "FTP操作", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return content;
        }
    }
}
