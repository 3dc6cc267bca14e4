/*
 * Schedules password prompts within a driver session that has a maximum length. StartSession
 * records the UTC start time and computes the first prompt time. CheckAndHandlePromptPassword must
 * be called by the host. Once the prompt time has passed and the driver isn't InService, it shows
 * the dialog and schedules the next prompt from the hours remaining.
 */
using RALLAREX.OBRORO.Core.Core.Interfaces;
using RALLAREX.OBRORO.Core.Models.Packets;
using GalaSoft.MvvmLight.Ioc;
using Symefen.Mobile.Analytics;
using System;
using System.Collections.Generic;

namespace RALLAREX.OBRORO.Core.Services
{
    public class PromptPasswordService
    {
        private DateTime _sessionStart;
        /// <summary>
        /// Null when no prompt is scheduled.
        /// </summary>
        private DateTime? _promptPasswordDateTime;
        private double _maxSessionHours;

        /// <summary>
        /// With less than one hour remaining, no further prompt is scheduled.
        /// </summary>
        private readonly double _minHoursToPrompt = 1.00;
        private RallarexAppSettingsManager _AppSettingsManager;

        internal StateChangeType CurrentDriverState => AppSettings.ObroroState;
        public RallarexAppSettingsManager AppSettings => _AppSettingsManager ?? (_AppSettingsManager = SimpleIoc.Default.GetInstance<RallarexAppSettingsManager>());

        public void StartSession(double maxSessionHours)
        {
            _sessionStart = DateTime.UtcNow;
            _maxSessionHours = maxSessionHours;

            CalculateNextPromptPassword();
        }

        /// <summary>
        /// Schedules the next prompt halfway through the remaining time. For an 8 hour session
        /// checked on time, prompts come after 4, 6, 7 and 7.5 hours. At 7.5 hours only 0.5 remain,
        /// so nothing more is scheduled.
        /// </summary>
        private void CalculateNextPromptPassword()
        {
            //Get hours left from max
            var hoursLeft = _maxSessionHours - (DateTime.UtcNow - _sessionStart).TotalHours;

            //Only prompt if more than a certain hours left
            if (hoursLeft >= this._minHoursToPrompt)
            {
                //Divide by 2s to prompt
                _promptPasswordDateTime = DateTime.UtcNow.AddHours(hoursLeft / 2);

                var analyticsService = SimpleIoc.Default.GetInstance<IAnalyticsService>();
                analyticsService.Checkpoint(
                    $"Prompt password scheduled",
                    new Dictionary<string, string>
                    {
                        { "DateTimeUtc", _promptPasswordDateTime.Value.ToString() }
                    }
                );
            }
            else
            {
                _promptPasswordDateTime = null;
                SimpleIoc.Default.GetInstance<IAnalyticsService>().Checkpoint($"Prompt password not scheduled", null);
            }
        }

        public void CheckAndHandlePromptPassword()
        {
            // Skipped while the driver is InService. A prompt that is due stays due and fires on
            // the first check after the driver leaves that state.
            if (CurrentDriverState != StateChangeType.InService &&
                _promptPasswordDateTime.HasValue &&
                DateTime.UtcNow >= _promptPasswordDateTime.Value)
            {
                var analyticsService = SimpleIoc.Default.GetInstance<IAnalyticsService>();
                analyticsService.Checkpoint($"Showing prompt password", null);

                var promptPasswordDialogService = SimpleIoc.Default.GetInstance<IPromptPasswordDialogService>();
                promptPasswordDialogService.ShowPromptPassword();

                // Rescheduling from now means each due time produces one prompt, not one prompt
                // per check.
                CalculateNextPromptPassword();
            }
        }
    }
}
