/*
 * Plays one sound at a time through a single static MediaPlayer shared by all instances. A call
 * made while a sound is still playing is dropped; a leftover idle player is released before a new
 * one is built. The sound is skipped when the ringer is silent or on vibrate, and any failure
 * shows a short toast if the main activity exists. The Completion handler releases the player, so
 * a finished sound frees its resources without any action from the caller.
 */
using Android.App;
using Android.Content;
using Android.Media;
using RALLAREX.OBRORO.Core.Interfaces;
using RALLAREX.OBRORO.Forms.Droid;
using GalaSoft.MvvmLight.Ioc;
using System;
using Xamarin.Essentials;

namespace RALLAREX.OBRORO.Droid.Platform
{
    public class SoundProvider : ISoundProvider
    {
        /// <summary>
        /// Static, so every SoundProvider sees the same player; it is null when nothing is loaded.
        /// </summary>
        private static MediaPlayer _player;

        public string GetDefaultNotificationSoundPath => RingtoneManager.GetDefaultUri(RingtoneType.Notification).ToString();

        public void PlaySound(string fileName, bool vibrate = false)
        {
            if (_player != null)
            {
                if (_player.IsPlaying)
                {
                    return;
                }
                else
                {
                    DestroyPlayer();
                }
            }

            // Vibration happens before the ringer check, so on a vibrate-only ringer the device
            // still vibrates even though the sound is skipped.
            if (vibrate == true && MainActivity.Instance != null)
            {
                Vibration.Vibrate();
            }

            try
            {
                AudioManager audioManager = (AudioManager)Application.Context.GetSystemService(Context.AudioService);

                var ringerMode = audioManager.RingerMode;

                switch (ringerMode)
                {
                    case RingerMode.Silent:
                    case RingerMode.Vibrate:
                        {
                            return;
                        }
                }

                // The default notification ringtone is opened by URI through MediaPlayer.Create,
                // which also prepares it. Any other name goes through SetDataSource and a
                // synchronous Prepare, which blocks until the player is ready.
                if (fileName == GetDefaultNotificationSoundPath)
                {
                    _player = MediaPlayer.Create(Application.Context, RingtoneManager.GetDefaultUri(RingtoneType.Notification));
                }
                else
                {
                    _player = new MediaPlayer();
                    _player.SetDataSource(fileName);
                    _player.Prepare();
                }

                // The handler is subscribed before Start, so every completed sound reaches
                // DestroyPlayer.
                _player.Completion += _player_Completion;
                _player.Start();
            }
            catch (Exception)
            {
                // A toast has to be created on the UI thread, so it goes through the dispatcher.
                if (MainActivity.Instance != null)
                {
                    SimpleIoc.Default.GetInstance<IDispatcher>().InvokeOnMainThread(() =>
                    {
                        var toast = Android.Widget.Toast.MakeText(MainActivity.Instance, "Unable to play sound file", Android.Widget.ToastLength.Short);
                        toast.Show();
                    });

                }
            }
        }

        private void _player_Completion(object sender, EventArgs e)
        {
            DestroyPlayer();
        }

        private void DestroyPlayer()
        {
            if (_player != null)
            {
                if (_player.IsPlaying)
                {
                    _player.Stop();
                }

                // Unsubscribing first leaves the released player with no reference to this
                // handler. Reset and then Release free the native resources, and nulling the field
                // lets the next PlaySound build a fresh player.
                _player.Completion -= _player_Completion;
                _player.Reset();
                _player.Release();
                _player = null;
            }

        }
    }
}
