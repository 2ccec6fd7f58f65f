using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Socket_Ocx;
using Xunit;

namespace Tests
{
    public class UserMainTests
    {
        [Fact]
        public void ConnSendsUtf8AndHandsOnWhatArrives()
        {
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
                Assert.Equal(Encoding.UTF8.GetBytes("你好"), data.Take(peer.Receive(data)));
                peer.Send(Encoding.UTF8.GetBytes("欢迎"));
                string msg;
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
            listener.Stop();

            Assert.Equal(0, new UserMain().Conn("127.0.0.1", port));
        }
    }
}
