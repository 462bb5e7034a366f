/*
 * A hosted background client that connects to a local named pipe, exchanges a version handshake,
 * then reads newline-delimited messages and hands each deserialized one to a message broker, while
 * other callers write messages back through the same pipe. ExecuteAsync runs the reader loop,
 * which reconnects and repeats the handshake whenever the pipe is not connected, trying up to ten
 * times one second apart. A one-slot semaphore keeps every write and every replacement of the pipe
 * client from overlapping. A handshake flag fires the connection-change event on each transition,
 * and CheckConnection turns the current state into an explanatory exception.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Intel.Cst.Client;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
namespace Intel.Cst.Ipc;

internal class NamedPipeAppMessageTransport : BackgroundService, IClientMessageTransport<NamedPipeAppMessageTransport>, IMessageTransport<NamedPipeAppMessageTransport>, IHostedService
{
    /// <summary>
    /// Milliseconds allowed for the handshake reply; a timeout counts as a failed attempt and is
    /// retried like any other error.
    /// </summary>
    private const int HANDSHAKE_TIMEOUT = 2000;
    /// <summary>
    /// With 10 attempts, the failure at i = 9 rethrows instead of waiting again.
    /// </summary>
    private const int HANDSHAKE_RETRY_COUNT = 10;
    private const int HANDSHAKE_RETRY_DELAY = 1000;
    private readonly IMessageBroker messageBroker;
    private readonly IMessageDeserializer deserializer;
    private readonly IMessageSerializer serializer;
    private readonly ILogger<NamedPipeAppMessageTransport> logger;
    private readonly INamedPipeClientFactory pipeClientFactory;
    private readonly SemaphoreSlim pipeWriteLock;
    private readonly INamedPipeHelper namedPipeHelper;
    private readonly IDelayHelper delayHelper;
    /// <summary>
    /// True only between a reader pass starting after a successful handshake and the next
    /// disconnect; SendMessageAsync refuses to write while it is false.
    /// </summary>
    private bool handshakeStatus;
    /// <summary>
    /// Filled from the handshake reply and cleared on every reconnect; CheckConnection treats a
    /// non-empty value as a rejected version rather than a plain connection failure.
    /// </summary>
    private string serviceSdkVersion;
    private NamedPipeClientStream pipeClient;
    /// <summary>
    /// Set once the reader task has ended for good, after which CheckConnection stops reporting a
    /// missing service or user limit.
    /// </summary>
    private bool backgroundTaskTerminated;
    public event IpcClientConnectionChange OnIpcConnectionChange;

    public NamedPipeAppMessageTransport(ILogger<NamedPipeAppMessageTransport> logger, IMessageBroker messageBroker, IMessageSerializer serializer, IMessageDeserializer deserializer, INamedPipeClientFactory pipeFactory, INamedPipeHelper namedPipeHelper, IDelayHelper delayHelper)
    {
        this.logger = logger;
        this.messageBroker = messageBroker;
        this.serializer = serializer;
        this.deserializer = deserializer;
        pipeWriteLock = new SemaphoreSlim(1, 1);
        pipeClientFactory = pipeFactory;
        // A client exists from construction, so IsConnected and Dispose always have an object even
        // before the first connect.
        pipeClient = pipeClientFactory.GetNamedPipeClient("IntelCstServicePipe");
        this.namedPipeHelper = namedPipeHelper;
        this.delayHelper = delayHelper;
    }

    /// <summary>
    /// Each attempt replaces the pipe client, connects, and handshakes under the write lock.
    /// Cancellation and a version mismatch propagate at once because retrying cannot help; other
    /// errors are logged and followed by a one-second delay, except on the last attempt, where the
    /// original exception is rethrown.
    /// </summary>
    private async Task ConnectToServer(CancellationToken stoppingToken)
    {
        int i;
        bool handshakeDone = false;
        for (i = 0; i < HANDSHAKE_RETRY_COUNT && !handshakeDone; i++)
        {
            try
            {
                logger.LogTrace("Waiting for connection...");
                // A fresh client is needed on every attempt because the previous one may be
                // disposed or left in a failed state.
                await ReconnectPipeClient().ConfigureAwait(continueOnCapturedContext: false);
                await pipeClient.ConnectAsync(stoppingToken).ConfigureAwait(continueOnCapturedContext: false);
                logger.LogTrace("Connected to server!");
                // Holding the write lock keeps any other write from landing between the handshake
                // request and its reply.
                await pipeWriteLock.WaitAsync(stoppingToken).ConfigureAwait(continueOnCapturedContext: false);
                try
                {
                    using StreamWriter pipeWriter = new StreamWriter(pipeClient, Encoding.Default, 1024, leaveOpen: true);
                    using StreamReader pipeReader = new StreamReader(pipeClient, Encoding.Default, detectEncodingFromByteOrderMarks: true, 1024, leaveOpen: true);
                    await DoHandshake(pipeReader, pipeWriter, stoppingToken).ConfigureAwait(continueOnCapturedContext: false);
                    // Only the local loop flag is set here; the shared handshake flag is raised
                    // later by ReaderLoop.
                    handshakeDone = true;
                }
                finally
                {
                    pipeWriteLock.Release();
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (SdkMismatchException)
            {
                throw;
            }
            catch (Exception ex)
            {
                if (i >= HANDSHAKE_RETRY_COUNT - 1)
                {
                    // Rethrowing through ExceptionDispatchInfo keeps the original stack trace
                    // instead of starting a new one here.
                    ExceptionDispatchInfo.Capture(ex).Throw();
                }
                logger.LogError(string.Format("Handshake with service failed! Unable to connect. {0} {1}", i, ex.Message));
                await delayHelper.Delay(HANDSHAKE_RETRY_DELAY, stoppingToken).ConfigureAwait(continueOnCapturedContext: false);
            }
        }
        // The loop increments i after a success too, so a first-try connection logs 1.
        logger.LogTrace("Connected to ICST on try {Tries}!", i);
        logger.LogInformation("Service SDK version: {ServiceSdkVersion}", serviceSdkVersion);
    }

    private async Task ReconnectPipeClient()
    {
        // Waiting for the lock ensures no write is still using the stream that is about to be
        // disposed.
        await pipeWriteLock.WaitAsync().ConfigureAwait(continueOnCapturedContext: false);
        try
        {
            serviceSdkVersion = null;
            // Lowering the flag here raises the disconnected event before the old pipe goes away.
            ClearHandshakeStatus();
            pipeClient.Dispose();
            pipeClient = pipeClientFactory.GetNamedPipeClient("IntelCstServicePipe");
        }
        finally
        {
            pipeWriteLock.Release();
        }
    }

    private bool IsConnected()
    {
        try
        {
            return pipeClient.IsConnected;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// The guard fires the event only on an actual change, so repeated calls raise no duplicate
    /// notifications.
    /// </summary>
    private void SetHandshakeStatus()
    {
        if (!handshakeStatus)
        {
            handshakeStatus = true;
            this.OnIpcConnectionChange?.Invoke(true);
        }
    }

    private void ClearHandshakeStatus()
    {
        if (handshakeStatus)
        {
            handshakeStatus = false;
            this.OnIpcConnectionChange?.Invoke(false);
        }
    }

    /// <summary>
    /// The protocol is one serialized request line carrying the client SDK version, flushed
    /// immediately, then exactly one response line read within HANDSHAKE_TIMEOUT.
    /// </summary>
    private async Task DoHandshake(StreamReader pipeReader, StreamWriter pipeWriter, CancellationToken stoppingToken)
    {
        string theMessage = serializer.Serialize(new SdkHandshakeRequestMessage(SdkVersion.Version));
        await pipeWriter.WriteLineAsync(theMessage).ConfigureAwait(continueOnCapturedContext: false);
        await pipeWriter.FlushAsync().ConfigureAwait(continueOnCapturedContext: false);
        string rawSdkHandshakeResponse = await TaskUtilities.RunWithTimeout(pipeReader.ReadLineAsync(), HANDSHAKE_TIMEOUT, stoppingToken).ConfigureAwait(continueOnCapturedContext: false);
        SdkHandshakeResponseMessage sdkHandshakeResponse = ParseHandshake(rawSdkHandshakeResponse);
        CheckHandshakeResponse(sdkHandshakeResponse);
    }

    private SdkHandshakeResponseMessage ParseHandshake(string rawSdkHandshakeResponse)
    {
        // A null result or any other message type fails the pattern match and becomes a generic
        // exception, which ConnectToServer retries.
        if (deserializer.Deserialize(rawSdkHandshakeResponse) is SdkHandshakeResponseMessage result)
        {
            return result;
        }
        throw new Exception("Bad service response to handshake! Unable to connect.");
    }

    private void CheckHandshakeResponse(SdkHandshakeResponseMessage sdkHandshakeResponse)
    {
        // Stored before the check so the mismatch exception and CheckConnection can name the
        // service's version.
        serviceSdkVersion = sdkHandshakeResponse.ServiceSdkVersion;
        if (!sdkHandshakeResponse.ConnectionAllowed)
        {
            ClearHandshakeStatus();
            throw new SdkMismatchException(serviceSdkVersion, SdkVersion.Version);
        }
    }

    /// <summary>
    /// Each outer pass serves one connection. ConnectToServer runs outside the try, so a final
    /// connect failure or mismatch escapes to ReaderThread and ends the task.
    /// </summary>
    private async Task ReaderLoop(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            if (!IsConnected())
            {
                await ConnectToServer(stoppingToken).ConfigureAwait(continueOnCapturedContext: false);
            }
            try
            {
                using StreamReader pipeReader = new StreamReader(pipeClient, Encoding.Default, detectEncodingFromByteOrderMarks: true, 1024, leaveOpen: true);
                // The flag is raised only once a reader is attached, so senders are accepted just
                // while incoming replies can be consumed.
                SetHandshakeStatus();
                while (!stoppingToken.IsCancellationRequested && IsConnected())
                {
                    string rawMessage = await pipeReader.ReadLineAsync().ConfigureAwait(continueOnCapturedContext: false);
                    // A null line means the service closed its end; breaking out lets the finally
                    // block dispose the pipe and the next pass reconnect.
                    if (rawMessage == null)
                    {
                        break;
                    }
                    // A line that fails to deserialize is logged and skipped, so one bad message
                    // does not drop the connection.
                    try
                    {
                        BaseMessage baseMessage = deserializer.Deserialize(rawMessage);
                        if (baseMessage != null)
                        {
                            messageBroker.HandleIncomingMessage(baseMessage);
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.LogError(string.Format("Error {0} parsing line: {1}", ex, rawMessage));
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                logger.LogError(string.Format("Got IPC exception {0} with stack trace {1}!", ex, ex.StackTrace));
            }
            finally
            {
                // Every exit from a connection lowers the flag and disposes the pipe, so the next
                // pass sees it disconnected and reconnects.
                ClearHandshakeStatus();
                pipeClient.Dispose();
            }
        }
    }

    /// <summary>
    /// Translates the reason the reader stopped into a log entry; any outcome, including
    /// cancellation, marks the background task as terminated.
    /// </summary>
    private async Task ReaderThread(CancellationToken stoppingToken)
    {
        try
        {
            await ReaderLoop(stoppingToken).ConfigureAwait(continueOnCapturedContext: false);
        }
        catch (OperationCanceledException)
        {
            logger.LogTrace("Task ended, server connection cancelled");
        }
        catch (SdkMismatchException ex)
        {
            logger.LogCritical("Client version " + ex.ClientSdkVersion + " is not compatible with the installed version of CST, " + ex.ServiceSdkVersion + "! Please contact your application vendor.");
        }
        catch (Exception ex)
        {
            logger.LogCritical("Unable to complete handshake with ICST! Please try again later!");
            logger.LogCritical(string.Format("Exception: {0}", ex));
        }
        finally
        {
            backgroundTaskTerminated = true;
            pipeClient.Dispose();
        }
    }

    /// <summary>
    /// Fails fast with NoConnectionException before serializing when the pipe is down or the
    /// handshake has not completed. Writes are serialized through the lock so two concurrent
    /// messages never interleave within a line.
    /// </summary>
    public async Task SendMessageAsync(BaseMessage theMessage)
    {
        if (!IsConnected() || !handshakeStatus)
        {
            throw new NoConnectionException();
        }
        string rawMessage = serializer.Serialize(theMessage);
        logger.LogTrace("Sending message: " + rawMessage);
        await pipeWriteLock.WaitAsync().ConfigureAwait(continueOnCapturedContext: false);
        try
        {
            using StreamWriter pipeWriter = new StreamWriter(pipeClient, Encoding.Default, 1024, leaveOpen: true);
            await pipeWriter.WriteLineAsync(rawMessage).ConfigureAwait(continueOnCapturedContext: false);
            await pipeWriter.FlushAsync().ConfigureAwait(continueOnCapturedContext: false);
        }
        finally
        {
            pipeWriteLock.Release();
        }
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        await ReaderThread(stoppingToken).ConfigureAwait(continueOnCapturedContext: false);
    }

    public string GetServiceSdkVersion()
    {
        return serviceSdkVersion;
    }

    /// <summary>
    /// Returns quietly only when connected with a completed handshake. Otherwise a live reader with
    /// no connection means the service is absent, or busy if its pipe name exists; a known service
    /// version means a rejected SDK; anything else is reported as a failed handshake.
    /// </summary>
    public void CheckConnection()
    {
        bool connected = IsConnected();
        if (connected && handshakeStatus)
        {
            return;
        }
        if (!connected && !backgroundTaskTerminated)
        {
            if (namedPipeHelper.LocalNamedPipeExists("IntelCstServicePipe"))
            {
                throw new NoConnectionException("Max users limit exceeded, Please try again later.");
            }
            throw new NoConnectionException("Service is not running.");
        }
        if (!string.IsNullOrEmpty(serviceSdkVersion))
        {
            throw new NoConnectionException("CST client SDK version " + SdkVersion.Version + " is not compatible with service SDK version " + serviceSdkVersion + "!");
        }
        throw new NoConnectionException("Unable to complete handshake with service!");
    }
}
