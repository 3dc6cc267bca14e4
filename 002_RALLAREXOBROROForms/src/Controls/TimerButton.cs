using System;
using Xamarin.Forms;

namespace RALLAREX.OBRORO.Forms.Controls
{
    /// <summary>
    /// A button that waits for CountdownToTime: until then it is disabled and its text shows the time
    /// left; from then on it shows its own text and is enabled (as far as its command allows).
    /// </summary>
    public class TimerButton : Button
    {
        public static readonly BindableProperty CountdownToTimeProperty =
            BindableProperty.Create(nameof(CountdownToTime), typeof(DateTime?), typeof(TimerButton), null,
                propertyChanged: (bindable, oldValue, newValue) => ((TimerButton)bindable).StartCountdown());

        private string _caption;
        private bool _settingText;
        private int _countdown;

        public DateTime? CountdownToTime
        {
            get { return (DateTime?)GetValue(CountdownToTimeProperty); }
            set { SetValue(CountdownToTimeProperty, value); }
        }

        private bool IsCountingDown => CountdownToTime.HasValue && DateTime.Now <= CountdownToTime.Value;

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == TextProperty.PropertyName && !_settingText)
            {
                _caption = Text;
            }
        }

        private void StartCountdown()
        {
            // A new time ends the tick of the previous one.
            var countdown = ++_countdown;
            if (Tick(countdown))
            {
                Device.StartTimer(TimeSpan.FromSeconds(1), () => Tick(countdown));
            }
        }

        private bool Tick(int countdown)
        {
            if (countdown != _countdown)
            {
                return false;
            }

            var countingDown = IsCountingDown;
            var timeLeft = countingDown ? CountdownToTime.Value - DateTime.Now : TimeSpan.Zero;

            // The caption set from outside is kept; only this text carries the time left.
            _settingText = true;
            Text = countingDown ? $"{_caption} {(int)timeLeft.TotalMinutes}:{timeLeft.Seconds:00}" : _caption;
            _settingText = false;

            // The command's own answer is asked again only once the time has come.
            IsEnabled = !countingDown && (Command?.CanExecute(CommandParameter) ?? true);
            return countingDown;
        }
    }
}
