namespace HPDToast.Properties
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Strongly typed access to the texts in Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("HPDToast.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        internal static string UserPresenceTitle => ResourceManager.GetString("UserPresenceTitle", Culture);

        internal static string UserPresenceMessage => ResourceManager.GetString("UserPresenceMessage", Culture);

        internal static string CameraShutterClosedMessage => ResourceManager.GetString("CameraShutterClosedMessage", Culture);
    }
}
