/*
 * Builds a dependency-injection container with trace-level logging routed only to
 * CstClientLoggerProvider, plus the IPC client services. It exposes the resolved message
 * transport, the IPC client and a logger with the "ClientBackendLink" category.
 * StartBackgroundTasks starts the transport's StartAsync at most once, under a lock. Dispose
 * cancels that task's token and, on explicit disposal, disposes the container and the token
 * source.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Intel.Cst.Ipc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Intel.Cst.Client
{
    internal class CstClientServiceManager : IDisposable
    {
        public ICstIpcClient IpcClient { get; private set; }
        public readonly IClientMessageTransport<NamedPipeAppMessageTransport> UserClientMessageTransport;
        private readonly IServiceCollection services;
        private readonly CancellationTokenSource backgroundTaskTokenSource;
        private readonly object taskLock = new object();
        /// <summary>
        /// Starts as a completed task, so the field is never null before StartBackgroundTasks runs.
        /// </summary>
        private Task messageTransportTask = Task.CompletedTask;
        public readonly ILogger logger;
        private ServiceProvider serviceProvider;
        private bool disposedValue;
        private bool started;

        public CstClientServiceManager(IFeatureCallback callback)
        {
            this.services = new ServiceCollection();

            // Configure logging to send to CST client
            this.services.AddLogging(
                builder =>
                {
                    builder.SetMinimumLevel(LogLevel.Trace);
                    // Removing the default providers leaves CstClientLoggerProvider as the only
                    // log sink.
                    builder.ClearProviders();
                    builder.AddProvider(new CstClientLoggerProvider());
                });

            this.services.AddIpcClient(callback);

            this.serviceProvider = this.services.BuildServiceProvider();
            this.UserClientMessageTransport = this.serviceProvider.GetRequiredService<IClientMessageTransport<NamedPipeAppMessageTransport>>();
            this.IpcClient = this.serviceProvider.GetRequiredService<ICstIpcClient>();

            // The logger is created straight from the registered ILoggerProvider, with the
            // category "ClientBackendLink".
            this.logger = this.serviceProvider.GetRequiredService<ILoggerProvider>().CreateLogger("ClientBackendLink");

            this.backgroundTaskTokenSource = new CancellationTokenSource();
        }

        public void StartBackgroundTasks()
        {
            // The disposal check sits outside the lock, so it does not serialize with a concurrent
            // Dispose.
            if (this.disposedValue)
            {
                throw new ObjectDisposedException(nameof(CstClientServiceManager), "Cannot start background task on disposed object!");
            }

            // The lock plus the started flag let repeated or concurrent calls start only one
            // transport task, all sharing one cancellation token.
            lock (this.taskLock)
            {
                if (!this.started)
                {
                    this.started = true;
                    this.messageTransportTask = this.UserClientMessageTransport.StartAsync(this.backgroundTaskTokenSource.Token);
                }
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // Cancellation runs on the finalizer path too, so the transport's background loop
                // is signalled even when Dispose is never called.
                this.backgroundTaskTokenSource?.Cancel();

                if (disposing)
                {
                    // Disposing the provider disposes the services the container owns; only then
                    // is the token source released.
                    this.serviceProvider.Dispose();
                    this.serviceProvider = null;

                    this.backgroundTaskTokenSource?.Dispose();
                }

                disposedValue = true;
            }
        }

        ~CstClientServiceManager()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
