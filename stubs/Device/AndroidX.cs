// Stands in for AndroidX.AppCompat.App (AppCompatActivity, AlertDialog shown on the phone with tappable buttons)
// and AndroidX.Core.App.NotificationCompat.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Runtime;

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Activity
    {
    }

    public class AlertDialog : Java.Lang.Object
    {
        readonly List<(string Text, DialogButtonType Which, EventHandler<DialogClickEventArgs> Handler)> buttons = new List<(string, DialogButtonType, EventHandler<DialogClickEventArgs>)>();

        AlertDialog()
        {
        }

        public string Title { get; private set; }
        public string Message { get; private set; }
        public bool Cancelable { get; private set; } = true;
        public bool IsShowing { get; private set; }

        // In the order the dialog lays them out: negative, then positive.
        public IReadOnlyList<string> ButtonTexts => buttons.OrderBy(b => b.Which).Select(b => b.Text).ToList();

        public void Show()
        {
            lock (Phone.Gate)
            {
                if (IsShowing) return;
                IsShowing = true;
                Phone.ShownDialogs.Add(this);
            }
            Phone.Print($"[dialog] {Title}: {Message} [{string.Join(" | ", ButtonTexts)}]");
        }

        public bool Click(string buttonText)
        {
            var button = buttons.FirstOrDefault(b => b.Text == buttonText);
            if (!IsShowing || button.Text == null) return false;
            button.Handler?.Invoke(this, new DialogClickEventArgs(button.Which));
            Dismiss();
            return true;
        }

        public void Dismiss()
        {
            lock (Phone.Gate)
            {
                IsShowing = false;
                Phone.ShownDialogs.Remove(this);
            }
        }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog dialog = new AlertDialog();

            public Builder(Context context)
            {
            }

            public Builder SetTitle(string title)
            {
                dialog.Title = title;
                return this;
            }

            public Builder SetMessage(string message)
            {
                dialog.Message = message;
                return this;
            }

            public Builder SetCancelable(bool cancelable)
            {
                dialog.Cancelable = cancelable;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(text, DialogButtonType.Positive, handler);

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton(text, DialogButtonType.Negative, handler);

            Builder SetButton(string text, DialogButtonType which, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.buttons.RemoveAll(b => b.Which == which);
                dialog.buttons.Add((text, which, handler));
                return this;
            }

            // Each dialog created shows the builder's settings as they are now.
            public AlertDialog Create()
            {
                var created = new AlertDialog { Title = dialog.Title, Message = dialog.Message, Cancelable = dialog.Cancelable };
                created.buttons.AddRange(dialog.buttons);
                return created;
            }
        }
    }
}

namespace AndroidX.Core.App
{
    public class NotificationCompat : Java.Lang.Object
    {
        public const int DefaultAll = -1;
        public const int PriorityMax = 2;

        public class Builder : Java.Lang.Object
        {
            readonly Notification notification = new Notification();

            public Builder(Context context, string channelId)
            {
                notification.ChannelId = channelId;
            }

            public Builder SetContentTitle(string title)
            {
                notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                notification.Text = text;
                return this;
            }

            public Builder SetOngoing(bool ongoing)
            {
                notification.Ongoing = ongoing;
                return this;
            }

            public Builder SetAutoCancel(bool autoCancel)
            {
                notification.AutoCancel = autoCancel;
                return this;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                notification.ContentIntent = intent;
                return this;
            }

            // How the notification looks and sounds: the printed phone shows only its text.
            public Builder SetColor(int argb) => this;
            public Builder SetSmallIcon(int icon) => this;
            public Builder SetPriority(int pri) => this;
            public Builder SetDefaults(int defaults) => this;

            public Notification Build() => notification;
        }
    }
}
