namespace System.Net
{
    public static class NetExts
    {
        /// <summary>An IP address or a host name resolved to its first IPv4 address; null when neither.</summary>
        public static IPAddress ParseAddress(this string address)
        {
            IPAddress ipAddress;
            if (IPAddress.TryParse(address, out ipAddress)) return ipAddress;
            try
            {
                foreach (IPAddress item in Dns.GetHostAddresses(address))
                    if (item.AddressFamily == Sockets.AddressFamily.InterNetwork) return item;
            }
            catch (Sockets.SocketException) { }
            return null;
        }
    }
}
