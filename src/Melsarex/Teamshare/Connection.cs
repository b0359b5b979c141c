using Melsarex.Common;
using System;
using System.Net.Sockets;
using System.Threading;

namespace Melsarex.Teamshare
{
    /// <summary>
    /// One session with a Teamshare server desk. The handshake runs in the constructor; after it a
    /// background thread reads the server's events until the socket closes.
    /// </summary>
    public class Connection
    {
        public const int KEEP_ALIVE_PERIOD = 1000;

        public delegate void LeaveEventCallback(int connectionId);
        public delegate void NetWorkErrorCallback(int connectionId);

        private Socket m_Socket = null;
        private LeaveEventCallback m_LeaveEventCallback;
        private NetWorkErrorCallback m_NetWorkErrorCallback;

        // Set by the receiving thread when the server closes the connection.
        private volatile bool m_Closed = false;

        public int Id { get; private set; }

        public bool IsValidConnection { get; private set; }

        public Connection(String IPAddress, int port, string passwd, LeaveEventCallback leaveEventCallback, NetWorkErrorCallback netWorkErrorCallback)
        {
            Id = ++Network.m_request_counter;
            m_LeaveEventCallback = leaveEventCallback;
            m_NetWorkErrorCallback = netWorkErrorCallback;

            try
            {
                // An empty name would resolve to this machine's own addresses.
                if (String.IsNullOrEmpty(IPAddress) == false)
                {
                    m_Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    m_Socket.Connect(IPAddress, port);
                    IsValidConnection = HandShake(passwd);
                }
            }
            catch (Exception)
            {
                IsValidConnection = false;
            }

            if (IsValidConnection == false)
            {
                Close();
                return;
            }

            Thread receiveThread = new Thread(ReceiveEvents);
            receiveThread.IsBackground = true;
            receiveThread.Start();
        }

        /// <summary>
        /// VERSION, then AUTH (simple when the password is empty, else its code), each answered by
        /// SERVER_REPLY; the client's CLIENT_REPLY ends it. A server that refuses closes the socket,
        /// and the next Receive fails.
        /// </summary>
        private bool HandShake(string passwd)
        {
            if (Packet.Send(m_Socket, (int)EkitEnumerations.NETWORK_PACKET.VERSION, (int)EkitEnumerations.NETWORK_VERSION.MAJOR, (int)EkitEnumerations.NETWORK_VERSION.MINOR, 0) == false)
                return false;
            if (IsServerReply() == false)
                return false;

            bool sent;
            if (String.IsNullOrEmpty(passwd))
            {
                sent = Packet.Send(m_Socket, (int)EkitEnumerations.NETWORK_PACKET.AUTH, (int)EkitEnumerations.NETWORK_AUTHORIZATION.HANDSHAKE_SIMPLE, 0, 0);
            }
            else
            {
                sent = Packet.Send(m_Socket, (int)EkitEnumerations.NETWORK_PACKET.AUTH, (int)EkitEnumerations.NETWORK_AUTHORIZATION.HANDSHAKE_PASSWORD, PasswordCode(passwd), 0);
            }
            if (sent == false || IsServerReply() == false)
                return false;

            return Packet.Send(m_Socket, (int)EkitEnumerations.NETWORK_PACKET.REPLY, (int)Packet.HandShakeEnums.CLIENT_REPLY, 0, 0);
        }

        /// <summary>
        /// What AUTH carries for a password; both ends compute it from every character.
        /// </summary>
        public static int PasswordCode(string passwd)
        {
            int code = 0;
            foreach (char c in passwd)
            {
                code = code * 31 + c;
            }
            return code;
        }

        private bool IsServerReply()
        {
            int type, codeA, codeB, codeC;
            if (Packet.Receive(m_Socket, out type, out codeA, out codeB, out codeC) == false)
                return false;
            return type == (int)EkitEnumerations.NETWORK_PACKET.REPLY && codeA == (int)Packet.HandShakeEnums.SERVER_REPLY;
        }

        private void ReceiveEvents()
        {
            int type, codeA, codeB, codeC;
            while (Packet.Receive(m_Socket, out type, out codeA, out codeB, out codeC))
            {
                if (type == (int)EkitEnumerations.NETWORK_PACKET.EVENT && codeA == (int)EkitEnumerations.NETWORK_EVENT.LEAVE)
                {
                    if (m_LeaveEventCallback != null)
                        m_LeaveEventCallback(Id);
                }
            }
            m_Closed = true;
        }

        public bool SendUserEnter(int warp_type, int relativeEntry)
        {
            return Packet.Send(m_Socket, (int)EkitEnumerations.NETWORK_PACKET.USER_ENTER, warp_type, relativeEntry, 0);
        }

        public bool SendUserLeave()
        {
            return Packet.Send(m_Socket, (int)EkitEnumerations.NETWORK_PACKET.USER_LEAVE, 0, 0, 0);
        }

        public bool SendMousePos(int dx, int dy)
        {
            return Packet.Send(m_Socket, (int)EkitEnumerations.NETWORK_PACKET.USER_MOUSE_MOTION_REL, dx, dy, 0);
        }

        public bool SendMouseWheel(int delta)
        {
            return Packet.Send(m_Socket, (int)EkitEnumerations.NETWORK_PACKET.USER_MOUSE_WHEEL, delta, 0, 0);
        }

        /// <summary>
        /// Sent as two masks, pressed buttons then released ones: bit 0 is button 1, bit 4 button 5.
        /// </summary>
        public bool SendMouseButton(bool button1Up, bool button1Down, bool button2Up, bool button2Down, bool button3Up, bool button3Down, bool button4Up, bool button4Down, bool button5Up, bool button5Down)
        {
            bool[] up = { button1Up, button2Up, button3Up, button4Up, button5Up };
            bool[] down = { button1Down, button2Down, button3Down, button4Down, button5Down };
            int upMask = 0;
            int downMask = 0;
            for (int i = 0; i < 5; ++i)
            {
                if (up[i])
                    upMask |= 1 << i;
                if (down[i])
                    downMask |= 1 << i;
            }
            return Packet.Send(m_Socket, (int)EkitEnumerations.NETWORK_PACKET.USER_MOUSE_BUTTON, downMask, upMask, 0);
        }

        public bool SendKey(int vkey, int scan, bool keyDown)
        {
            return Packet.Send(m_Socket, (int)EkitEnumerations.NETWORK_PACKET.USER_KEYBOARD_KEY, vkey, scan, keyDown ? 1 : 0);
        }

        /// <summary>
        /// False when the ping cannot be sent or the server has already closed the connection.
        /// </summary>
        public bool KeepUserAlive()
        {
            if (m_Closed)
                return false;
            return Packet.Send(m_Socket, (int)EkitEnumerations.NETWORK_PACKET.USER_ALIVE, 0, 0, 0);
        }

        public void RaiseNetWorkErrorCallback()
        {
            if (m_NetWorkErrorCallback != null)
                m_NetWorkErrorCallback(Id);
        }

        public void Disconnect()
        {
            Packet.Send(m_Socket, (int)EkitEnumerations.NETWORK_PACKET.USER_REMOVE, 0, 0, 0);
            Close();
        }

        // Shutdown wakes the receiving thread, whose Receive then fails and ends it.
        private void Close()
        {
            if (m_Socket == null)
                return;
            try
            {
                m_Socket.Shutdown(SocketShutdown.Both);
            }
            catch (Exception)
            {
            }
            m_Socket.Close();
        }
    }
}
