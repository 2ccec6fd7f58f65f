/*
 * Runs a server window in this process and talks to it through plain TCP clients, checking what
 * the window's first control shows. The cases share one test because the configured port is bound
 * once per run, so later cases depend on users left connected by earlier ones. Until pumps window
 * messages on the test thread between checks so the form's text can change while it polls.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using SocketServer;
using Xunit;

namespace Tests
{
    public class MainFormTests
    {
        // 服务器每次运行只绑定一次配置的端口，所以各个用例按顺序放在这一个测试里
        [Fact]
        public void RelaysToOthersDropsLeftUsersAndRefusesThe41st()
        {
            var form = new MainForm();
            // Controls[0] is taken as the message log; every status assertion reads its Text.
            var richMsg = form.Controls[0];
            int port = int.Parse(ConfigurationManager.AppSettings["serverPort"]);
            // Split on s yields one more piece than there are matches, e.g. "a有新的用户接入b有新的用户接入"
            // splits into 3 pieces, giving a count of 2.
            Func<string, int> count = s => richMsg.Text.Split(new[] { s }, StringSplitOptions.None).Length - 1;
            Func<TcpClient> join = () => new TcpClient(ConfigurationManager.AppSettings["serverIp"], port) { ReceiveTimeout = 5000 };

            Assert.True(Until(() => richMsg.Text.Contains("服务器已启动")), richMsg.Text);

            // 三个用户：一个用户发的消息到达其他每个用户，不回给自己
            var users = Enumerable.Range(0, 3).Select(i => join()).ToList();
            Assert.True(Until(() => count("有新的用户接入") == 3), richMsg.Text);
            Send(users[0], "你好");
            Assert.Equal("你好", Read(users[1]));
            Assert.Equal("你好", Read(users[2]));
            // Poll waits 500000 microseconds (half a second); false means nothing arrived for the
            // sender, so the server did not send its own message back.
            Assert.False(users[0].Client.Poll(500000, SelectMode.SelectRead));
            // One message sent to two other users gives two relay lines.
            Assert.True(Until(() => count("消息转发成功!") == 2), richMsg.Text);
            Assert.Contains("你好" + Environment.NewLine, richMsg.Text);

            // 离开的用户移出列表，其他用户照常收到消息
            users[0].LingerState = new LingerOption(true, 0);
            users[0].Close();
            Thread.Sleep(200);
            Send(users[1], "再见");
            Assert.Equal("再见", Read(users[2]));
            Assert.True(Until(() => richMsg.Text.Contains("用户断线，当前在线用户数：2")), richMsg.Text);

            // 在线40个用户时，第41个被拒绝，连接被关闭
            users.AddRange(Enumerable.Range(0, 38).Select(i => join()));
            Assert.True(Until(() => count("有新的用户接入") == 41), richMsg.Text);
            var refused = join();
            // At this point 40 users are online (3 - 1 + 38); Receive returning 0 means the server
            // closed this connection.
            Assert.Equal(0, refused.Client.Receive(new byte[16]));
            Assert.True(Until(() => richMsg.Text.Contains("在线用户已满，拒绝新用户接入，当前在线用户数：40")), richMsg.Text);

            // 用户正常离开后空出位置，新用户能接入，在线用户数也跟着减少
            users[1].Close();
            Assert.True(Until(() => richMsg.Text.Contains("用户断线，当前在线用户数：39")), richMsg.Text);
            users.Add(join());
            // EndsWith checks this is the last line written, so the count went from 39 back to 40
            // with nothing logged after.
            Assert.True(Until(() => richMsg.Text.EndsWith("有新的用户接入，当前在线用户数：40" + Environment.NewLine)), richMsg.Text);

            // 端口已被占用时，第二个服务器说明启动失败，不去接受用户
            var second = new MainForm().Controls[0];
            Assert.True(Until(() => second.Text.Contains("服务器启动失败")), second.Text);
            Thread.Sleep(500);
            // Processes pending messages so a late accept-failure line would show before the
            // check.
            Application.DoEvents();
            Assert.DoesNotContain("新用户接入失败", second.Text);
            users.ForEach(u => u.Close());
        }

        static void Send(TcpClient c, string msg)
        {
            c.Client.Send(Encoding.UTF8.GetBytes(msg));
        }

        static string Read(TcpClient c)
        {
            var data = new byte[1024];
            // Decodes only the bytes one Receive call returns, at most 1024.
            return Encoding.UTF8.GetString(data, 0, c.Client.Receive(data));
        }

        // 在创建窗口的线程上处理窗口消息，直到条件成立
        static bool Until(Func<bool> done)
        {
            // At most 100 tries of 100 ms each, about ten seconds; the final call decides the
            // result.
            for (int i = 0; i < 100 && !done(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(100);
            }
            return done();
        }
    }
}
