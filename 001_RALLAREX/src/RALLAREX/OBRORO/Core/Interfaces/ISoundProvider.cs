/*
 * Plays sound files, with optional vibration, and exposes the default notification sound path.
 */
namespace RALLAREX.OBRORO.Core.Interfaces
{
    public interface ISoundProvider
    {
        void PlaySound(string filename, bool vibrate = false);

        string GetDefaultNotificationSoundPath { get; }
    }
}
