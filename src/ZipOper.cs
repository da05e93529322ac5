/*
 * Extracts a .zip archive into an existing folder using the C1Zip library. ExtractOper returns
 * false without throwing in these cases: the source is missing, its extension is not .zip in any
 * letter case, the destination folder is missing, or opening or extraction fails. After the checks
 * pass, the archive is closed in finally.
 */
using System;
using C1.C1Zip;
using System.IO;

namespace UpdateThread
{
    public class ZipOper
    {
        /// <summary>
        /// 解压文件
        /// </summary>
        /// <param name="sourceFile">.zip文件</param>
        /// <param name="destFolder">目标文件夹</param>
        /// <returns>true:成功 false:失败</returns>
        public bool ExtractOper(string sourceFile, string destFolder)
        {
            C1ZipFile zip = new C1ZipFile();

            //检查源文件是否存在
            if (File.Exists(sourceFile) == false)
                return false;

            //检查源文件扩展名是否正确
            if (Path.GetExtension(sourceFile).ToLower() != ".zip")
                return false;

            //检查目标文件夹是否存在
            if (Directory.Exists(destFolder) == false)
                return false;

            try
            {
                // Adds a trailing separator when it is missing, so C:\app becomes C:\app\ before
                // extraction.
                if (destFolder.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) == false)
                    destFolder += System.IO.Path.DirectorySeparatorChar;  //补全路径 ‘\’

                zip.Open(sourceFile);
                zip.Entries.ExtractFolder(destFolder);  //解压缩
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
            finally
            {
                zip.Close();  //关闭压缩文件，释放文件句柄
            }
        }
    }

}
