/*
 * Decides whether a COVID check is due, using the last check time kept in the shared settings
 * manager. UpdateLastCovidCheck records a new check, and CovidCheckIsExpired compares that time
 * with today.
 */
using System;
using RALLAREX.OBRORO.Core.Models.Packets;
using GalaSoft.MvvmLight.Ioc;

namespace RALLAREX.OBRORO.Core.Helpers
{
  
    public class CovidHelper
    {
        RallarexAppSettingsManager _AppSettings;
        public CovidHelper()
        {
            _AppSettings = SimpleIoc.Default.GetInstance<RallarexAppSettingsManager>();
        }

        public bool CovidCheckIsExpired()
        {
            // Only calendar dates are compared, so a check at 23:59 expires at 00:00 the next day.
            if(_AppSettings.LastCovidCheck.Date < DateTime.Now.Date)
                return true;
            return false;
        }


        public void UpdateLastCovidCheck()
        {
            _AppSettings.LastCovidCheck = DateTime.Now;
        }
    }
}
