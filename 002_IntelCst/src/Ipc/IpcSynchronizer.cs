using Microsoft.Extensions.Logging;
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Intel.Cst.Ipc
{
    /// <summary>
    /// Allows using IPC in the traditional request-response model.
    /// Each request-response pair has a uniques ID (part of the message)
    /// for the server to answer the request.
    /// 
    /// CallIpc starts a new request-response loop, so the callers don't have to track the response
    /// themselves
    /// </summary>
    internal abstract class IpcSynchronizer
    {
        // Track outstanding requests
        private readonly ILogger<IpcSynchronizer> logger;
        /// <summary>
        /// Keyed by call id; each entry lives from just before the request is sent until RemoteCall
        /// returns or throws.
        /// </summary>
        private ConcurrentDictionary<long, IpcResponse> ActiveRequests { get; } = new();

        /// <summary>
        /// In milliseconds; each RemoteCall waits at most 3 s for its reply.
        /// </summary>
        private const int CALL_TIMEOUT = 3000;
        private long callCounter = 0;
        #region Constructors

        protected IpcSynchronizer(ILogger<IpcSynchronizer> logger)
        {
            this.logger = logger;
        }
        #endregion

        /// <summary>
        /// Pair a response to the outstanding request and mark the request as complete.
        /// 
        /// If the response is for an unknown (non-tracked) request, it is ignored.
        /// </summary>
        /// <param name="request">Incoming response received from the server</param>
        /// <returns>A completed task</returns>
        internal Task HandleMessageAsync(RequestResponseBaseMessage request)
        {
            // Replies must carry a request id; a missing one throws InvalidOperationException
            // here.
            var requestId = request.RequestID!.Value;
            // A reply that arrives after the timeout finds no entry, because RemoteCall's finally
            // block has already removed it, so it only logs a warning.
            if (ActiveRequests.TryGetValue(requestId, out var call))
            {
                // Throws NotSupportedException for any reply type other than
                // UserClientResponseMessage.
                call.ReportResponse(request);
            }
            else
            {
                logger.LogWarning($"Got a response to an untracked request! Ignoring. ID: {requestId}.");
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Sends the messages to the proxy and waits until the proxy answers or until the timeout expires
        /// </summary>
        /// <param name="request">The message that will be send to the proxy</param>
        internal async ValueTask<RequestResponseBaseMessage> RemoteCall(RequestResponseBaseMessage request, CancellationToken token)
        {
            // Save the current call id to use in the message
            // and also in the filter to know which response to get
            var callId = GetNextCallId();

            // Record an outstanding call
            var call = new IpcResponse(callId);
            // Ids come from an atomic counter, so a collision would need the long to wrap around.
            if(!ActiveRequests.TryAdd(callId, call))
            {
                throw new Exception("Duplicate call ids! This shouldn't happen.");
            }
            
            try
            {

                // The id is stamped on the caller's message object, changing it in place.
                request.RequestID = callId;
                // Send message to the proxy
                await SendMessageToProxyAsync(request, token)
                .ConfigureAwait(false);

                // Wait for response
                var response = await call.WaitForResponse(CALL_TIMEOUT, token)
                .ConfigureAwait(false);

                // Runs before the entry is removed, so an exception here still reaches the caller
                // and cleanup still happens.
                ProcessResponse(response);

                return response;
            }
            finally
            {
                // Runs on every path (send failure, timeout, cancellation) so no stale entry is
                // left behind.
                ActiveRequests.TryRemove(callId, out _); 
            }
        }

        /// <summary>
        /// Used to send the message over a given transport protocol.
        /// </summary>
        protected virtual Task SendMessageToProxyAsync(RequestResponseBaseMessage message, CancellationToken token)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Processes a response before going back to the caller
        /// </summary>
        protected virtual void ProcessResponse(RequestResponseBaseMessage serverResponse)
        {
            throw new NotImplementedException();
        }

        private long GetNextCallId()
        {
            // Thread-safe; the first id is 1, and concurrent callers never get the same value.
            return Interlocked.Increment(ref callCounter);
        }

        /// <summary>
        /// A response slot for one call, set once by the receive path and read by the waiter.
        /// </summary>
        public class IpcResponse
        {
            public readonly long callId;
            /// <summary>
            /// Never disposed here. It stays set once signalled, so a reply that arrives before the
            /// wait starts is not lost.
            /// </summary>
            public readonly ManualResetEventSlim trigger;
            public RequestResponseBaseMessage? RequestResponse {  get; private set; }

            public IpcResponse(long callId)
            {
                this.callId = callId;
                this.trigger = new ManualResetEventSlim();
                this.RequestResponse = null;
            }

            /// <summary>
            /// Blocks the current thread until a match is made or the timeout expires.
            /// 
            /// If no response arrived before the timeout expired, a TimeoutException is thrown.
            /// </summary>
            /// <param name="timeout"> Time to wait for a response. </param>
            /// <returns>The response that was given</returns>
            public async ValueTask<RequestResponseBaseMessage> WaitForResponse(int timeout, CancellationToken token)
            {
                // Block the current thread until we get the expected event.
                await Task.Run(() => trigger.Wait(timeout, token)).ConfigureAwait(false);

                // If the expected response that arrived is a null response, then a timeout occurred.
                if (RequestResponse == null)
                {
                    // A timed-out wait returns false but is ignored here; the null response is
                    // what signals the timeout. Cancellation throws from Wait instead.
                    throw new TimeoutException("Got a null response! Timeout expired.");
                }

                return this.RequestResponse;
            }

            public void ReportResponse(RequestResponseBaseMessage incomingResponse)
            {
                // The response is stored before Set, so a waiter woken by the signal always sees
                // it.
                if(incomingResponse is UserClientResponseMessage)
                {
                    this.RequestResponse = incomingResponse;               
                    // Report to the sender there's a response
                    trigger.Set();
                }
                else
                {
                    throw new NotSupportedException("Received an unknown response message type");
                }
            }
        }
    }
}
