/*
 * Sends a queue-message request to a broker on behalf of one of two applications.
 * SendToastMessageAsync picks a message ID and associated application by version. GenerateMessage
 * then wraps a serialized MessageQueueRequest in a contract command. DispatchMessageAsync sends it
 * with BrokerRequestAgent and prints any response data, dropping any exception so the returned
 * task completes normally.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Lenovo.Modern.CoreTypes.Contracts.Messaging.v2.Commands;
using Lenovo.Modern.CoreTypes.Contracts.Messaging.v2;
using Lenovo.Modern.CoreTypes.Utilities;
using Lenovo.Modern.ImController.ImClient.Models;
using Lenovo.Modern.ImController.ImClient.Services;

namespace MessageToast
{
    // MessageDispatcher class implements the IMessageDispatcher interface.           
    public class MessageDispatcher : IMessageDispatcher
    {
        /// <summary>
        /// Each message ID is paired with the associated application on the following line, one
        /// pair per version.
        /// </summary>
        private readonly string _ToastMessageId = "FC3D39B3-60A7-67DB-60AC-FC1A325C0208";
        private readonly string _associatedApp = "E046963F.LenovoCompanion_k1h2ywk1493x8";

        private readonly string _ToastMessageIdLE = "1C1D2E2C-8364-DA4E-A4B6-00BDECAD6345";
        private readonly string _associatedAppLE = "E046963F.LenovoSettingsforEnterprise_k1h2ywk1493x8";
        
        /// <summary>
        /// Sent as the requesting component in every request built here.
        /// </summary>
        private readonly string _requestingComponent = "ValvoFen";
        /// <summary>
        /// Has to keep the same order as the caller's enum, since the version arrives as a plain
        /// int.
        /// </summary>
        enum AppVersion
        {
            VANTAGE,
            ENTERPRISE
        };

        // Method to send toast message
        public async Task SendToastMessageAsync(int version)
        {
            var toastMessageBody = "test message";
            // Only 0 selects the first pair; any other value, such as 1 or 5, takes the second
            // pair.
            if (version == (int)AppVersion.VANTAGE)
            {
                    var toastRequest = GenerateMessage(_ToastMessageId, _associatedApp, toastMessageBody);
                    await DispatchMessageAsync(toastRequest);
            }
            else
            {
                var toastRequestLE = GenerateMessage(_ToastMessageIdLE, _associatedAppLE, toastMessageBody);
                await DispatchMessageAsync(toastRequestLE);
            }
        }

        private ContractRequest GenerateMessage(string messageId, string assoc_app, string messageBody)
        {
            var queueMessageRequest = new MessageQueueRequest
            {
                Id = messageId,
                AssociatedApp = assoc_app,
                FileLocation = string.Empty,
                RequestingComponent = _requestingComponent,
            };

            // The queue request is serialized to a string and carried as the command's Parameter,
            // while the contract and command names come from ContractConstants.Get.
            var messageActionRequest = Serializer.Serialize(queueMessageRequest);
            return new ContractRequest
            {
                Name = ContractConstants.Get.ContractName,
                Command = new ContractCommandRequest
                {
                    Name = ContractConstants.Get.CommandNameQueueMessageAction,
                    Parameter = messageActionRequest,
                    RequestType = string.Empty
                }
            };
        }

        private async Task DispatchMessageAsync(ContractRequest request)
        {
            try
            {
                var brokerRequestAgent = new BrokerRequestAgent();

                // The token from this source, cancelled after 20 seconds, is passed to
                // MakeRequestAsync.
                using (var cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(20)))
                {
                    var requestTask = await brokerRequestAgent.MakeRequestAsync(request, null, cancellationTokenSource.Token);

                    // A response is awaited only for a non-null task with a non-empty TaskId;
                    // otherwise the method returns without output.
                    if (requestTask != null && requestTask.TaskId != Guid.Empty)
                    {
                        var response = await requestTask.ResponseRetreivalTask;
                        // Data is printed only when both the response and its contract response
                        // are present.
                        if (response != null && response.Task.ContractResponse != null)
                        {
                            Console.WriteLine("Result: " + response.Task.ContractResponse.Response.Data);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
