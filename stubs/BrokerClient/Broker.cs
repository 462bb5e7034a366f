// Stand-in for the device-management broker client. The real broker is a service that hands each
// request to the plug-in owning its contract; this one handles, in process, the one contract
// MessageToast uses: it reads the queued message back and, on another thread, answers with what it
// queued.
using System;
using System.Threading;
using System.Threading.Tasks;
using Lenovo.Modern.CoreTypes.Contracts.Messaging.v2;
using Lenovo.Modern.CoreTypes.Contracts.Messaging.v2.Commands;
using Lenovo.Modern.CoreTypes.Utilities;
using Lenovo.Modern.ImController.ImClient.Models;

namespace Lenovo.Modern.ImController.ImClient.Models
{
    public class ContractRequest
    {
        public string Name { get; set; }
        public ContractCommandRequest Command { get; set; }
    }

    public class ContractCommandRequest
    {
        public string Name { get; set; }
        public string Parameter { get; set; }
        public string RequestType { get; set; }
    }

    /// <summary>
    /// An accepted request: its ID, and the task that gives the broker's response.
    /// </summary>
    public class BrokerRequestTask
    {
        public Guid TaskId { get; set; }
        public Task<BrokerResponse> ResponseRetreivalTask { get; set; }
    }

    public class BrokerResponse
    {
        public BrokerResponseTask Task { get; set; }
    }

    public class BrokerResponseTask
    {
        public ContractResponse ContractResponse { get; set; }
    }

    public class ContractResponse
    {
        public ContractCommandResponse Response { get; set; }
    }

    public class ContractCommandResponse
    {
        public string Data { get; set; }
    }
}

namespace Lenovo.Modern.ImController.ImClient.Services
{
    public class BrokerRequestAgent
    {
        /// <summary>
        /// Returns null for a request that no handler takes.
        /// </summary>
        public Task<BrokerRequestTask> MakeRequestAsync(ContractRequest request, Action<BrokerResponse> responseHandler, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (request?.Name != ContractConstants.Get.ContractName || request.Command?.Name != ContractConstants.Get.CommandNameQueueMessageAction)
            {
                return Task.FromResult<BrokerRequestTask>(null);
            }

            // As from the broker service, the response arrives later, on another thread.
            var responseTask = Task.Run(() =>
            {
                var response = QueueMessage(Serializer.Deserialize<MessageQueueRequest>(request.Command.Parameter));
                responseHandler?.Invoke(response);
                return response;
            });
            return Task.FromResult(new BrokerRequestTask { TaskId = Guid.NewGuid(), ResponseRetreivalTask = responseTask });
        }

        private static BrokerResponse QueueMessage(MessageQueueRequest message)
        {
            var data = $"queued message {message.Id} for {message.AssociatedApp} from {message.RequestingComponent}";
            return new BrokerResponse
            {
                Task = new BrokerResponseTask { ContractResponse = new ContractResponse { Response = new ContractCommandResponse { Data = data } } }
            };
        }
    }
}
