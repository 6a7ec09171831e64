using System.Net.Sockets;
using System.Text;
using DirectDataLink.Entities;

namespace DirectDataLink.Extensions
{
    /// <summary>
    /// Provides extension helpers to read responses and manage socket lifecycle for communication contexts.
    /// </summary>
    public static class CommunicationInfoExtensions
    {
        /// <summary>
        /// Reads a full response telegram from the network stream associated with the communication info and disconnects the socket.
        /// </summary>
        /// <param name="communicationInfo">The communication context containing socket and stream.</param>
        /// <returns>The complete response XML content as a string, or an empty string when no data is received.</returns>
        public static string RecievedResponseTelegram(this CommunicationInfo communicationInfo)
        {
            string telegramContent = string.Empty;

            // DisconnectSocket runs after the first complete telegram, which makes Connected
            // false, so at most one telegram is read and returned.
            while (communicationInfo.Socket!.Connected)
            {
                try
                {
                    int bytesRead, length;

                    //Get header
                    byte[] header = new byte[4];
                    // ReadAtLeast waits until all four header bytes arrive, even in pieces; 0
                    // means the peer closed first, leaving the result empty.
                    bytesRead = communicationInfo.NetworkStream!.ReadAtLeast(header, 4, false);
                    if (bytesRead == 0)
                    {
                        break;
                    }

                    byte[] reversedHeader = new byte[4];

                    for (int i = 0; i < 4; i++)
                    {
                        reversedHeader[i] = header[3 - i];
                    }

                    // The big-endian length counts its own four bytes: 00 00 00 2A gives 42, so 38
                    // body bytes follow. A value below 4 is rejected.
                    length = BitConverter.ToInt32(reversedHeader, 0) - 4;

                    if (length < 0)
                    {
                        throw new InvalidDataException("Invalid telegram length header.");
                    }

                    //Get telegram data
                    using MemoryStream data = new MemoryStream();
                    // At most 8 KiB is buffered per read, whatever the header claims.
                    byte[] buffer = new byte[Math.Min(length, 8192)];
                    bytesRead = 0;
                    while (bytesRead != length)
                    {
                        int read = communicationInfo.NetworkStream.Read(buffer, 0, Math.Min(buffer.Length, length - bytesRead));

                        // The peer closed before the announced length arrived.
                        if (read == 0)
                        {
                            throw new EndOfStreamException("Incomplete telegram data.");
                        }

                        data.Write(buffer, 0, read);
                        bytesRead += read;
                    }

                    // Reached only with a header of exactly 4, an empty body; the result stays
                    // empty.
                    if (bytesRead == 0)
                    {
                        break;
                    }

                    telegramContent = Encoding.UTF8.GetString(data.ToArray());

                    communicationInfo.DisconnectSocket();
                }
                catch (Exception)
                {
                    throw;
                }
            }

            // Also closes on the early exits; a call after an earlier disconnect just returns
            // true.
            communicationInfo.DisconnectSocket();

            return telegramContent;
        }

        /// <summary>
        /// Safely closes the network stream and socket if they are open.
        /// </summary>
        /// <param name="communicationInfo">The communication context.</param>
        /// <returns><c>true</c> when the socket is closed or already disconnected; otherwise <c>false</c>.</returns>
        public static bool DisconnectSocket(this CommunicationInfo communicationInfo)
        {
            bool result;
            // A missing or already closed socket counts as disconnected. If a closing step throws,
            // the later ones are skipped and false is returned.
            if (communicationInfo.Socket != null && communicationInfo.Socket.Connected)
            {
                try
                {
                    communicationInfo.NetworkStream!.Close();
                    communicationInfo.Socket.Shutdown(SocketShutdown.Both);
                    communicationInfo.Socket.Close();
                    result = true;
                }
                catch
                {
                    result = false;
                }
            }
            else
            {
                return true;
            }

            return result;
        }
    }
}
