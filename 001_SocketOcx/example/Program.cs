// 示例宿主：代替承载控件的网页。创建 UserMain，把 OnMsgHander 交来的每条消息写到控制台，
// 用参数里的服务器 ip 和端口调用 Conn，然后发送输入的每一行。
using System;
using Socket_Ocx;

namespace Example
{
    class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            UserMain user = new UserMain();
            user.OnMsgHander += msg => Console.WriteLine(msg);
            // Conn returns 0 when the connection fails; any other result goes on to the input
            // loop, and a missing args[1] or a non-integer port throws before connecting.
            if (user.Conn(args[0], int.Parse(args[1])) == 0)
            {
                Console.WriteLine("连接服务器失败：{0}:{1}", args[0], args[1]);
                return 1;
            }
            string line;
            // ReadLine returns null at end of input, which ends the loop.
            while ((line = Console.ReadLine()) != null)
                user.Send(line);
            //控件的接收线程不是后台线程，输入结束后结束进程
            Environment.Exit(0);
            return 0;
        }
    }
}
