using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Intel.Cst.Ipc
{
    /// <summary>
    /// Keeps one handler for each kind of incoming message and hands each message to the handler
    /// whose type it is or derives from. The handler runs on the thread pool, so the transport's
    /// reader loop goes on reading while it works.
    /// </summary>
    internal class MessageBroker : IMessageBroker
    {
        private readonly ILogger<MessageBroker> logger;
        private readonly ConcurrentDictionary<Type, Func<BaseMessage, Task>> handlers = new();

        public MessageBroker(ILogger<MessageBroker> logger)
        {
            this.logger = logger;
        }

        public void RegisterResponseMessageHandler(IMessageHandler<UserClientResponseMessage> handler) => Register(handler);

        public void RegisterEventMessageHandler(IMessageHandler<EventMessage> handler) => Register(handler);

        public void RegisterFeatureSuccessMessageHandler(IMessageHandler<FeatureSuccessMessage> handler) => Register(handler);

        public void RegisterFeatureErrorMessageHandler(IMessageHandler<FeatureErrorMessage> handler) => Register(handler);

        private void Register<T>(IMessageHandler<T> handler) where T : BaseMessage
        {
            handlers[typeof(T)] = message => handler.HandleMessageAsync((T)message);
        }

        public void HandleIncomingMessage(BaseMessage message)
        {
            var handler = handlers.FirstOrDefault(entry => MessageHelper.IsSubclassOrBase(entry.Key, message.GetType())).Value;
            if (handler == null)
            {
                logger.LogWarning($"No handler for message type {message.GetType()}! Ignoring.");
                return;
            }

            Task.Run(() => handler(message)).ContinueWith(
                task => logger.LogError($"Handling {message.GetType()} failed: {task.Exception}"),
                TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
