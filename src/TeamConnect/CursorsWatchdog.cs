/*
 * Expects regular pings and, when none has arrived within two seconds, asks Windows to reload the
 * system cursors. Start blocks the thread that calls it until the watch ends. Meanwhile other code
 * calls PingCallback repeatedly to keep it alive and TerminateCallback to stop it without the
 * reload.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace TeamConnect
{
    //Stops mouse cursors disappering randomly
    public static class CursorsWatchdog
    {
        const UInt32 SPI_SETCURSORS = 0x0057;
        public const int WATCH_PERIOD = 2000;

        [DllImport("user32.dll", EntryPoint = "SystemParametersInfo", SetLastError = true)]
        static extern bool SystemParametersInfoSet(UInt32 action, UInt32 param, UInt32 vparam, UInt32 init);

        //Callback delegates
        public delegate void Ping_Delegate();
        public static Ping_Delegate PingCallback;
        public delegate void Terminate_Delegate();
        public static Terminate_Delegate TerminateCallback;

        //Flags
        private static volatile bool m_ExitRequested = false;
        private static bool m_IsRunning = false;

        //Synchro
        private static long m_LastPing = 0;

        // starts the watchdog 
        public static void Start()
        {
            Ping();
            // A second call to Start while one is already running only counts as a ping and
            // returns at once.
            if (m_IsRunning == true)
                return;
            PingCallback = Ping;
            TerminateCallback = Terminate;
            m_IsRunning = true;
            do
                Thread.Sleep(WATCH_PERIOD);
            while (HealthCheck() == true && m_ExitRequested != true);
            if (m_ExitRequested == true)
                return;
            // Reached only when pings have lapsed; SPI_SETCURSORS with zero arguments reloads the
            // system cursors, after which Start can run again.
            SystemParametersInfoSet(SPI_SETCURSORS, 0, 0, 0);
            m_IsRunning = false;
        }

        //Pings the watchdog 
        private static void Ping()
        {
            m_LastPing = DateTime.Now.Ticks;
        }

        //Terminates the watchdog 
        private static void Terminate()
        {
            if (m_IsRunning == true)
                m_ExitRequested = true;
        }

        //Checks if watchdog service is healthy
        private static bool HealthCheck()
        {
            long Now = DateTime.Now.Ticks;
            // Gives the milliseconds since the last ping, so a ping 2500 ms ago fails the check
            // and one 1500 ms ago passes.
            long Diff = (Now - m_LastPing) / TimeSpan.TicksPerMillisecond;
            if (Diff > WATCH_PERIOD)
                return false;
            return true;
        }
    }
}
