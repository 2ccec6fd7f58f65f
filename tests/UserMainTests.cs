/*
 * Tests UserMain against a loopback TcpListener on a port the system picks. One case checks that
 * text goes out as UTF-8 and that received bytes reach OnMsgHander as a string. Another checks
 * that Conn returns 0 when the port refuses. The last makes a second Conn fail while the first
 * connection is live, then measures process CPU time to see that the receive thread stops.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Socket_Ocx;
using Xunit;

// 服务器的测试和控件的测试不同时跑，下面量 CPU 时只算控件自己的线程
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class UserMainTests
    {
        [Fact]
        public void ConnSendsUtf8AndHandsOnWhatArrives()
        {
            // Port 0 lets the system choose a free port, read back from LocalEndpoint after Start.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var user = new UserMain();
            var got = new BlockingCollection<string>();
            user.OnMsgHander += got.Add;

            Assert.Equal(1, user.Conn("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port));
            using (var peer = listener.AcceptSocket())
            {
                user.Send("你好");
                var data = new byte[16];
                // Take limits the comparison to the bytes Receive returned; "你好" is 6 bytes in
                // UTF-8, so it fits in 16.
                Assert.Equal(Encoding.UTF8.GetBytes("你好"), data.Take(peer.Receive(data)));
                peer.Send(Encoding.UTF8.GetBytes("欢迎"));
                string msg;
                // TryTake waits up to 5000 ms for the receive thread to call the handler.
                Assert.True(got.TryTake(out msg, 5000));
                Assert.Equal("欢迎", msg);
            }
            listener.Stop();
        }

        [Fact]
        public void ConnToAPortWhereNothingListensReturns0()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // Stopping right after reading the port leaves nothing listening on it, so the connect
            // is refused.
            listener.Stop();

            Assert.Equal(0, new UserMain().Conn("127.0.0.1", port));
        }

        [Fact]
        public void ReceiveStopsOnceTheSocketIsNotConnected()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var user = new UserMain();
            var got = new BlockingCollection<string>();
            user.OnMsgHander += got.Add;

            Assert.Equal(1, user.Conn("127.0.0.1", port));
            using (var peer = listener.AcceptSocket())
            {
                // 再连一个没有监听的端口失败，接收线程收完这条消息后面对的是未连接的套接字
                listener.Stop();
                Assert.Equal(0, user.Conn("127.0.0.1", port));
                peer.Send(Encoding.UTF8.GetBytes("欢迎"));
                string msg;
                Assert.True(got.TryTake(out msg, 5000));
            }
            // 接收线程若在未连接的套接字上空转，会占满一个核
            var cpu = Process.GetCurrentProcess().TotalProcessorTime;
            Thread.Sleep(1000);
            // Over one second of wall time, more than 500 ms of CPU fails the test.
            Assert.InRange((Process.GetCurrentProcess().TotalProcessorTime - cpu).TotalMilliseconds, 0, 500);
        }
    }
}
