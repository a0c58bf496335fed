/*
 * Adds ServerInfo entries, reports RegistrationStatus, and drives registration and heartbeats
 * through calls that take a real delta time; heartbeats also take a ping in milliseconds.
 */
namespace TE
{
    public interface IServerToMasterServerCommunication
    {
        void AddServer(ServerInfo serverInfo);
        MasterserverCommunicationStatus RegistrationStatus { get; }

        void HandleRegistering(float realDeltaTime);
        void HandleHeartbeats(float realDeltaTime, ServerInfo serverInfo, int pingMilliseconds);
    }
}
