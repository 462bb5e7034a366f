namespace Intel.Cst.Ipc
{
    /// <summary>
    /// Hands each message read from the transport to the handler registered for its type.
    /// </summary>
    internal interface IMessageBroker
    {
        void RegisterResponseMessageHandler(IMessageHandler<UserClientResponseMessage> handler);
        void RegisterEventMessageHandler(IMessageHandler<EventMessage> handler);
        void RegisterFeatureSuccessMessageHandler(IMessageHandler<FeatureSuccessMessage> handler);
        void RegisterFeatureErrorMessageHandler(IMessageHandler<FeatureErrorMessage> handler);
        void HandleIncomingMessage(BaseMessage message);
    }
}
