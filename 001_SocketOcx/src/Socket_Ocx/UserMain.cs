/*
 * Exposes a Windows Forms user control to COM as a TCP client. A host calls Conn to open an IPv4
 * stream connection, which also starts a background thread running ReciveData, then calls Send to
 * write UTF-8 text. Each chunk that thread receives is decoded and raised through OnMsgHander,
 * which COM hosts see through IMsgEvent. Send uses the socket that Conn creates, so Conn must come
 * first.
 */
using System;
using System.Windows.Forms;

using System.Net;
using System.Net.Sockets;
using System.Threading;

using System.Runtime.InteropServices;


namespace Socket_Ocx
{
    //接口的GUID  IMsgEvent
    [Guid("D6F88421-BE17-4310-9692-A07A00CDF474")]
    //事件的COM接口 com访问的接口
    [ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IMsgEvent
    {
        //定义事件
        [DispId(21)]
        void OnMsgHander(string msg);
    }

    //控件的GUID
    [Guid("8366F83A-F207-4B41-ACD1-49A3EBAFE192")]

    //控件的名称
    [ProgId("Socket_Ocx.UserMain")]
    //控件的类接口
    [ClassInterface(ClassInterfaceType.None)]
    //源接口
    [ComSourceInterfaces(typeof(IMsgEvent))]
    //默认接口
    [ComDefaultInterface(typeof(ISendMsg))]
    //支持COM访问
    [ComVisible(true)]
    public partial class UserMain : UserControl,ISendMsg
    {

        /// <summary>
        /// Shared by Conn, Send and the receive thread; every Conn call replaces it with a new
        /// socket.
        /// </summary>
        private System.Net.Sockets.Socket client;


        public delegate void MsgHander(string msg);

        public event MsgHander OnMsgHander;

        public UserMain()
        {
            InitializeComponent();
        }

        public int Conn(String ip, int port)
        {
            // Returns 1 after a successful connect and 0 when Connect throws. A malformed ip makes
            // IPAddress.Parse throw before the try, so that exception reaches the caller.
            int a = 0;
             
            System.Net.IPEndPoint ipe = new IPEndPoint(System.Net.IPAddress.Parse(ip), port);
            client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                client.Connect(ipe);
                a = 1;
                // Receiving runs on its own thread, so Conn returns as soon as the connection is
                // made.
                Thread thread2 = new Thread(ReciveData);
                thread2.Start();
            }
            catch (Exception)
            {
               a=0;
            }
            return a;  
        }

        public void Send(String msg)
        {
            try
            {
                byte[] buff = System.Text.Encoding.UTF8.GetBytes(msg);
                // Any exception from sending is swallowed, so the host gets no failure signal.
                client.Send(buff);
            }
            catch (Exception)
            {
            	
            }
        }
        private void ReciveData()
        {
            while (true)
            {
                try
                {
                    int len;
                    // At most 1024 bytes are read per call, so a longer message arrives as several
                    // events.
                    byte[] arrRecvmsg = new byte[1024];
                    len = client.Receive(arrRecvmsg);
                    // Receive returns zero when the peer closes the connection, which ends the
                    // loop and the thread.
                    if (len == 0)
                    {
                        break;
                    }
                    String msgreversive = System.Text.Encoding.UTF8.GetString(arrRecvmsg, 0, len);
                    //触发事件，通知宿主
                    OnMsgHander(msgreversive);
                }
                catch (Exception)
                {
                    //连接已断开，不再接收
                    if (!client.Connected)
                        break;
                }
            }

        }


    }

    //接口的自动化
    [Guid("806635E5-AFF1-4BBE-960F-121910EB7F7A")]
    [ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ISendMsg
    {
        /// <summary>
        /// The DispId values are the dispatch IDs that COM automation clients use to call Conn and
        /// Send.
        /// </summary>
        [DispId(1)]
        int Conn(string ip,int port);
        [DispId(2)]
        void Send(string msg);
    }
}
