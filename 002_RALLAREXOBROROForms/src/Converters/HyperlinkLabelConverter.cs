using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Input;
using RALLAREX.OBRORO.Core.Core.Interfaces;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Views;
using Symefen.Mobile.Analytics;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace RALLAREX.OBRORO.Forms.Converters
{
    public class HyperlinkLabelConverter : IValueConverter
    {
        ICommand _hyperlinkTappedCommand;

        public HyperlinkLabelConverter()
        {
            _hyperlinkTappedCommand = new Command<string>(async (url) =>  await HyperlinkTappedAsync(url));
        }

        async System.Threading.Tasks.Task HyperlinkTappedAsync(string url) {

            Uri uri = url.Contains("://")
                ? new Uri(url, UriKind.RelativeOrAbsolute)
                : new Uri($"https://{url}", UriKind.RelativeOrAbsolute);

            try
            {
                await Launcher.OpenAsync(uri);
            }
            catch (Exception ex)
            {
                SimpleIoc.Default.GetInstance<IAnalyticsService>().TrackException("Error opening URL", ex, new Dictionary<string, string>
                {
                    { "Url", url }
               });

                await SimpleIoc.Default.GetInstance<IMDDDialogService>().ShowError("Unable to open url", "Open url error", "OK", null);
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var formattedString = new FormattedString();

            foreach (var stringSection in ProcessString((string)value))
            {
                formattedString.Spans.Add(CreateSpan(stringSection));
            }
            return formattedString;
        }

        Span CreateSpan(StringSection section)
        {
            var span = new Span
            {
                Text = section.Text,
            };
            if (section.IsLink)
            {
                span.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = _hyperlinkTappedCommand,
                    CommandParameter = section.Text,
                });

                span.TextColor = Color.Blue;
                span.TextDecorations = TextDecorations.Underline;
            }

            return span;
        }

        class StringSection
        {
            public string Text { get; set; }
            public bool IsLink { get; set; }
        }

        List<StringSection> ProcessString(string rawText)
        {
            MatchCollection matches = Regex.Matches(rawText.ToLower(), @"((ht|f)tp(s?)\:\/\/|www\.)[0-9a-zA-Z]([-.\w]*[0-9a-zA-Z])*(:(0-9)*)*(\/?)([a-zA-Z0-9\-\.\?\,\'\/\\\+&amp;%\$#_=]*)?");

            List<StringSection> stringSections = new List<StringSection>();

            //find the first match and get the starting index
            var nextSectionBegin = 0;
            foreach (Match match in matches)
            {
                //calculate the index of text before the link then add both sections
                stringSections.Add(new StringSection
                {
                    Text = rawText.Substring(nextSectionBegin, match.Index - nextSectionBegin),
                });
                nextSectionBegin = match.Index + match.Length;

                var linkSection = new StringSection
                {
                    IsLink = true,
                    Text = rawText.Substring(match.Index, match.Length)
                };
                stringSections.Add(linkSection); //add the link
            }

            //if there is any rawtext after the last link then add it
            stringSections.Add(new StringSection
            {
                Text = rawText.Substring(nextSectionBegin),
            });

            return stringSections;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
