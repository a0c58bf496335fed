/*
 * The client reports join progress through UpdateJoinInfo, a refusal status through
 * OnCouldNotJoin, and a failed master server exchange through OnMasterServerCommunicationError.
 */
using TE.Network;

namespace TE
{
    /// <summary>
    /// Communication of the client with the game that is joining
    /// </summary>
    public interface IClientCommunication
    {
        INetworkSettingsProvider Settings { get; }
        IIncomingMessageHandler MessageHandler { get; }

        void UpdateJoinInfo(ClientStatus clientStatus, int estimatedTimeToActualJoin);
        void OnCouldNotJoin(MasterserverCommunicationStatus response);
        void OnMasterServerCommunicationError();
    }
}
