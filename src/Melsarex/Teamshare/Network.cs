/*
 * Keeps a process-wide list of open connections and routes calls to them by integer id. Connect
 * builds a Connection, stores it only if it reports itself valid, and on the first such success
 * starts a one-shot keep-alive timer that re-arms itself after each pass. Every lookup, send,
 * removal and keep-alive pass takes the lock on the connection list, so they run one at a time
 * against it. Callers hold only the id returned by Connect, and a call with an unknown id returns
 * false or does nothing rather than throwing.
 */
using Melsarex.Common;
using System;
using System.Collections.Generic;

namespace Melsarex.Teamshare
{
    public class Network
    {
        public static volatile int m_request_counter = 0;

        /// <summary>
        /// Created lazily by the Instance getter; Connect returns -1 until that getter has run at
        /// least once.
        /// </summary>
        private static Network m_Instance = null;

        /// <summary>
        /// Null until the first valid connection; nothing in this class stops or disposes it
        /// afterwards.
        /// </summary>
        private System.Timers.Timer m_TimerKeepAlive = null;

        public static Network Instance
        {
            get
            {
                if (m_Instance == null)
                {
                    m_Instance = new Network();
                }
                return m_Instance;
            }
        }

        private List<Connection> m_ConnectionList = new List<Connection>();


        public Network()
        {

        }

        /// <summary>
        /// Returns the new connection's Id, or -1 when Instance has never been read or the
        /// Connection reports itself invalid; an invalid connection is never added to the list.
        /// </summary>
        public int Connect(String IPAddress, int port, string passwd,Connection.LeaveEventCallback leaveEventCallback, Connection.NetWorkErrorCallback netWorkErrorCallback)
        {
            if (m_Instance == null)
            {
                return -1;
            }
            
            Connection connection = new Connection(IPAddress, port, passwd, leaveEventCallback, netWorkErrorCallback);
            if (connection.IsValidConnection)
            {
                // Under the lock that Disconnect and the keep-alive use, so it waits while the timer
                // thread is looping over the list.
                lock (m_ConnectionList)
                {
                    m_ConnectionList.Add(connection);
                }
                // Started only once, on the first valid connection; later connections are picked
                // up by the same keep-alive pass because it walks the whole list.
                if (m_TimerKeepAlive == null)
                {
                    m_TimerKeepAlive = new System.Timers.Timer(Connection.KEEP_ALIVE_PERIOD);

                    m_TimerKeepAlive.Elapsed += TimerKeepAlive_Elapsed;
                    // With AutoReset off the timer fires once per arming, and
                    // TimerKeepAlive_Elapsed re-enables it only after KeepAlive returns, so two
                    // passes never run at the same time even if one takes longer than the period.
                    m_TimerKeepAlive.AutoReset = false;
                    m_TimerKeepAlive.Enabled = true;
                }

                return connection.Id;
            }
            return -1;
        }

        /// <summary>
        /// Calls Disconnect on the first connection with a matching id and then drops it from the
        /// list; an id that is not found leaves the list unchanged.
        /// </summary>
        public void Disconnect(int connectionId)
        {
            if (m_ConnectionList != null)
            {
                // The position is counted during the scan and removal waits until after the loop,
                // because removing from a List inside its own foreach makes the enumerator throw.
                // Example: ids 5, 7, 9 and connectionId 7 give index 1, so RemoveAt(1) leaves 5
                // and 9.
                int index = 0;
                bool found = false;

                lock (m_ConnectionList)
                {
                    foreach (Connection connection in m_ConnectionList)
                    {
                        if (connection.Id == connectionId)
                        {
                            connection.Disconnect();
                            found = true;
                            break;
                        }
                        ++index;
                    }
                    if (found == true)
                    {
                        m_ConnectionList.RemoveAt(index);
                    }
                }
            }
        }

        private void TimerKeepAlive_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            KeepAlive();
            // Re-arming after the pass makes the period count from the end of the previous pass,
            // not from its start.
            m_TimerKeepAlive.Enabled = true;
        }


        /// <summary>
        /// Asks each connection to send its keep-alive and raises that connection's network error
        /// callback when it reports failure; this method does not remove the failing connection,
        /// and it always returns true.
        /// </summary>
        private bool KeepAlive()
        {

            if (m_ConnectionList != null)
            {
                lock (m_ConnectionList)
                {

                    foreach (Connection connection in m_ConnectionList)
                    {
                        if (connection.KeepUserAlive() == false)
                        {
                            connection.RaiseNetWorkErrorCallback();
                        }
                    }
                }
            }
            return true;
        }


        /// <summary>
        /// This and the send methods below share one shape: under the list lock find the first
        /// connection with this id, return whatever its own send method reports, and return false
        /// when no id matches.
        /// </summary>
        public bool SendUserEnter(int connectionId, int warp_type, int relativeEntry)
        {

            if (m_ConnectionList != null)
            {
                lock (m_ConnectionList)
                {

                    foreach (Connection connection in m_ConnectionList)
                    {
                        if (connection.Id == connectionId)
                        {
                            return connection.SendUserEnter(warp_type, relativeEntry);
                        }
                    }
                }
            }
            return false;
        }

        public bool SendUserLeave(int connectionId)
        {
            if (m_ConnectionList != null)
            {
                lock (m_ConnectionList)
                {
                    foreach (Connection connection in m_ConnectionList)
                    {
                        if (connection.Id == connectionId)
                        {
                            return connection.SendUserLeave();
                        }
                    }
                }
            }
            return false;
        }

        public bool SetMousePos(int connectionId, int dx, int dy)
        {
            if (m_ConnectionList != null)
            {
                lock (m_ConnectionList)
                {
                    foreach (Connection connection in m_ConnectionList)
                    {
                        if (connection.Id == connectionId)
                        {
                            return connection.SendMousePos(dx, dy);
                        }
                    }
                }
            }
            return false;
        }

        public bool SendMouseWheel(int connectionId, int delta)
        {
            if (m_ConnectionList != null)
            {
                lock (m_ConnectionList)
                {
                    foreach (Connection connection in m_ConnectionList)
                    {
                        if (connection.Id == connectionId)
                        {
                            return connection.SendMouseWheel(delta);
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Each of the five buttons has separate up and down flags, passed on unchanged and in this
        /// order to Connection.SendMouseButton.
        /// </summary>
        public bool SendMouseButton(
            int connectionId,
            bool button1Up,
            bool button1Down,
            bool button2Up,
            bool button2Down,
            bool button3Up,
            bool button3Down,
            bool button4Up,
            bool button4Down,
            bool button5Up,
            bool button5Down
            )
        {
            if (m_ConnectionList != null)
            {
                lock (m_ConnectionList)
                {
                    foreach (Connection connection in m_ConnectionList)
                    {
                        if (connection.Id == connectionId)
                        {
                            return connection.SendMouseButton(button1Up, button1Down, button2Up, button2Down, button3Up, button3Down, button4Up, button4Down, button5Up, button5Down);
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The key codes and the down flag are passed on as given; no check of their range happens
        /// here.
        /// </summary>
        public bool SendKey(int connectionId, int vkey, int scan, bool keyDown)
        {
            if (m_ConnectionList != null)
            {
                lock (m_ConnectionList)
                {
                    foreach (Connection connection in m_ConnectionList)
                    {
                        if (connection.Id == connectionId)
                        {
                            return connection.SendKey(vkey, scan, keyDown);
                        }
                    }
                }
            }
            return false;
        }
    }

}
