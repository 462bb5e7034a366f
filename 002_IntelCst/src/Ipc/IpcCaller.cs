using Intel.Cst.Client;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Intel.Cst.Ipc
{
    /// <summary>
    /// The IpcCaller class is internal and implements the IIpcCaller and IMessageHandler interfaces.
    /// The IPC is message-bus based and allows calls from clients using UserClientRequestMessages to a remote service,
    /// who responds with a UserClientResponseMessage over the same bus, which the IpcCaller receives.
    ///
    /// The constructor stores the message broker and message proxy and registers this instance
    /// as the handler for response messages.
    ///
    /// RemoteCall sends a UserClientRequestMessage to the remote service and awaits its response.
    ///
    /// A RequestErrorMessage received as the response is turned into an ErrorException.
    /// </summary>
    [RequestMessageSource]
    internal class IpcCaller : IpcSynchronizer, IIpcCaller, IMessageHandler<UserClientResponseMessage>
    {
        private readonly IMessageBroker messageBroker;
        private readonly IMessageProxy messageProxy;

        public IpcCaller(ILogger<IpcCaller> logger, IMessageBroker messageBroker, IMessageProxy messageProxy) :
            base(logger)
        {
            this.messageBroker = messageBroker;
            this.messageBroker.RegisterResponseMessageHandler(this);
            this.messageProxy = messageProxy;
        }

        public Task HandleMessageAsync(UserClientResponseMessage request)
        {
            return base.HandleMessageAsync(request);
        }

        public async ValueTask<UserClientResponseMessage> RemoteCall(UserClientRequestMessage request, CancellationToken token)
        {
            // Waiting and matching the response are done by IpcSynchronizer; only the type of the
            // result is checked here.
            RequestResponseBaseMessage serverResponse = await base.RemoteCall(request, token).ConfigureAwait(false);

            // Derived response types are also accepted, because IsSubclassOrBase also matches
            // exact types and subclasses.
            if (!MessageHelper.IsSubclassOrBase(typeof(UserClientResponseMessage), serverResponse.GetType()))
            {
                throw new NotSupportedException("Unexpected message type encountered.");
            }

            return (UserClientResponseMessage)serverResponse;
        }

        protected override Task SendMessageToProxyAsync(RequestResponseBaseMessage request, CancellationToken token)
        {
            // Only user-client messages may go through this proxy; any other request type fails
            // before anything is sent.
            if (!MessageHelper.IsSubclassOrBase(typeof(UserClientRequestResponseMessage), request.GetType()))
            {
                throw new NotSupportedException("Unrecognized message type encountered.");
            }
            return this.messageProxy.SendMessageAsync((UserClientRequestResponseMessage)request);
        }

        protected override void ProcessResponse(RequestResponseBaseMessage serverResponse)
        {
            // Exact type match, so a subclass of RequestErrorMessage is not turned into an
            // ErrorException here.
            if (typeof(RequestErrorMessage) == serverResponse.GetType())
            {
                throw new ErrorException(((RequestErrorMessage)serverResponse).Status);
            }
        }
    }
}
