namespace Melsarex.Common
{
    public static class EkitEnumerations
    {

        /// <summary>
        /// Values go in the type field of a packet, so both ends must use the same numbers. The
        /// gaps between codes are part of the wire format, and renumbering any entry breaks
        /// compatibility with the other side.
        /// </summary>
        public enum NETWORK_PACKET
        {
            ERROR = 0,              //This packet is an error
            EVENT = 1,              //This packet is an event
            REPLY = 2,              //This packet is a reply or responce to something else
            VERSION = 3,            //Packet contains package version information
            AUTH = 4,               //Packet contains authorisation data
            SCREEN_DIMENSIONS = 10, //Packet contains screen dimensions


            USER_ENTER = 110,  //User entered the server desk

            USER_REMOVE = 200, //User ended the session

            USER_LEAVE = 210,  //user left (arrived at a screen edge)

            USER_COLOR = 300,  //user wants a specific color

            USER_TEXT = 400,   //User wants to display some text

            USER_ALIVE = 500,  //User is alive

            USER_MOUSE_MOTION_ABS = 1000, //User's mouse has moved absolute

            USER_MOUSE_MOTION_REL = 1100, //User's mouse has moved relative

            USER_MOUSE_BUTTON = 1200, //User's mouse buttons have chanced

            USER_MOUSE_WHEEL = 1300, //User's mouse wheel has changes

            USER_KEYBOARD_KEY = 2000, //User's keyboard key has changed

            USER_CUSTOM = 3000, //for custom messages

            USER_CUSTOM_A = 5000, //for custom messages

            USER_CUSTOM_B = 6000 //for custom messages


        }

        public enum NETWORK_VERSION
        {
            MAJOR = 1,
            MINOR = 0
        }

        public enum NETWORK_AUTHORIZATION
        {
            HANDSHAKE_SIMPLE = 0,
            HANDSHAKE_PASSWORD = 1
        }

        public enum NETWORK_ERROR
        {
            OLD_VERSION = 0
        }

        public enum NETWORK_EVENT
        {
            LEAVE = 0
        }

        /// <summary>
        /// NONE is 0 and the following members count upward from it (YMIN is 1 through XMAX is 4).
        /// Inserting a member shifts the later values sent as warp_type.
        /// </summary>
        public enum NETWORK_WARPTYPE
        {
            NONE = 0,
            YMIN,
            YMAX,
            XMIN,
            XMAX
        }
    }
}
