namespace Intel.Cst.Client
{
    /// <summary>
    /// What the client application is told: service events, feature errors and feature successes.
    /// </summary>
    internal interface IFeatureCallback
    {
        void OnEvent(FeatureType featureType, EventType eventType, object? eventData);
        void OnError(FeatureType featureType, Error error);
        void OnSuccess(FeatureType featureType, ResponseType responseType);
    }
}
