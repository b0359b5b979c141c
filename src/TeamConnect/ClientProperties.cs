/*
 * Holds the client's settings and loads them, when constructed, from the Melsarex\TeamConnect key
 * under the current user's Software branch. The first time a setting is missing, its default is
 * written into the registry. Values are stored as strings and parsed to integers, and Save writes
 * each stored field back as text. Assigning Autorun also adds or removes a TeamConnect entry in
 * the per-user Windows Run key right away, including during construction, so the program is
 * registered to start at logon only while Autorun is 1. Connections, ClientFlags and Password are
 * never read from or written to the registry.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Melsarex.Common;
using Microsoft.Win32;

namespace TeamConnect
{
    /// <summary>
    /// Per-user settings under HKEY_CURRENT_USER\Software\Melsarex\TeamConnect. They are read once
    /// in the constructor and written back only by Save.
    /// </summary>
    public class ClientProperties
    {
        //Registry key names
        private const String PORT_REGKEYNAME = "Port";
        private const String JUMP_REGKEYNAME = "JumpGesture";
        /// <summary>
        /// JumpStrenght is the stored value name, so reads and writes must both keep this spelling
        /// or values saved earlier are no longer found.
        /// </summary>
        private const String JUMPSTRENGHT_REGKEYNAME = "JumpStrenght";
        private const String SERVERNAME_REGKEYNAME = "ServerName";
        private const String AUTORUN_REGKEYNAME = "Autorun";
        private const String MINIMIZETRAY_REGKEYNAME = "MinimizeTray";
        private const String AUTOCONNECT_REGKEYNAME = "AutoConnect";
        private const String TOP_REGKEYNAME = "Top";
        private const String LEFT_REGKEYNAME = "Left";

        
        //Default registry key values
        private const String DEFAULT_PORT_REGKEYNAME = "10244";
        /// <summary>
        /// Defaults are strings because GetKey writes them to the registry as they are when a value
        /// is missing, and returns them in place of a read.
        /// </summary>
        private const String DEFAULT_JUMP_REGKEYNAME = "1";
        private const String DEFAULT_JUMPSTRENGHT_REGKEYNAME = "28";
        private const String DEFAULT_SERVERNAME_REGKEYNAME = "";
        private const String DEFAULT_AUTORUN_REGKEYNAME = "0";
        private const String DEFAULT_AUTOCONNECT_REGKEYNAME = "0";
        private const String DEFAULT_MINIMIZETRAY_REGKEYNAME = "1";
        private const String DEFAULT_TOP_REGKEYNAME = "100";
        private const String DEFAULT_LEFT_REGKEYNAME = "100";
        


        //Port value
        public int Port { get; set; }
        //Jump Gesture
        public int UseJumpGesture { get; set; }

        private int _autorun;
        //Autorun
        public int Autorun
        {
            get { return _autorun; }
            set
            {
                _autorun = value;
                List<String> registryPath = new List<string>();
                registryPath.Add("Microsoft");
                registryPath.Add("Windows");
                registryPath.Add("CurrentVersion");
                registryPath.Add("Run");

                // Any value other than 1 removes the entry. The executable path is quoted so that
                // a path containing spaces stays one command.
                if (_autorun == 1)
                {
                    string exePath = Assembly.GetExecutingAssembly().Location;
                    RegistryHelper.SetKey(registryPath, "TeamConnect", "\"" + exePath + "\"");
                }
                else
                {
                    RegistryHelper.DeleteKey(registryPath, "TeamConnect");
                }

            }
        }


        //Minimize to tray when saving client properties
        public int MinimizeToTray { get; set; }
        //Auto connect
        public int AutoConnect { get; set; }

        //Host address
        public String ServerName { get; set; }

        //Number of established connections
        public int Connections { get; set; }

        //Client flags
        public int ClientFlags { get; set; }

        //Host password
        public String Password;

        //Jump
        public int JumpStrength { get; set; }

        public int Top { get; set; }

        public int Left { get; set; }

        List<String> m_registryPath;

        /// <summary>
        /// Each setting is read through GetKey, which returns null only when the registry access
        /// fails; in that case the property keeps its zero value.
        /// </summary>
        public ClientProperties()
        {
            //Registry path
            m_registryPath = new List<string>();
            m_registryPath.Add("Melsarex");
            m_registryPath.Add("TeamConnect");

            //Gets the stored port
            string port = RegistryHelper.GetKey(m_registryPath, PORT_REGKEYNAME, DEFAULT_PORT_REGKEYNAME);
            if (port != null)
            {
                int portVal = 0;
                // Port, UseJumpGesture and JumpStrength are assigned even when parsing fails, so a
                // stored "abc" becomes 0 rather than the default 10244. The settings read after
                // these change only when parsing succeeds.
                int.TryParse(port, out portVal);
                Port = portVal;
            }

            //Gets the stored jump option
            string jumpGesture = RegistryHelper.GetKey(m_registryPath, JUMP_REGKEYNAME, DEFAULT_JUMP_REGKEYNAME);
            if (jumpGesture != null)
            {
                int jumpVal = 0;
                int.TryParse(jumpGesture, out jumpVal);
                UseJumpGesture = jumpVal;
            }

            string jumpStrenght = RegistryHelper.GetKey(m_registryPath, JUMPSTRENGHT_REGKEYNAME, DEFAULT_JUMPSTRENGHT_REGKEYNAME);
            if (jumpStrenght != null)
            {
                int jumpStrengthVal = 0;
                int.TryParse(jumpStrenght, out jumpStrengthVal);
                JumpStrength = jumpStrengthVal;
            }

            //Gets autorun
            string autorun = RegistryHelper.GetKey(m_registryPath, AUTORUN_REGKEYNAME,  DEFAULT_AUTORUN_REGKEYNAME);
            if (autorun != null)
            {
                int autorunVal = 0;
                // Assigning here runs the Autorun setter, so each construction recreates or
                // removes the Run entry to match the stored flag. A stored "1" writes the current
                // executable path, and an unparsable value leaves the Run entry untouched.
                if (int.TryParse(autorun, out autorunVal))
                    Autorun = autorunVal;
            }


            //Gets the stored top location of window
            string TopVal = RegistryHelper.GetKey(m_registryPath, TOP_REGKEYNAME, DEFAULT_TOP_REGKEYNAME);
            if (TopVal != null)
            {
                int TopInt = 0;
             if ( int.TryParse(TopVal, out TopInt))
                Top = TopInt;
            }
           
            //Gets the stored left location of window
            string LeftVal = RegistryHelper.GetKey(m_registryPath, LEFT_REGKEYNAME, DEFAULT_LEFT_REGKEYNAME);
            if (LeftVal != null)
            {
                int LeftInt = 0;
                if (int.TryParse(LeftVal, out LeftInt))
                    Left = LeftInt;
            }
            

            //Gets the stored value of the flag "Minimize to tray" for the host
            string minimizeTray = RegistryHelper.GetKey(m_registryPath, MINIMIZETRAY_REGKEYNAME, DEFAULT_MINIMIZETRAY_REGKEYNAME);
            if (minimizeTray != null)
            {
                int minimizeTrayVal = 0;
                if (int.TryParse(minimizeTray, out minimizeTrayVal))
                    MinimizeToTray = minimizeTrayVal;
            }

            //Gets the stored value of the flag "Autoconnect" for the host
            string autoConnect = RegistryHelper.GetKey(m_registryPath, AUTOCONNECT_REGKEYNAME, DEFAULT_AUTOCONNECT_REGKEYNAME);
            if (autoConnect != null)
            {

                int autoConnectVal = 0;
                if (int.TryParse(autoConnect, out autoConnectVal))
                {
                    AutoConnect = autoConnectVal;
                }
            }


            //Gets the server name
            ServerName = DEFAULT_SERVERNAME_REGKEYNAME;
            // ServerName is set beforehand so that it still holds the default if the read fails.
            string serverName = RegistryHelper.GetKey(m_registryPath, SERVERNAME_REGKEYNAME, DEFAULT_SERVERNAME_REGKEYNAME);
            if (serverName != null)
            {
                ServerName = serverName;
            }

            //Password is not stored
            Password = "";
        }


        public void Save()
        {
            if (m_registryPath != null)
            {
                // Writing Autorun here only updates the stored flag, because the Run entry was
                // already changed when the property was assigned. Each SetKey result is ignored,
                // so a failed write silently leaves the previous value in place.
                RegistryHelper.SetKey(m_registryPath, PORT_REGKEYNAME, Port.ToString());
                RegistryHelper.SetKey(m_registryPath, SERVERNAME_REGKEYNAME, ServerName);
                RegistryHelper.SetKey(m_registryPath, JUMP_REGKEYNAME, UseJumpGesture.ToString());
                RegistryHelper.SetKey(m_registryPath, JUMPSTRENGHT_REGKEYNAME, JumpStrength.ToString());
                RegistryHelper.SetKey(m_registryPath, AUTORUN_REGKEYNAME, Autorun.ToString());
                RegistryHelper.SetKey(m_registryPath, TOP_REGKEYNAME, Top.ToString());
                RegistryHelper.SetKey(m_registryPath, LEFT_REGKEYNAME, Left.ToString());
                RegistryHelper.SetKey(m_registryPath, MINIMIZETRAY_REGKEYNAME, MinimizeToTray.ToString());
                RegistryHelper.SetKey(m_registryPath, AUTOCONNECT_REGKEYNAME, AutoConnect.ToString());
            }
        }
    }
}
