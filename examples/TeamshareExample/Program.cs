/*
 * Connects to a Teamshare server from the command line, sends a fixed run of user input on that
 * one connection and prints each call's result. The leave callback runs on the connection's
 * receiving thread and signals an event that the main thread waits on before it sends USER_LEAVE
 * and disconnects.
 */
using Melsarex.Common;
using Melsarex.Teamshare;
using System;
using System.Threading;

namespace TeamshareExample
{
    // TeamshareExample host port [password]: drives one user across a Teamshare desk and back.
    public static class Program
    {
        /// <summary>
        /// args[0] and args[1] are required; a missing one or a port that is not a number throws
        /// before any connect.
        /// </summary>
        public static int Main(string[] args)
        {
            // Without a third argument the password is empty, which Connection answers with the
            // simple AUTH handshake instead of a password code.
            string password = args.Length > 2 ? args[2] : "";
            ManualResetEvent left = new ManualResetEvent(false);
            int id = Network.Instance.Connect(args[0], int.Parse(args[1]), password,
                connectionId => { Console.WriteLine("leave event from connection {0}", connectionId); left.Set(); },
                connectionId => Console.WriteLine("network error on connection {0}", connectionId));
            Console.WriteLine("Connect: {0}", id);
            // -1 is the only value treated as a failed connect, and the exit code is then 1.
            if (id == -1)
                return 1;

            Console.WriteLine("SendUserEnter: {0}", Network.Instance.SendUserEnter(id, (int)EkitEnumerations.NETWORK_WARPTYPE.XMIN, 500));
            Console.WriteLine("SetMousePos: {0}", Network.Instance.SetMousePos(id, 100, 0));
            Console.WriteLine("SendMouseButton down: {0}", Network.Instance.SendMouseButton(id, false, true, false, false, false, false, false, false, false, false));
            Console.WriteLine("SendMouseButton up: {0}", Network.Instance.SendMouseButton(id, true, false, false, false, false, false, false, false, false, false));
            Console.WriteLine("SendMouseWheel: {0}", Network.Instance.SendMouseWheel(id, 120));
            Console.WriteLine("SendKey down: {0}", Network.Instance.SendKey(id, 0x41, 0x1E, true));
            Console.WriteLine("SendKey up: {0}", Network.Instance.SendKey(id, 0x41, 0x1E, false));
            Console.WriteLine("SetMousePos: {0}", Network.Instance.SetMousePos(id, -200, 0));
            // Waits at most 5000 ms; on a timeout it prints False and the program still goes on to
            // leave and disconnect.
            Console.WriteLine("leave event received: {0}", left.WaitOne(5000));
            Console.WriteLine("SendUserLeave: {0}", Network.Instance.SendUserLeave(id));
            Network.Instance.Disconnect(id);
            Console.WriteLine("Disconnect: done");
            return 0;
        }
    }
}
