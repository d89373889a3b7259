// Stand-in for the Xam.Plugins.Notifier package: schedules notifications on the phone (printed as NOTIFY lines) and cancels them.
using System;
using System.Collections.Generic;
using StandIns;

namespace Plugin.LocalNotifications.Abstractions
{
    public interface ILocalNotifications
    {
        void Show(string title, string body, int id, DateTime notifyTime);
        void Cancel(int id);
    }
}

namespace Plugin.LocalNotifications
{
    using Plugin.LocalNotifications.Abstractions;

    public static class CrossLocalNotifications
    {
        public static ILocalNotifications Current { get; } = new PhoneNotifications();

        private sealed class PhoneNotifications : ILocalNotifications
        {
            // Scheduled notifications by id; a new one with the same id replaces the old one.
            private readonly Dictionary<int, (string Title, string Body, DateTime NotifyTime)> _scheduled =
                new Dictionary<int, (string, string, DateTime)>();

            public void Show(string title, string body, int id, DateTime notifyTime)
            {
                lock (_scheduled)
                    _scheduled[id] = (title, body, notifyTime);
                Phone.Say(FormattableString.Invariant($"NOTIFY {id} at {notifyTime:yyyy-MM-dd HH:mm}: {title} | {body}"));
            }

            public void Cancel(int id)
            {
                lock (_scheduled)
                    _scheduled.Remove(id);
            }
        }
    }
}
