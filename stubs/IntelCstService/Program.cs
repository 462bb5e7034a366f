// Stand-in for the presence service that ICstHelper talks to. The real service drives a sensor and
// is not rebuilt here: this one serves the pipe IntelCstServicePipe with the project's own message
// classes, keeps each feature's settings in memory while it runs, and sends the events typed on
// its standard input as "<subscription name> <payload>".
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Intel.Cst.Client;
using Intel.Cst.Ipc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IntelCstService
{
    internal static class Program
    {
        private static readonly JsonMessageTranslator translator = new JsonMessageTranslator();
        private static readonly Dictionary<FeatureType, FeatureSetting> settings = new Dictionary<FeatureType, FeatureSetting>();
        private static readonly List<StreamWriter> clients = new List<StreamWriter>();

        /// <summary>
        /// The settings field that a property other than its own name stands for.
        /// </summary>
        private static readonly Dictionary<FeatureType, string> featureFlags = new Dictionary<FeatureType, string>
        {
            { FeatureType.ADAPTIVEDIMMING, "ADEnabled" },
            { FeatureType.LOCK, "WALEnabled" },
            { FeatureType.WAKE, "WOAEnabled" },
            { FeatureType.NOLOCKONPRESENCE, "NLoPEnabled" },
        };
        private static readonly Dictionary<string, string> fieldAliases = new Dictionary<string, string>
        {
            { "EnableWithExtMonitor", "EnableAdaptiveDimmingWithExternalMonitor" },
        };

        private static string version = SdkVersion.Version;

        private static void Main(string[] args)
        {
            if (args.Length > 0)
            {
                version = args[0];
            }
            foreach (FeatureType featureType in Enum.GetValues(typeof(FeatureType)))
            {
                var settingsClass = typeof(FeatureType).GetField(featureType.ToString()).GetCustomAttribute<SettingsAttribute>().SettingsClass;
                settings[featureType] = (FeatureSetting)Activator.CreateInstance(settingsClass);
            }
            ((AppFeatures)settings[FeatureType.APPLICATION]).EnabledEvents = new List<string>();

            // Blocking work gets threads of its own, so the thread pool is free for the pipe's reads.
            new Thread(ReadEvents) { IsBackground = true }.Start();
            Console.WriteLine("IntelCstService stand-in, SDK version " + version);
            while (true)
            {
                var pipe = new NamedPipeServerStream("IntelCstServicePipe", PipeDirection.InOut,
                    NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                pipe.WaitForConnection();
                new Thread(() => Serve(pipe)) { IsBackground = true }.Start();
            }
        }

        private static void Serve(NamedPipeServerStream pipe)
        {
            var encoding = new UTF8Encoding(false);
            using (pipe)
            using (var reader = new StreamReader(pipe, encoding))
            using (var writer = new StreamWriter(pipe, encoding) { AutoFlush = true })
            {
                try
                {
                    var handshake = (SdkHandshakeRequestMessage)translator.Deserialize(reader.ReadLine());
                    bool allowed = Major(handshake.SdkVersion) == Major(version);
                    Console.WriteLine("Client SDK " + handshake.SdkVersion + (allowed ? " connected" : " refused"));
                    Send(writer, new SdkHandshakeResponseMessage(version, allowed));
                    if (!allowed)
                    {
                        return;
                    }

                    lock (clients)
                    {
                        clients.Add(writer);
                    }
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        // Under Mono the client starts each message with a byte order mark.
                        var request = (ExecuteCommandRequestMessage)translator.Deserialize(line.TrimStart('\uFEFF'));
                        Send(writer, Execute(request));
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Client dropped: " + ex.Message);
                }
                finally
                {
                    lock (clients)
                    {
                        clients.Remove(writer);
                    }
                }
            }
        }

        private static string Major(string sdkVersion)
        {
            return sdkVersion.Split('.')[0];
        }

        private static void Send(StreamWriter writer, BaseMessage message)
        {
            lock (writer)
            {
                writer.WriteLine(translator.Serialize(message));
            }
        }

        private static ExecuteCommandResponseMessage Execute(ExecuteCommandRequestMessage request)
        {
            var input = JObject.Parse(request.JsonInputValue);
            var featureType = input[PayloadType.FeatureType.ToString()].ToObject<FeatureType>();
            var feature = settings[featureType];
            string response = null;
            var status = new Error { ErrorType = ErrorType.NoError, Description = string.Empty };

            lock (settings)
            {
                if (request.CommandString == CommandType.get_options.ToString())
                {
                    response = JsonConvert.SerializeObject(feature);
                }
                else if (request.CommandString == CommandType.set_option.ToString())
                {
                    string property = input[PayloadType.FeatureProperty.ToString()].ToObject<FeatureProperty>().ToString();
                    string name = property == FeatureProperty.FeatureEnabled.ToString() && featureFlags.ContainsKey(featureType)
                        ? featureFlags[featureType]
                        : fieldAliases.ContainsKey(property) ? fieldAliases[property] : property;
                    var field = feature.GetType().GetField(name);
                    if (field == null)
                    {
                        status = new Error { ErrorType = ErrorType.SetOptionError, Description = $"{featureType} has no property {property}" };
                    }
                    else
                    {
                        // Enable and Disable send their value as JSON text, the other options as a value.
                        var value = input[PayloadType.PropertyValue.ToString()];
                        if (value.Type == JTokenType.String && field.FieldType != typeof(string))
                        {
                            value = JToken.Parse((string)value);
                        }
                        field.SetValue(feature, value.ToObject(field.FieldType));
                        Console.WriteLine($"{featureType}.{name} = {JsonConvert.SerializeObject(field.GetValue(feature))}");
                    }
                }
                else
                {
                    status = new Error { ErrorType = ErrorType.ExecuteCommandError, Description = $"Unknown command {request.CommandString}" };
                }
            }
            Console.WriteLine($"{request.CommandString} {featureType}: {status.ErrorType} {status.Description}");
            return new ExecuteCommandResponseMessage(request, status, response);
        }

        /// <summary>
        /// Sends each line typed as "<subscription name> <payload>" to every client, when the name
        /// is among the enabled events.
        /// </summary>
        private static void ReadEvents()
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var parts = line.Trim().Split(new[] { ' ' }, 2);
                var eventType = EventTypeMap.EventSubscriptionNames.FirstOrDefault(entry => entry.Value == parts[0]).Key;
                bool enabled;
                lock (settings)
                {
                    enabled = ((AppFeatures)settings[FeatureType.APPLICATION]).EnabledEvents.Contains(parts[0]);
                }
                if (eventType == EventType.None || !enabled)
                {
                    Console.WriteLine("Not sent: " + parts[0] + " is not an enabled event");
                    continue;
                }

                var message = new EventMessage(eventType, FeatureType.APPLICATION, parts.Length > 1 ? parts[1] : null);
                lock (clients)
                {
                    foreach (var client in clients)
                    {
                        Send(client, message);
                    }
                }
                Console.WriteLine("Sent " + eventType);
            }
        }
    }
}
