/*
 * Starts the server window with visual styles and compatible text rendering off, and runs its
 * message loop on this thread until the window closes.
 */
using System;
using System.Windows.Forms;

namespace SocketServer
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
            //监听线程和用户线程不会自己结束，窗口关闭后结束进程
            Environment.Exit(0);
        }
    }
}
