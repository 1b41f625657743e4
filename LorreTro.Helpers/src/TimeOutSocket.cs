using System;
using System.Net.Sockets;

namespace LorreTro.Helpers
{
    public static class TimeOutSocket
    {
        /// <summary>
        /// Connects to the TCP port and closes again. Throws TimeoutException if the connect does
        /// not finish within timeoutMSec; EndConnect passes on any connect error. With ipv6 the
        /// connect goes over IPv6, else over IPv4.
        /// </summary>
        public static void CheckConnect(string server, int port, int timeoutMSec, bool ipv6)
        {
            using (var client = new TcpClient(ipv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork))
            {
                IAsyncResult result = client.BeginConnect(server, port, null, null);
                try
                {
                    if (result.AsyncWaitHandle.WaitOne(timeoutMSec, false))
                        client.EndConnect(result);
                    else
                        throw new TimeoutException("TimeOut Exception");
                }
                finally
                {
                    // The wait handle is closed on both the success path and the timeout path.
                    result.AsyncWaitHandle.Close();
                }
            }
        }
    }
}
