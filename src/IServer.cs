/*
 * Combines IDisposable with a Start call, registration of an IIncomingMessageHandler, and
 * HandleMessages for processing what has been received.
 */
using System;

namespace TE
{
    public interface IServer : IDisposable
    {
        void HandleMessages();
        void RegisterIncomingMessageHandler(IIncomingMessageHandler handler);
        void Start();
    }
}
