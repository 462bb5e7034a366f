/*
 * Registers a callback for an event type; the callback receives event type, feature type, a number
 * and optional text.
 */
using System;
using Intel.Cst.Client;

namespace Intel.Cst.Ipc
{
    internal interface IIpcEventReceiver
    {
        void RegisterEventCallback(EventType type, ulong context, Action<EventType, FeatureType, ulong, string?> callback);
    }
}
