/*
 * Runs a TCP chat relay inside a WinForms window. The constructor starts a listener thread, which
 * binds to the address and port in the app settings and then accepts connections in a loop. Each
 * accepted socket gets its own receive thread, which decodes incoming bytes as UTF-8, logs the
 * text and forwards it to every other connected client. All these threads share the `userSocket`
 * array and its counters under a lock on the array. Log lines are handed to the UI thread without
 * waiting.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.IO;
using System.Configuration;
namespace SocketServer
{
    public partial class MainForm : Form
    {
        Socket server;
        /// <summary>
        /// Only indices 0 to socketNum-1 hold live sockets. A removal moves the last live socket
        /// into the freed slot, so the live entries always stay packed at the front.
        /// </summary>
        Socket[] userSocket = new Socket[40];
        int userNum;
        int socketNum;
             public MainForm()
        {
            InitializeComponent();
            CreateHandle();//监听线程启动前先创建窗口句柄，供BeginInvoke使用

                Thread t = new Thread(Listen);
                t.Start();
          

         
        }
        private void Listen()
        {
            userNum = 0;
            socketNum = 0;
            //监听端口
            IPEndPoint p = new IPEndPoint(IPAddress.Parse(ConfigurationManager.AppSettings["serverIp"]), int.Parse(ConfigurationManager.AppSettings["serverPort"]));
            server = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                server.Bind(p);
                // Up to 20 connections may wait in the pending queue before Accept picks them up.
                server.Listen(20);//开启监听服务
                AppendMsg(string.Format("服务器已启动，等待WEB客户端连接" + Environment.NewLine));

            }
            catch (Exception e)
            {
                AppendMsg(string.Format("服务器启动失败，错误原因:{0}" + Environment.NewLine, e.Message));
                return;//没有监听就不接受用户
            }
            AcceptUser();

        }
        // 监听用户连接
        private void AcceptUser()
        {
            while (true)
            {
                try
                {
                    Socket connectCilent = server.Accept();
                    // When all 40 slots are taken, the new connection is closed at once and the
                    // loop goes on accepting.
                    if (socketNum >= userSocket.Length)
                    {
                        connectCilent.Close();
                        AppendMsg(string.Format("在线用户已满，拒绝新用户接入，当前在线用户数：{0}" + Environment.NewLine, socketNum));
                        continue;
                    }
                    lock (userSocket)//接入、转发和断线的线程轮流改动用户列表
                    {
                        // For example, with socketNum at 3 the new socket lands in index 3 and
                        // socketNum becomes 4.
                        userSocket[socketNum++] = connectCilent;//新链接放入集合
                        userNum++;
                        AppendMsg(string.Format("有新的用户接入，当前在线用户数：{0}" + Environment.NewLine, userNum));
                    }
                    //启动线程接受这个连接的发送的消息
                    Thread t = new Thread(this.ReciveData);
                    t.Start(connectCilent);
                }
                catch (Exception e)
                {
                    AppendMsg(string.Format("新用户接入失败：错误原因：{0}" + Environment.NewLine, e.Message));
                }
            }
        }
        // 接受当前最新接入的客户端主动发过来的信息，并发送给所有连接的WEB客户端
        private void ReciveData(Object client)
        {
            Socket s = (Socket)client;
            while (true)
            {
                int recevieByteLength = 0;
                byte[] data = new byte[1024];
                try
                {
                    // Receive blocks until data arrives and returns 0 when the peer closes
                    // gracefully, which ends this loop. Each read of up to 1024 bytes is decoded
                    // and relayed as one message.
                    recevieByteLength = s.Receive(data);
                    if (recevieByteLength == 0)
                        break;
                    string stringData = Encoding.UTF8.GetString(data, 0, recevieByteLength);
                    AppendMsg(string.Format("{0}" + Environment.NewLine, stringData));
                    //发送个所有的web客户端
                    byte[] byteData = Encoding.UTF8.GetBytes(stringData);
                    this.SendAllUser(byteData, s);
                }
                catch (Exception e)
                {
                    AppendMsg(string.Format("接收用户消息失败：错误原因：{0}" + Environment.NewLine, e.Message));
                    // While the socket is still connected, the error is only logged and reading is
                    // tried again.
                    if (!s.Connected)
                        break;
                    continue;
                }
            }
            //用户离开，移出列表并关闭连接
            lock (userSocket)
            {
                // The search covers only the live slots. It returns -1 if SendAllUser has already
                // removed this socket after a failed send, so the counters are not decremented
                // twice.
                int j = Array.IndexOf(userSocket, s, 0, socketNum);
                if (j >= 0)
                {
                    // For example, with socketNum at 4, removing index 1 copies the socket from
                    // index 3 into slot 1, and socketNum becomes 3.
                    userSocket[j] = userSocket[--socketNum];//更换列表里的位置
                    userNum--;
                    AppendMsg(string.Format("用户断线，当前在线用户数：{0}" + Environment.NewLine, socketNum));
                }
            }
            s.Close();
        }
        //发送消息给所有在线的WEB用户
        private void SendAllUser(byte[] data, Socket nowClient)
        {
            //发送个所有的web客户端
            lock (userSocket)//整个转发过程中不让其他线程改动用户列表
            if (userNum > 0)
            {
                //不发送给自己
                for (int j = 0; j < socketNum; j++)
                {
                    if (userSocket[j].Equals(nowClient))
                        continue;
                    try
                    {
                        userSocket[j].Send(data);
                        AppendMsg(string.Format("消息转发成功!" + Environment.NewLine));
                    }
                    catch (Exception e2)
                    {
                        // A failed send removes that client with the same swap-with-last step used
                        // on disconnect.
                        userSocket[j] = userSocket[--socketNum];//有用户断开，更换列表里的位置
                        userNum--;
                        // Stepping back lets the next pass try the socket that was just moved into
                        // slot j, instead of skipping it.
                        j--;
                        AppendMsg(string.Format("用户断线，当前在线用户数：{0}，断线原因：{1}" + Environment.NewLine, socketNum, e2.Message));
                    }
                }
            }
        }
        //日志交给窗口线程写入，工作线程不等待窗口
        private void AppendMsg(string msg)
        {
            // The append is queued on the window's thread, which needs the handle created in the
            // constructor.
            BeginInvoke(new Action<string>(richMsg.AppendText), msg);
        }
    }
}
