/*
 * Registers the named-pipe IPC client stack in a dependency-injection container as singletons,
 * with the caller's feature callback added as a ready-made instance.
 */
using Intel.Cst.Client;
using Microsoft.Extensions.DependencyInjection;

namespace Intel.Cst.Ipc
{
    internal static class IServiceCollectionExtensions
    {
        internal static IServiceCollection AddIpcClient(this IServiceCollection services, IFeatureCallback callback)
        {
            services.AddIpcClientBase();
            services.AddSingleton<IDelayHelper, DelayHelper>();
            services.AddSingleton<IMessageTransport<NamedPipeAppMessageTransport>, NamedPipeAppMessageTransport>();
            // Resolves the client transport interface through the existing registration, so both
            // transport interfaces share one NamedPipeAppMessageTransport instance instead of
            // creating two.
            services.AddSingleton(typeof(IClientMessageTransport<NamedPipeAppMessageTransport>), serviceProvider =>
            {
                return serviceProvider.GetRequiredService<IMessageTransport<NamedPipeAppMessageTransport>>();
            });

            services.AddSingleton<IMessageProxy, MessageProxy<NamedPipeAppMessageTransport>>();
            services.AddSingleton<IFeatureCallback>(callback);
            services.AddSingleton<ICstIpcClient, CstIpcClient>();
            return services;
        }
        private static IServiceCollection AddIpcClientBase(this IServiceCollection services)
        {
            // JsonMessageTranslator is registered by type for each interface, so the serializer
            // and deserializer are two separate singleton instances.
            services.AddSingleton<IMessageSerializer, JsonMessageTranslator>();
            services.AddSingleton<IMessageDeserializer, JsonMessageTranslator>();
            services.AddSingleton<INamedPipeClientFactory, NamedPipeClientFactory>();
            services.AddSingleton<INamedPipeHelper, WindowsNamedPipeHelper>();
            services.AddSingleton<IMessageBroker, MessageBroker>();
            services.AddSingleton<IIpcCaller, IpcCaller>();
            services.AddSingleton<IIpcEventReceiver, IpcEventReceiver>();

            return services;
        }

        /// <summary>
        /// Registers only a ClientBackendLink, built on first resolution by a factory that captures
        /// the callback and passes null as its second constructor argument.
        /// </summary>
        public static IServiceCollection AddClientBackendLink(this IServiceCollection services, IFeatureCallback callback)
        {
            services.AddSingleton<ClientBackendLink>(serviceProvider => {
                return new ClientBackendLink(callback, null);
            });
            return services;
        }
    }
}
