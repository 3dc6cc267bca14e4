/*
 * Shows local notifications, with an optional display time and sound name, and exposes a
 * SoundService.
 */
using RALLAREX.OBRORO.Core.Services;

namespace SymeFen.Core.Interfaces
{
    public interface ILocalNotificationsService
    {
        SoundService SoundService { get; }

        void ShowLocalNotification(string alertAction, string alertBody);

        void ShowLocalNotification(string alertAction, string alertBody, int timeToShowInSeconds, string soundName = null);
    }
}
