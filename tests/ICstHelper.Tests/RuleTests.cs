/*
 * Unit tests of the client library, with no process or pipe involved. ClientBackendLink's retries
 * are driven by a fake IPC client that answers or throws according to the call number.
 * MessageBroker is checked for routing incoming messages to the handler of their type, and for not
 * blocking the caller while a handler is busy. EventDataParser is checked for turning event
 * payload text into typed values. The fake transport accepts any start and reports the library's
 * own SDK version.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Intel.Cst.Client;
using Intel.Cst.Ipc;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json;
using Xunit;

namespace ICstHelper.Tests
{
    public class ResiliencyTests
    {
        /// <summary>
        /// The answer function decides each call from its 1-based call number, so a test can fail
        /// the first calls and succeed later.
        /// </summary>
        private class FakeIpcClient : ICstIpcClient
        {
            private readonly Func<int, string> answer;
            public int Calls;

            public FakeIpcClient(Func<int, string> answer)
            {
                this.answer = answer;
            }

            public Task<string?> ExecuteCommand(string commandString, object? inputData)
            {
                // ++Calls runs before answer, so the count includes calls that throw; the
                // exception is thrown synchronously, before any Task exists.
                return Task.FromResult(answer(++Calls));
            }
        }

        private class FakeTransport : IClientMessageTransport<NamedPipeAppMessageTransport>
        {
            /// <summary>
            /// Subscriptions are ignored; no connection change happens in these tests.
            /// </summary>
            public event IpcClientConnectionChange OnIpcConnectionChange { add { } remove { } }
            public string GetServiceSdkVersion() => SdkVersion.Version;
            public Task StartAsync(CancellationToken cancellationToken) => Task.CompletedTask;
        }

        private static ClientBackendLink Link(FakeIpcClient client, uint maxRetries)
        {
            // maxRetries bounds the total number of calls, as the tests below count it: 3 gives
            // exactly 3 calls.
            return new ClientBackendLink(null, null, client, new ClientBackendLinkOptions(maxRetries), new FakeTransport());
        }

        [Fact]
        public async Task NoConnectionIsRetriedUntilTheServiceAnswers()
        {
            // Calls 1 and 2 throw NoConnectionException and call 3 answers, so with up to 5
            // attempts the link returns on the third call.
            var client = new FakeIpcClient(call => call < 3 ? throw new NoConnectionException() : "answer");

            Assert.Equal("answer", await Link(client, 5).ExecuteCommand("get_options", null));
            Assert.Equal(3, client.Calls);
        }

        [Theory]
        [InlineData(false, "No connection to the ICST service. Service is not running.")]
        [InlineData(true, "No response received from the ICST service. late")]
        public async Task AfterMaxRetriesTheOperationFailsWithTheCauseInItsMessage(bool timeout, string message)
        {
            // Every call fails the same way. After 3 calls, GetOptions throws a GetOptionsError
            // whose message is a fixed cause text followed by the inner exception's message, as
            // the InlineData shows.
            var client = new FakeIpcClient(call => timeout ? throw new TimeoutException("late") : throw new NoConnectionException("Service is not running."));

            var error = await Assert.ThrowsAsync<ErrorException>(() => Link(client, 3).GetOptions(FeatureType.ADAPTIVEDIMMING));

            Assert.Equal(3, client.Calls);
            Assert.Equal((ErrorType.GetOptionsError, message), (error.ErrorObject.ErrorType, error.Message));
        }

        [Fact]
        public async Task AServiceErrorIsNotRetried()
        {
            // An ErrorException ends the operation at once: exactly one call is made, and the
            // error's description becomes the message.
            var client = new FakeIpcClient(call => throw new ErrorException(new Error { ErrorType = ErrorType.ExecuteCommandError, Description = "refused" }));

            var error = await Assert.ThrowsAsync<ErrorException>(() => Link(client, 5).ExecuteCommand("get_options", null));

            Assert.Equal((1, "refused"), (client.Calls, error.Message));
        }
    }

    public class MessageBrokerTests
    {
        private class Handler<T> : IMessageHandler<T> where T : BaseMessage
        {
            /// <summary>
            /// Locked because handlers may run on threads other than the test's.
            /// </summary>
            public readonly List<T> Received = new List<T>();
            /// <summary>
            /// Starts open, so handling goes ahead unless a test resets it.
            /// </summary>
            public readonly ManualResetEventSlim Gate = new ManualResetEventSlim(true);
            /// <summary>
            /// Released once per handled message, so a test can wait for each delivery in turn.
            /// </summary>
            public readonly SemaphoreSlim Handled = new SemaphoreSlim(0);

            public Task HandleMessageAsync(T message)
            {
                // Blocks while Gate is reset; the slow-handler test uses this to hold both of its
                // messages inside the handler.
                Gate.Wait();
                lock (Received)
                {
                    Received.Add(message);
                }
                Handled.Release();
                return Task.CompletedTask;
            }
        }

        [Fact]
        public void EachMessageGoesToTheHandlerOfItsTypeOnly()
        {
            var broker = new MessageBroker(NullLogger<MessageBroker>.Instance);
            var responses = new Handler<UserClientResponseMessage>();
            var events = new Handler<EventMessage>();
            var successes = new Handler<FeatureSuccessMessage>();
            var errors = new Handler<FeatureErrorMessage>();
            broker.RegisterResponseMessageHandler(responses);
            broker.RegisterEventMessageHandler(events);
            broker.RegisterFeatureSuccessMessageHandler(successes);
            broker.RegisterFeatureErrorMessageHandler(errors);

            var response = new ExecuteCommandResponseMessage(7, new Error(), null);
            var eventMessage = new EventMessage(EventType.EVENT_WAL, FeatureType.LOCK);
            broker.HandleIncomingMessage(response);
            broker.HandleIncomingMessage(eventMessage);
            // The handshake response must reach none of the four handlers, and the response
            // handler must hold only the command response.
            broker.HandleIncomingMessage(new SdkHandshakeResponseMessage("1.0.0", true));

            // Delivery may happen later, so the test waits up to 5 s for each handler before
            // reading the lists.
            Assert.True(responses.Handled.Wait(5000));
            Assert.True(events.Handled.Wait(5000));
            Assert.Equal(new[] { response }, responses.Received);
            Assert.Equal(new[] { eventMessage }, events.Received);
            Assert.Empty(successes.Received);
            Assert.Empty(errors.Received);
        }

        [Fact]
        public async Task ASlowHandlerDoesNotHoldUpTheReader()
        {
            var broker = new MessageBroker(NullLogger<MessageBroker>.Instance);
            var events = new Handler<EventMessage>();
            // With the gate closed, the handler blocks on every message until Set.
            events.Gate.Reset();
            broker.RegisterEventMessageHandler(events);

            // Both messages are delivered from another task. If HandleIncomingMessage waited for
            // the handler, that task would not finish within 5 s and WhenAny would return the
            // delay.
            var reader = Task.Run(() =>
            {
                broker.HandleIncomingMessage(new EventMessage(EventType.EVENT_WAL, FeatureType.LOCK));
                broker.HandleIncomingMessage(new EventMessage(EventType.EVENT_WOA, FeatureType.WAKE));
            });
            Assert.Same(reader, await Task.WhenAny(reader, Task.Delay(5000)));
            events.Gate.Set();

            // Each Wait takes one release, so the two Waits together require both messages to be
            // handled; the second Wait runs only if the first succeeds.
            Assert.True(events.Handled.Wait(5000) && events.Handled.Wait(5000));
        }
    }

    public class EventDataParserTests
    {
        [Fact]
        public void PayloadsAreParsedByEventType()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // de-DE uses a comma as its decimal separator, so parsing "0.5" as 0.5 shows the
            // proximity parser ignores the thread's culture. The culture is restored in finally so
            // later tests are unaffected.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(0.5f, EventDataParser.GetEventData(EventType.PROXIMITY, "0.5"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
            // " TRUE " gives true, so surrounding spaces and capitals are accepted.
            Assert.Equal(true, EventDataParser.GetEventData(EventType.EVENT_ADAPTIVE_DIMMING, " TRUE "));
            // The packet is built with PolicyStatus, SensorStatus and PlatformStatus in that
            // order, paired with the JSON values 1, 2 and 0 as shown.
            Assert.Equal(
                new HumanPresenceStatusPacket(HumanPresenceStatus.PRESENT, HumanPresenceStatus.NOT_PRESENT, HumanPresenceStatus.UNKNOWN),
                EventDataParser.GetEventData(EventType.EVENT_HUMAN_PRESENCE_CHANGED, "{\"PolicyStatus\":1,\"SensorStatus\":2,\"PlatformStatus\":0}"));
        }

        [Fact]
        public void NoPayloadOrNoParserGivesNoData()
        {
            // A null payload gives null, not an exception.
            Assert.Null(EventDataParser.GetEventData(EventType.EVENT_ADAPTIVE_DIMMING, null));
            // EVENT_WAL has no payload parser, so even readable text gives null.
            Assert.Null(EventDataParser.GetEventData(EventType.EVENT_WAL, "true"));
        }

        [Fact]
        public void ABadPayloadThrows()
        {
            // "yes" is rejected with FormatException, and a presence payload without
            // PlatformStatus throws, so all three status fields are required.
            Assert.Throws<FormatException>(() => EventDataParser.GetEventData(EventType.EVENT_ONLOOKER_DETECTED, "yes"));
            Assert.Throws<JsonSerializationException>(() => EventDataParser.GetEventData(EventType.EVENT_HUMAN_PRESENCE_CHANGED, "{\"PolicyStatus\":1,\"SensorStatus\":2}"));
        }
    }
}
