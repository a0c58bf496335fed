/*
 * Wraps the master server protocol for servers and clients. Each request method builds the action
 * query and returns a started HttpFetcherThreaded; the caller waits for its text and passes it to
 * the matching Parse method. Every Parse method first runs ParseStatus, which splits off the
 * status line and the non-empty data lines. Each Parse method then returns a non-OK status
 * unchanged and checks the data's shape. Data that is badly formed turns an OK into
 * INTERNALERROR_INVALIDRESPONSE. The instance holds only the URL and the timeout, so requests do
 * not depend on one another.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;

namespace TE
{
    /// <summary>
    /// Builds the master server's HTTP requests and reads its answers. A request is the master server URL
    /// with "?action=addserver|heartbeat|join|serverlist" and its values. An answer is lines of text: the
    /// first is a MasterserverCommunicationStatus number (-1 is OK), the rest the data of an OK answer:
    /// addserver "id privateKey"; heartbeat one "internal external" endpoint pair per client waiting to join;
    /// join the whole seconds since the server's last heartbeat; serverlist one ServerInfo line per server.
    /// Endpoints are written "a:b:c:d:port".
    /// </summary>
    public class MasterserverCommunicationHttpHelper
    {
        private readonly string url;

        public MasterserverCommunicationHttpHelper(string masterServerUrl)
        {
            this.url = masterServerUrl;
            // The default of ten seconds applies to every request made after construction unless
            // TimeoutMilliseconds is changed.
            this.TimeoutMilliseconds = 10000;
        }

        public int TimeoutMilliseconds { get; set; }

        public HttpFetcherThreaded AddServer(ServerInfo info)
        {
            // The name is percent-escaped so spaces or '&' in it cannot break the query; the port
            // is the external one.
            return Request("addserver&port=" + info.ExternalIP.Port.ToStringInvariant() + "&name=" + Uri.EscapeDataString(info.Name));
        }

        public HttpFetcherThreaded Hearbeat(ServerInfo info, int pingMilliseconds)
        {
            // The private key from ParseAddServerResponse proves that the caller owns server id.
            return Request("heartbeat&id=" + info.Id.ToStringInvariant() + "&key=" + Uri.EscapeDataString(info.PrivateKey)
                + "&ping=" + pingMilliseconds.ToStringInvariant());
        }

        public HttpFetcherThreaded Join(ServerInfo serverToJoin, IPEndPoint natData)
        {
            // The endpoint is written in the "a:b:c:d:port" form the protocol uses.
            return Request("join&id=" + serverToJoin.Id.ToStringInvariant() + "&endpoint=" + natData.ToStringInvariant());
        }

        public HttpFetcherThreaded GetServerList()
        {
            return Request("serverlist");
        }

        public MasterserverCommunicationStatus ParseAddServerResponse(string response, out int id, out string privateKey)
        {
            id = 0;
            privateKey = null;
            List<string> data;
            MasterserverCommunicationStatus status = ParseStatus(response, out data);
            if (status != MasterserverCommunicationStatus.OK)
            {
                return status;
            }

            // The data must be exactly one line of exactly two space-separated parts: "12 abc"
            // gives id 12 and key "abc", while "12 abc def" or an extra line is invalid.
            string[] parts = data.Count == 1 ? data[0].Split(' ') : new string[0];
            if (parts.Length != 2 || !int.TryParse(parts[0], out id))
            {
                return MasterserverCommunicationStatus.INTERNALERROR_INVALIDRESPONSE;
            }
            privateKey = parts[1];
            return status;
        }

        /// <summary>
        /// Entries are appended to the caller's list, which is not cleared first. If a later line
        /// is malformed, entries from the earlier lines stay in it.
        /// </summary>
        public MasterserverCommunicationStatus ParseHearbeatResponse(string response, ref List<NatPunchData> clientsWaitingToJoin)
        {
            List<string> data;
            MasterserverCommunicationStatus status = ParseStatus(response, out data);
            if (status != MasterserverCommunicationStatus.OK)
            {
                return status;
            }

            foreach (string line in data)
            {
                string[] parts = line.Split(' ');
                // A line without exactly two parts leaves both endpoints null, so it fails the
                // check below.
                IPEndPoint internalEndPoint = parts.Length == 2 ? ValueTypeStringConverter.IPEndPoint(parts[0]) : null;
                IPEndPoint externalEndPoint = parts.Length == 2 ? ValueTypeStringConverter.IPEndPoint(parts[1]) : null;
                if (internalEndPoint == null || externalEndPoint == null)
                {
                    return MasterserverCommunicationStatus.INTERNALERROR_INVALIDRESPONSE;
                }
                clientsWaitingToJoin.Add(new NatPunchData(internalEndPoint, externalEndPoint, true));
            }
            return status;
        }

        public MasterserverCommunicationStatus ParseJoinResponse(string response, out int syncTime)
        {
            syncTime = 0;
            List<string> data;
            MasterserverCommunicationStatus status = ParseStatus(response, out data);
            // A non-OK status falls through unchanged with syncTime 0; only an OK answer must
            // carry a single integer line.
            if (status == MasterserverCommunicationStatus.OK && (data.Count != 1 || !int.TryParse(data[0], out syncTime)))
            {
                return MasterserverCommunicationStatus.INTERNALERROR_INVALIDRESPONSE;
            }
            return status;
        }

        public MasterserverCommunicationStatus ParseGetServerListResponse(string response, out List<ServerInfo> servers)
        {
            // The list is created even on failure, and a malformed line returns with the servers
            // parsed before it still in the list.
            servers = new List<ServerInfo>();
            List<string> data;
            MasterserverCommunicationStatus status = ParseStatus(response, out data);
            if (status != MasterserverCommunicationStatus.OK)
            {
                return status;
            }

            foreach (string line in data)
            {
                ServerInfo info = ServerInfo.Parse(line, false);
                if (info == null)
                {
                    return MasterserverCommunicationStatus.INTERNALERROR_INVALIDRESPONSE;
                }
                servers.Add(info);
            }
            return status;
        }

        private HttpFetcherThreaded Request(string actionAndValues)
        {
            return new HttpFetcherThreaded(this.url + "?action=" + actionAndValues, this.TimeoutMilliseconds);
        }

        /// <summary>
        /// Reads the status line and returns the non-empty lines after it in data.
        /// </summary>
        private static MasterserverCommunicationStatus ParseStatus(string response, out List<string> data)
        {
            data = new List<string>();
            // Removing '\r' accepts CRLF answers. A null response becomes one empty line, which
            // fails the integer parse and gives INTERNALERROR_INVALIDRESPONSE.
            string[] lines = (response ?? "").Replace("\r", "").Split('\n');
            int code;
            // For "-1\n12 abc" the first line parses to -1, and "12 abc" becomes the only data
            // line.
            if (!int.TryParse(lines[0].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out code))
            {
                return MasterserverCommunicationStatus.INTERNALERROR_INVALIDRESPONSE;
            }

            for (int i = 1; i < lines.Length; i++)
            {
                // Blank lines, such as the one a trailing newline leaves, are dropped.
                if (lines[i].Length > 0)
                {
                    data.Add(lines[i]);
                }
            }

            // An integer that names no status becomes ERROR_UNKNOWN; data is still filled, but
            // every Parse method ignores it for non-OK statuses.
            if (!Enum.IsDefined(typeof(MasterserverCommunicationStatus), code))
            {
                return MasterserverCommunicationStatus.ERROR_UNKNOWN;
            }
            return (MasterserverCommunicationStatus)code;
        }
    }
}
