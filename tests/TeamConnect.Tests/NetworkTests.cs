/*
 * Runs the shared Network singleton against a local TeamshareServer.Server and checks the text
 * lines that server logs for each packet it gets. TestServer points the server's Log at a
 * synchronized StringWriter and polls it, so a test can wait for lines written on the server's own
 * threads. xUnit builds a new NetworkTests object for each fact, so each test gets its own server
 * with password "secret", stopped in Dispose. Connection ids come from Network.Instance and are
 * passed back to its send methods. Packet.Receive is tested on its own over a plain loopback
 * socket pair.
 */
using Melsarex.Common;
using Melsarex.Teamshare;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

// The tests share the registry, the network singleton and the watchdog's static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TeamConnect.Tests
{
    /// <summary>
    /// The stand-in server on a free port, keeping what it prints.
    /// </summary>
    public class TestServer : IDisposable
    {
        public TeamshareServer.Server Server;
        private StringWriter m_Text = new StringWriter();
        private TextWriter m_Log;

        public TestServer(string password)
        {
            // The tests never use a fixed port: they pass 0 here and read back the port in use
            // from Server.Port.
            Server = new TeamshareServer.Server(0, password);
            // The synchronized wrapper serialises each write by locking on itself, which is why
            // Received locks m_Log rather than m_Text before it reads the text.
            m_Log = TextWriter.Synchronized(m_Text);
            Server.Log = m_Log;
        }

        public bool Received(string line)
        {
            // Appending NewLine makes the match end at a line break, so a longer line that only
            // starts with the expected text does not count.
            return WaitFor(() => { lock (m_Log) return m_Text.ToString().Contains(line + Environment.NewLine); });
        }

        // Waits up to five seconds for what another thread does.
        public static bool WaitFor(Func<bool> condition)
        {
            // The loop stops as soon as the condition holds; after 100 failed checks it has slept
            // 100 × 50 ms, and the check at return gives the result.
            for (int i = 0; i < 100 && condition() == false; ++i)
                Thread.Sleep(50);
            return condition();
        }

        public void Dispose()
        {
            Server.Stop();
        }
    }

    public class NetworkTests : IDisposable
    {
        /// <summary>
        /// Built again for each fact, so no test sees lines a previous test left in a server's log.
        /// </summary>
        private TestServer m_Server = new TestServer("secret");

        public void Dispose()
        {
            m_Server.Dispose();
        }

        private int Connect(Connection.LeaveEventCallback leave, Connection.NetWorkErrorCallback error)
        {
            // The id returned is what the send methods take; -1 means the connect failed.
            return Network.Instance.Connect("127.0.0.1", m_Server.Server.Port, "secret", leave, error);
        }

        [Fact]
        public void Connect_ForwardsEachEventInWireForm()
        {
            int id = Connect(null, null);
            Assert.NotEqual(-1, id);

            Assert.True(Network.Instance.SendUserEnter(id, (int)EkitEnumerations.NETWORK_WARPTYPE.XMIN, 500));
            Assert.True(Network.Instance.SetMousePos(id, 10, -20));
            // Button 1 and 5 down, button 3 up.
            Assert.True(Network.Instance.SendMouseButton(id, false, true, false, false, true, false, false, false, false, true));
            Assert.True(Network.Instance.SendMouseWheel(id, -120));
            Assert.True(Network.Instance.SendKey(id, 0x41, 0x1E, true));
            Assert.True(Network.Instance.SendKey(id, 0x41, 0x1E, false));
            Assert.True(Network.Instance.SendUserLeave(id));
            // The first line is logged for the connect itself, before any send. The button flags
            // travel as two masks: buttons 1 and 5 down give 1 + 16 = 17, and button 3 up gives 4.
            // The XMIN warp type arrives as 3, and a key press and its release differ only in the
            // last field, 1 or 0.
            foreach (string line in new[] { "REPLY 4321 0 0", "USER_ENTER 3 500 0", "USER_MOUSE_MOTION_REL 10 -20 0",
                "USER_MOUSE_BUTTON 17 4 0", "USER_MOUSE_WHEEL -120 0 0", "USER_KEYBOARD_KEY 65 30 1",
                "USER_KEYBOARD_KEY 65 30 0", "USER_LEAVE 0 0 0" })
            {
                Assert.True(m_Server.Received(line), line);
            }
            Network.Instance.Disconnect(id);
        }

        [Fact]
        public void Connect_Refused_GivesMinusOne()
        {
            // Binding port 0 and stopping at once yields a port with no listener, so a connect
            // there is refused.
            TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            int closedPort = ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();

            // Wrong password, empty password, refused port and empty host must each give -1 rather
            // than throw.
            Assert.Equal(-1, Network.Instance.Connect("127.0.0.1", m_Server.Server.Port, "wrong", null, null));
            Assert.Equal(-1, Network.Instance.Connect("127.0.0.1", m_Server.Server.Port, "", null, null));
            Assert.Equal(-1, Network.Instance.Connect("127.0.0.1", closedPort, "secret", null, null));
            Assert.Equal(-1, Network.Instance.Connect("", m_Server.Server.Port, "secret", null, null));
        }

        [Fact]
        public void UnknownId_SendsReturnFalse()
        {
            // No connection ever has id -5, so each send must report false instead of throwing.
            Assert.False(Network.Instance.SendUserEnter(-5, 1, 0));
            Assert.False(Network.Instance.SendUserLeave(-5));
            Assert.False(Network.Instance.SetMousePos(-5, 1, 1));
            Assert.False(Network.Instance.SendMouseWheel(-5, 1));
            Assert.False(Network.Instance.SendMouseButton(-5, true, false, false, false, false, false, false, false, false, false));
            Assert.False(Network.Instance.SendKey(-5, 1, 1, true));
        }

        [Fact]
        public void Disconnect_ReachesServerAsUserRemove()
        {
            int id = Connect(null, null);
            Network.Instance.Disconnect(id);
            // Disconnect reaches the server as a remove.
            Assert.True(m_Server.Received("USER_REMOVE 0 0 0"));
            // The id is no longer known once it is disconnected, so a send with it returns false.
            Assert.False(Network.Instance.SendUserLeave(id));
        }

        [Fact]
        public void ServerLeave_ReachesLeaveCallback()
        {
            int left = 0;
            // The callback gets the id of the connection the server dropped.
            int id = Connect(connectionId => left = connectionId, null);
            Network.Instance.SendUserEnter(id, (int)EkitEnumerations.NETWORK_WARPTYPE.YMIN, 100);
            // After entering at the YMIN edge, moving to y = -1 takes the pointer back out past
            // that edge, and the test expects the server to answer with a leave.
            Network.Instance.SetMousePos(id, 0, -1);
            Assert.True(TestServer.WaitFor(() => left == id));
            Network.Instance.Disconnect(id);
        }

        [Fact]
        public void ServerStop_RaisesErrorCallbackThroughKeepAlive()
        {
            int failed = 0;
            int calls = 0;
            int id = Connect(null, connectionId =>
            {
                failed = connectionId;
                // The first call holds the keep-alive pass while another connection is made.
                if (++calls == 1)
                    Thread.Sleep(500);
            });
            // Once the server stops, the keep-alive is what notices and raises the error callback.
            m_Server.Server.Stop();
            Assert.True(TestServer.WaitFor(() => failed == id));
            using (TestServer other = new TestServer("secret"))
            {
                int second = Network.Instance.Connect("127.0.0.1", other.Server.Port, "secret", null, null);
                // A second call shows the keep-alive runs again after the slow first call returns,
                // with another connection opened in the meantime.
                Assert.True(TestServer.WaitFor(() => calls > 1));
                Network.Instance.Disconnect(second);
            }
            Network.Instance.Disconnect(id);
        }

        [Fact]
        public void Packet_ReadsAPacketSentInPieces_AndACutOneIsFalse()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            using (TcpClient client = new TcpClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port))
            using (Socket peer = listener.AcceptSocket())
            {
                // The packet has four 4-byte fields: byte 0 sits in type and byte 12 in codeC, so
                // the values 9 and 7 read back as those two ints.
                byte[] package = new byte[16];
                package[0] = 9;
                package[12] = 7;
                int type, codeA, codeB, codeC;
                // Sending 8 bytes now and the other 8 after 200 ms on another thread makes Receive
                // put the packet together from partial reads.
                client.Client.Send(package, 0, 8, SocketFlags.None);
                new Thread(() => { Thread.Sleep(200); client.Client.Send(package, 8, 8, SocketFlags.None); }).Start();
                Assert.True(Packet.Receive(peer, out type, out codeA, out codeB, out codeC));
                Assert.Equal(9, type);
                Assert.Equal(7, codeC);

                // Only half a packet is sent before the sending side is shut down, so the peer
                // reaches end of stream short of 16 bytes.
                client.Client.Send(new byte[8]);
                client.Client.Shutdown(SocketShutdown.Send);
                Assert.False(Packet.Receive(peer, out type, out codeA, out codeB, out codeC));
            }
            listener.Stop();
        }
    }
}
