/*
 * Stand-in for the game's master server, the service on the internet that internet game servers
 * register with and send heartbeats to, that lists them and that passes joining clients on to them
 * for a NAT punch. That server is not part of this project; this is a plain HTTP listener on this
 * machine (127.0.0.1) answering the requests of TE.MasterserverCommunicationHttpHelper from what it
 * was told, kept in memory (a new instance knows no servers). Its URL is what the game's
 * INetworkSettingsProvider.MasterServerUrl points at.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;

namespace MasterServer
{
    public class HttpMasterServer : IDisposable
    {
        private class Server
        {
            public int Id;
            public string PrivateKey;
            public string Name;
            public IPEndPoint EndPoint;
            public DateTime LastHeartbeat;
            public List<string> WaitingClients = new List<string>();
        }

        // The status numbers of TE.MasterserverCommunicationStatus.
        private const string OK = "-1", ERROR_SERVER_LOGIN = "3", ERROR_SERVER_DEAD = "4", ERROR_SERVER_IP_RESERVED = "6",
            ERROR_ALREADY_JOINING = "8", ERROR_UNKNOWN = "10000";

        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<int, Server> servers = new Dictionary<int, Server>();
        private int lastId;

        /// <summary>
        /// Starts listening at http://127.0.0.1:port/.
        /// </summary>
        public HttpMasterServer(int port)
        {
            Url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            Thread thread = new Thread(Serve);
            thread.IsBackground = true;
            thread.Start();
        }

        public string Url { get; private set; }

        public void Dispose()
        {
            listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return; // Closed.
                }

                string answer;
                lock (servers)
                {
                    answer = Answer(context.Request);
                }
                byte[] bytes = Encoding.ASCII.GetBytes(answer);
                try
                {
                    context.Response.ContentType = "text/plain";
                    context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
                catch (Exception)
                {
                    // The asker has gone; serve the next one.
                }
            }
        }

        private string Answer(HttpListenerRequest request)
        {
            IPAddress from = request.RemoteEndPoint.Address;
            Server server = null;
            int id;
            if (int.TryParse(request.QueryString["id"], out id))
            {
                servers.TryGetValue(id, out server);
            }

            switch (request.QueryString["action"])
            {
                case "addserver":
                    {
                        int port;
                        string name = request.QueryString["name"];
                        if (!int.TryParse(request.QueryString["port"], out port) || name == null)
                        {
                            return ERROR_UNKNOWN + "\n";
                        }
                        IPEndPoint endPoint = new IPEndPoint(from, port);
                        foreach (Server other in servers.Values)
                        {
                            if (other.EndPoint.Equals(endPoint))
                            {
                                return ERROR_SERVER_IP_RESERVED + "\n";
                            }
                        }
                        Server added = new Server
                        {
                            Id = ++lastId,
                            PrivateKey = Guid.NewGuid().ToString("N"),
                            Name = name,
                            EndPoint = endPoint,
                            LastHeartbeat = DateTime.UtcNow
                        };
                        servers.Add(added.Id, added);
                        return OK + "\n" + added.Id + " " + added.PrivateKey + "\n";
                    }
                case "heartbeat":
                    {
                        if (server == null)
                        {
                            return ERROR_SERVER_DEAD + "\n";
                        }
                        if (server.PrivateKey != request.QueryString["key"])
                        {
                            return ERROR_SERVER_LOGIN + "\n";
                        }
                        server.LastHeartbeat = DateTime.UtcNow;
                        StringBuilder answer = new StringBuilder(OK + "\n");
                        foreach (string client in server.WaitingClients)
                        {
                            answer.Append(client).Append('\n');
                        }
                        server.WaitingClients.Clear();
                        return answer.ToString();
                    }
                case "join":
                    {
                        if (server == null)
                        {
                            return ERROR_SERVER_DEAD + "\n";
                        }
                        IPEndPoint internalEndPoint = ParseEndPoint(request.QueryString["endpoint"]);
                        if (internalEndPoint == null)
                        {
                            return ERROR_UNKNOWN + "\n";
                        }
                        // The client's address as seen from here, with the port it listens on.
                        IPEndPoint externalEndPoint = new IPEndPoint(from, internalEndPoint.Port);
                        string client = Write(internalEndPoint) + " " + Write(externalEndPoint);
                        if (server.WaitingClients.Contains(client))
                        {
                            return ERROR_ALREADY_JOINING + "\n";
                        }
                        server.WaitingClients.Add(client);
                        return OK + "\n" + (int)(DateTime.UtcNow - server.LastHeartbeat).TotalSeconds + "\n";
                    }
                case "serverlist":
                    {
                        StringBuilder answer = new StringBuilder(OK + "\n");
                        foreach (Server listed in servers.Values)
                        {
                            answer.Append(listed.Id).Append(' ').Append(Write(listed.EndPoint)).Append(' ')
                                .Append(Uri.EscapeDataString(listed.Name)).Append('\n');
                        }
                        return answer.ToString();
                    }
                default:
                    return ERROR_UNKNOWN + "\n";
            }
        }

        /// <summary>
        /// Endpoints are written "a:b:c:d:port", as TE.ValueTypeStringConverter writes them.
        /// </summary>
        private static string Write(IPEndPoint endPoint)
        {
            return string.Join(":", endPoint.Address.GetAddressBytes()) + ":" + endPoint.Port;
        }

        private static IPEndPoint ParseEndPoint(string text)
        {
            string[] parts = (text ?? "").Split(':');
            byte[] address = new byte[4];
            int port;
            for (int i = 0; i < 4; i++)
            {
                if (parts.Length != 5 || !byte.TryParse(parts[i], out address[i]))
                {
                    return null;
                }
            }
            if (!int.TryParse(parts[4], out port) || port < IPEndPoint.MinPort || port > IPEndPoint.MaxPort)
            {
                return null;
            }
            return new IPEndPoint(new IPAddress(address), port);
        }
    }
}
