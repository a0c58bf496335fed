/*
 * Exposes network settings and a message handler, sends NAT punch data for a joiner, and shuts
 * down with Die. It learns the master-server registration result either as an id with a key or as
 * a status.
 */
namespace TE
{
    public interface IServerCommunication 
    {
        INetworkSettingsProvider Settings { get; }
        IIncomingMessageHandler MessageHandler { get; }
        void SendNatPunchMessage(NatPunchData joiner);
        void Die();
        void OnRegisteredToMasterServer(int id, string privateKey);
        void OnCouldNotRegisterToMasterServer(MasterserverCommunicationStatus response);
    }
}
