/*
 * Supplies Android-specific locations. The database folder is the app's Personal special folder,
 * and the two sound properties return fixed dotted resource names under
 * RALLAREX.OBRORO.Core.Resources with an _Android suffix.
 */
using RALLAREX.OBRORO.Core.Interfaces;
using System;

namespace RALLAREX.OBRORO.Droid.Platform
{
    public class FilePath : IFilePath
    {
        public string DatabaseFolderPath
        {
            get
            {
                return System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
            }
        }

        public string ServiceOfferSoundFileFormat
        {
            get
            {
                return "RALLAREX.OBRORO.Core.Resources.SO1_Android.wav";
            }
        }

        public string ServiceInformationSoundFileFormat
        {
            get
            {
                return "RALLAREX.OBRORO.Core.Resources.SI2_Android.wav";
            }
        }
    }
}
