/*
 * Supplies network settings: app identifier, version, master server URL, heartbeat interval,
 * ports, timeouts, encryption flag and player name. It also generates keys, turns a key into a
 * Lidgren NetEncryption, and checks whether client and server versions are compatible.
 */
using System;

using Lidgren.Network;

namespace TE
{
    public interface INetworkSettingsProvider
    {
        string AppIdentifier { get; }

        int Version { get; }

        string MasterServerUrl { get; }

        int TimeBetweenServerHeartbeatsInSeconds { get; }

        int ServerPort { get; }
        int ClientPort { get; }

        int ServerTimeoutSeconds { get; }
        int ClientTimeoutSeconds { get; }

        bool IsEncrypted { get; }

        string PlayerName { get; }

        string GenerateEncryptionKey();

        NetEncryption CreateEncryptionObject(string key);

        bool AreVersionsCompatible(int clientVersion, int serverVersion);
    }
}
