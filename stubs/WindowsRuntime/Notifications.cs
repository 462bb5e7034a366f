// Stand-in for the Windows runtime's toast notifications. Show writes the toast to standard output
// instead of the screen; then, like a toast nobody touches, it is dismissed as timed out a few
// seconds later, on the thread that showed it, once that thread runs its message loop.
using System;
using Windows.Data.Xml.Dom;
using Windows.Foundation;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.UI.Notifications
{
    public class ToastNotification
    {
        internal XmlDocument Content { get; }

        public DateTimeOffset? ExpirationTime { get; set; }

        // Nobody clicks this toast, and showing it doesn't fail: only Dismissed is raised.
#pragma warning disable CS0067
        public event TypedEventHandler<ToastNotification, object> Activated;
        public event TypedEventHandler<ToastNotification, ToastFailedEventArgs> Failed;
#pragma warning restore CS0067
        public event TypedEventHandler<ToastNotification, ToastDismissedEventArgs> Dismissed;

        public ToastNotification(XmlDocument content)
        {
            Content = content;
        }

        internal void Dismiss(ToastDismissalReason reason)
        {
            Dismissed?.Invoke(this, new ToastDismissedEventArgs(reason));
        }
    }

    public enum ToastDismissalReason
    {
        UserCanceled,
        ApplicationHidden,
        TimedOut,
    }

    public class ToastDismissedEventArgs
    {
        public ToastDismissalReason Reason { get; }

        internal ToastDismissedEventArgs(ToastDismissalReason reason)
        {
            Reason = reason;
        }
    }

    public class ToastFailedEventArgs
    {
    }

    public static class ToastNotificationManager
    {
        public static ToastNotifier CreateToastNotifier(string applicationId)
        {
            return new ToastNotifier(applicationId);
        }
    }

    public class ToastNotifier
    {
        private const int TIMEOUT_MS = 3000;
        private readonly string applicationId;

        internal ToastNotifier(string applicationId)
        {
            this.applicationId = applicationId;
        }

        public void Show(ToastNotification notification)
        {
            var document = notification.Content.Document;
            Console.WriteLine("Toast for " + applicationId);
            foreach (System.Xml.XmlElement text in document.GetElementsByTagName("text"))
            {
                Console.WriteLine("  text: " + text.InnerText);
            }
            foreach (System.Xml.XmlElement image in document.GetElementsByTagName("image"))
            {
                Console.WriteLine("  image: " + image.GetAttribute("src"));
            }

            var timer = new System.Windows.Forms.Timer { Interval = TIMEOUT_MS };
            timer.Tick += (sender, args) =>
            {
                timer.Dispose();
                Console.WriteLine("Toast dismissed: " + ToastDismissalReason.TimedOut);
                notification.Dismiss(ToastDismissalReason.TimedOut);
            };
            timer.Start();
        }
    }
}
