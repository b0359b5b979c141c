// Stand-in for the Teamshare server, a host program that is not rebuilt here. A plain console
// server on 127.0.0.1: it runs the server side of the handshake, prints each packet it receives,
// and keeps each user's cursor on a fixed 1920 x 1080 desk so that it can send EVENT LEAVE.
using Melsarex.Common;
using Melsarex.Teamshare;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace TeamshareServer
{
    public class Server
    {
        public const int DESK_WIDTH = 1920;
        public const int DESK_HEIGHT = 1080;

        private TcpListener m_Listener;
        private string m_Password;
        private List<Socket> m_Clients = new List<Socket>();

        // Where each received packet is printed.
        public TextWriter Log { get; set; }

        public int Port
        {
            get { return ((IPEndPoint)m_Listener.LocalEndpoint).Port; }
        }

        /// <summary>
        /// Port 0 takes a free port. One thread accepts, and one more serves each client.
        /// </summary>
        public Server(int port, string password)
        {
            Log = Console.Out;
            m_Password = password;
            m_Listener = new TcpListener(IPAddress.Loopback, port);
            m_Listener.Start();
            Thread acceptThread = new Thread(Accept);
            acceptThread.IsBackground = true;
            acceptThread.Start();
        }

        /// <summary>
        /// Closes the listener and every client, as a server that goes down would.
        /// </summary>
        public void Stop()
        {
            m_Listener.Stop();
            lock (m_Clients)
            {
                foreach (Socket client in m_Clients)
                {
                    client.Close();
                }
            }
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    Socket client = m_Listener.AcceptSocket();
                    lock (m_Clients)
                    {
                        m_Clients.Add(client);
                    }
                    Thread clientThread = new Thread(() => Serve(client));
                    clientThread.IsBackground = true;
                    clientThread.Start();
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }

        private bool Receive(Socket client, out int type, out int codeA, out int codeB, out int codeC)
        {
            if (Packet.Receive(client, out type, out codeA, out codeB, out codeC) == false)
                return false;
            Log.WriteLine("{0} {1} {2} {3}", (EkitEnumerations.NETWORK_PACKET)type, codeA, codeB, codeC);
            return true;
        }

        private void Serve(Socket client)
        {
            int type, codeA, codeB, codeC;
            try
            {
                if (HandShake(client) == false)
                    return;

                bool onDesk = false;
                int x = 0;
                int y = 0;
                EkitEnumerations.NETWORK_WARPTYPE entry = EkitEnumerations.NETWORK_WARPTYPE.NONE;
                while (Receive(client, out type, out codeA, out codeB, out codeC))
                {
                    switch ((EkitEnumerations.NETWORK_PACKET)type)
                    {
                        case EkitEnumerations.NETWORK_PACKET.USER_ENTER:
                            // The cursor lands on the edge it enters by, relativeEntry along it.
                            entry = (EkitEnumerations.NETWORK_WARPTYPE)codeA;
                            onDesk = true;
                            x = entry == EkitEnumerations.NETWORK_WARPTYPE.XMIN ? 0 : entry == EkitEnumerations.NETWORK_WARPTYPE.XMAX ? DESK_WIDTH - 1 : codeB;
                            y = entry == EkitEnumerations.NETWORK_WARPTYPE.YMIN ? 0 : entry == EkitEnumerations.NETWORK_WARPTYPE.YMAX ? DESK_HEIGHT - 1 : codeB;
                            break;
                        case EkitEnumerations.NETWORK_PACKET.USER_MOUSE_MOTION_REL:
                            if (onDesk == false)
                                break;
                            x += codeA;
                            y += codeB;
                            if ((entry == EkitEnumerations.NETWORK_WARPTYPE.XMIN && x < 0) ||
                                (entry == EkitEnumerations.NETWORK_WARPTYPE.XMAX && x >= DESK_WIDTH) ||
                                (entry == EkitEnumerations.NETWORK_WARPTYPE.YMIN && y < 0) ||
                                (entry == EkitEnumerations.NETWORK_WARPTYPE.YMAX && y >= DESK_HEIGHT))
                            {
                                // Back over the edge it came in by: the user leaves the desk.
                                onDesk = false;
                                Packet.Send(client, (int)EkitEnumerations.NETWORK_PACKET.EVENT, (int)EkitEnumerations.NETWORK_EVENT.LEAVE, 0, 0);
                                Log.WriteLine("sent EVENT LEAVE");
                            }
                            x = Math.Max(0, Math.Min(DESK_WIDTH - 1, x));
                            y = Math.Max(0, Math.Min(DESK_HEIGHT - 1, y));
                            break;
                        case EkitEnumerations.NETWORK_PACKET.USER_LEAVE:
                            onDesk = false;
                            break;
                        case EkitEnumerations.NETWORK_PACKET.USER_REMOVE:
                            // The session ends; finally closes the socket.
                            return;
                    }
                }
            }
            catch (Exception)
            {
                // The client or the server closed the socket.
            }
            finally
            {
                client.Close();
            }
        }

        /// <summary>
        /// Another MAJOR version is answered with ERROR OLD_VERSION, a wrong or missing password by
        /// closing.
        /// </summary>
        private bool HandShake(Socket client)
        {
            int type, codeA, codeB, codeC;
            if (Receive(client, out type, out codeA, out codeB, out codeC) == false ||
                type != (int)EkitEnumerations.NETWORK_PACKET.VERSION)
                return false;
            if (codeA != (int)EkitEnumerations.NETWORK_VERSION.MAJOR)
            {
                Packet.Send(client, (int)EkitEnumerations.NETWORK_PACKET.ERROR, (int)EkitEnumerations.NETWORK_ERROR.OLD_VERSION, 0, 0);
                return false;
            }
            Packet.Send(client, (int)EkitEnumerations.NETWORK_PACKET.REPLY, (int)Packet.HandShakeEnums.SERVER_REPLY, 0, 0);

            if (Receive(client, out type, out codeA, out codeB, out codeC) == false ||
                type != (int)EkitEnumerations.NETWORK_PACKET.AUTH)
                return false;
            bool granted = m_Password.Length == 0 ?
                codeA == (int)EkitEnumerations.NETWORK_AUTHORIZATION.HANDSHAKE_SIMPLE :
                codeA == (int)EkitEnumerations.NETWORK_AUTHORIZATION.HANDSHAKE_PASSWORD && codeB == Connection.PasswordCode(m_Password);
            if (granted == false)
                return false;
            Packet.Send(client, (int)EkitEnumerations.NETWORK_PACKET.REPLY, (int)Packet.HandShakeEnums.SERVER_REPLY, 0, 0);

            return Receive(client, out type, out codeA, out codeB, out codeC) &&
                type == (int)EkitEnumerations.NETWORK_PACKET.REPLY && codeA == (int)Packet.HandShakeEnums.CLIENT_REPLY;
        }

        // TeamshareServer [port] [password]
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 10244;
            string password = args.Length > 1 ? args[1] : "";
            Server server = new Server(port, password);
            Console.WriteLine("Teamshare stand-in server listening on 127.0.0.1:{0}", server.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
