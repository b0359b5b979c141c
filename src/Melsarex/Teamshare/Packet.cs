/*
 * Frames every message as a fixed 16-byte packet of four 32-bit integers: a type followed by three
 * values whose meaning depends on that type. Send writes one whole packet and Receive reads one
 * back, both on a socket the caller has already connected. Send turns socket errors and short
 * writes into false, while Receive turns any exception or a stream that ends early into false.
 */
using System;
using System.Net.Sockets;
using System.Text;

namespace Melsarex.Teamshare
{
    public static class Packet
    {
        public enum HandShakeEnums
        {
            SERVER_REPLY = 1234,
            CLIENT_REPLY = 4321,
        }

        public static bool Send(Socket socket, int type, int A, int B, int C)
        {
            Int32 pos = 0;
            // Layout: bytes 0-3 type, 4-7 A, 8-11 B, 12-15 C, each in BitConverter's machine byte
            // order, and Receive reads them back from the same offsets. Example: on a
            // little-endian machine a type of 1000 is written as E8 03 00 00.
            byte[] package = new byte[16];

            byte[] bytes = System.BitConverter.GetBytes(type);
            foreach (var b in bytes)
            {
                package[pos++] = b;
            }

            bytes = System.BitConverter.GetBytes(A);
            foreach (var b in bytes)
            {
                package[pos++] = b;
            }

            bytes = System.BitConverter.GetBytes(B);
            foreach (var b in bytes)
            {
                package[pos++] = b;
            }

            bytes = System.BitConverter.GetBytes(C);
            foreach (var b in bytes)
            {
                package[pos++] = b;
            }



            int bytesCount;

            // Only SocketException is caught here; any other exception thrown by socket.Send
            // reaches the caller.
            try
            {
                bytesCount = socket.Send(package);
                // A send that accepts fewer than 16 bytes counts as failure, and the rest of the
                // packet is not sent again.
                if (package.Length != bytesCount)
                {
                    return false;
                }
            }
            catch (SocketException)
            {
                return false;
            }

            return true;
        }


        /// <summary>
        /// A single Receive call may return fewer than 16 bytes even on a healthy stream, so reading
        /// goes on until the whole packet is in; a stream that ends first is reported as failure.
        /// The out values are zeroed first so they are defined on every path.
        /// </summary>
        public static bool Receive(Socket socket, out int type, out int codeA, out int codeB, out int codeC)
        {
            byte[] package = new byte[16];

            Int32 bytesCount = 0;
            type = codeA = codeB = codeC = 0;
            try
            {
                Int32 read;
                // Each call asks only for the bytes still missing and writes them after those
                // already read; a return of 0 means the peer closed the stream and ends the loop.
                // Example: reads of 10 and then 6 bytes end with bytesCount at 16.
                while (bytesCount < 16 && (read = socket.Receive(package, bytesCount, 16 - bytesCount, SocketFlags.None)) > 0)
                {
                    bytesCount += read;
                }
            }
            catch (Exception)
            {
                return false;
            }
            // Reached when the stream closed part-way through a packet; the out values keep the
            // zeros set above.
            if (bytesCount < 16)
            {
                return false;
            }
            type = System.BitConverter.ToInt32(package, 0);
            codeA = System.BitConverter.ToInt32(package, 4);
            codeB = System.BitConverter.ToInt32(package, 8);
            codeC = System.BitConverter.ToInt32(package, 12);

            return true;
        }

    }
}
