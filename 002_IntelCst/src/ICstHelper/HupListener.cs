using System;
using System.Diagnostics;
using System.Threading;
using Intel.Cst.Client;

namespace ICstHelper
{
    /// <summary>
    /// The callback Program hands to the client link. Each callback is written to Trace and wakes
    /// WaitLog; the service-recovered event also wakes WaitConnect.
    /// </summary>
    internal class HupListener : IFeatureCallback
    {
        private readonly AutoResetEvent logSignal = new AutoResetEvent(false);
        private readonly ManualResetEvent connectSignal = new ManualResetEvent(false);
        private bool regStatus;

        public void OnEvent(FeatureType featureType, EventType eventType, object? eventData)
        {
            Log(string.Format("OnEvent: {0}, {1}, {2}", featureType, eventType, eventData));
            if (eventType == EventType.EVENT_SERVICE_RECOVERED)
            {
                connectSignal.Set();
            }
            logSignal.Set();
        }

        public void OnError(FeatureType featureType, Error error)
        {
            Log(string.Format("OnError: {0}, {1}, {2}", featureType, error.ErrorType, error.Description));
            logSignal.Set();
        }

        public void OnSuccess(FeatureType featureType, ResponseType responseType)
        {
            Log(string.Format("OnSuccess: {0}, {1}", featureType, responseType));
            logSignal.Set();
        }

        /// <summary>
        /// Forgets the callbacks so far, so the waits below see only new ones.
        /// </summary>
        public void Reset()
        {
            logSignal.Reset();
            connectSignal.Reset();
        }

        public bool WaitLog(int milliseconds)
        {
            return logSignal.WaitOne(milliseconds);
        }

        public void WaitConnect()
        {
            connectSignal.WaitOne();
        }

        public void SetRegStatus(bool status)
        {
            regStatus = status;
            Log(string.Format("RegStatus: {0}", regStatus));
        }

        private static void Log(string message)
        {
            Trace.WriteLine(DateTime.Now.ToString() + "," + message);
        }
    }
}
