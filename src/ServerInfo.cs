using System;
using System.Net;

namespace TE
{
    /// <summary>
    /// A game server as it is hosted, announced on the LAN and listed by the master server.
    /// </summary>
    public class ServerInfo
    {
        public ServerInfo(string name, IPEndPoint externalIP, bool isLocal)
        {
            Name = name;
            ExternalIP = externalIP;
            IsLocal = isLocal;
        }

        public string Name { get; private set; }

        /// <summary>
        /// The address clients reach the server at; its port is the one the server listens on.
        /// </summary>
        public IPEndPoint ExternalIP { get; private set; }

        /// <summary>
        /// True for a LAN server, which answers discovery requests and does not use the master server.
        /// </summary>
        public bool IsLocal { get; private set; }

        /// <summary>
        /// Given by the master server on registering; 0 until then.
        /// </summary>
        public int Id { get; private set; }

        /// <summary>
        /// Given by the master server on registering; proves in heartbeats that they come from this server.
        /// </summary>
        public string PrivateKey { get; private set; }

        public void SetCredentials(int id, string privateKey)
        {
            Id = id;
            PrivateKey = privateKey;
        }

        /// <summary>
        /// "id a:b:c:d:port name" with the name URL-escaped; the private key is not included. Parse reads it back.
        /// </summary>
        public override string ToString()
        {
            return Id.ToStringInvariant() + " " + ExternalIP.ToStringInvariant() + " " + Uri.EscapeDataString(Name);
        }

        /// <summary>
        /// Reads a server written by ToString; null if the text is not in that form.
        /// </summary>
        public static ServerInfo Parse(string text, bool isLocal)
        {
            string[] parts = text.Split(' ');
            int id;
            if (parts.Length != 3 || !int.TryParse(parts[0], out id))
            {
                return null;
            }

            IPEndPoint endPoint = ValueTypeStringConverter.IPEndPoint(parts[1]);
            if (endPoint == null)
            {
                return null;
            }

            ServerInfo info = new ServerInfo(Uri.UnescapeDataString(parts[2]), endPoint, isLocal);
            info.Id = id;
            return info;
        }
    }
}
