/*
 * Window for the replacement step. Once shown, it ends any running EasyTest and Rserver processes
 * and waits for this directory's EasyTest.exe to exit. It then passes itself to Update.Replace,
 * which reports progress through m_info and progressBar. All of this runs on the UI thread, with
 * DoEvents repainting between blocking steps; the OK button appears only after an error and exits
 * the application.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;

namespace UpdateThread
{
    public partial class UpdateForm : Form
    {
        public UpdateForm()
        {
            InitializeComponent();


        }

        /// <summary>
        /// 强制结束EasyTest和Rserver进程
        /// </summary>
        private void KillProcess()
        {
            Process[] sourceProcess = Process.GetProcesses();
            foreach (Process subpro in sourceProcess)
            {
                //列出后已退出的进程，读取名称时会抛出异常
                try
                {
                    // Process names are compared without extension and ignoring case; a process
                    // that has exited or denies access throws and is skipped.
                    if ((string.Compare(subpro.ProcessName, "EasyTest", true) == 0) || (string.Compare(subpro.ProcessName, "Rserver", true) == 0))
                    {
                        subpro.Kill();
                        subpro.CloseMainWindow();
                        subpro.Close();
                    }
                }
                catch (System.Exception)
                {
                }
            }
        }

        private void UpdateForm_Shown(object sender, EventArgs e)
        {
            KillProcess();

            m_info.Text = "开始更新...";
            Application.DoEvents();

            

            //sleep 3s, 防止检查前没有退出
            System.Threading.Thread.Sleep(3000);

            //检查程序是否推出，
            Process[] sourceProcess = Process.GetProcesses();
            // Only an EasyTest whose main module is the EasyTest.exe in this program directory is
            // waited for; reading MainModule can throw for other processes, and the outer catch
            // skips those.
            foreach (Process subpro in sourceProcess)
            {
                //列出后已退出或无法读取主模块的进程，读取时会抛出异常，跳过
                try
                {
                    if ((string.Compare(subpro.ProcessName, "EasyTest", true) == 0) && (string.Compare(subpro.MainModule.FileName, (Application.StartupPath + "\\EasyTest.exe"), true) == 0))
                    {
                        // 还未退出完整，等待
                        m_info.Text = "源程序还未完全退出，等待中...";
                        Application.DoEvents();
                        try
                        {
                            // There is no timeout, so the form stays blocked until that process
                            // exits.
                            subpro.WaitForExit();
                        }
                        catch (System.Exception e1)
                        {
                            MessageBox.Show(e1.Message);
                        }
                    }
                }
                catch (System.Exception)
                {
                }
            }

            m_info.Text = "替换文件...";
            Application.DoEvents();

            Update up = new Update();

            up.Replace(this);
            
            
        }

        private void m_buttonOK_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }
    }
}
