namespace RALLAREX.OBRORO.Core.Interfaces
{
    /// <summary>
    /// Platform abstraction interface for retrieving data paths for device
    /// </summary>
    public interface IFilePath
    {
        /// <summary>
        /// Full path to the database folder which stores the local database file
        /// </summary>
        string DatabaseFolderPath { get; }

        /// <summary>
        /// The file format for the service offer sound file
        /// </summary>
        string ServiceOfferSoundFileFormat { get; }

        /// <summary>
        /// The file format for the service information sound file
        /// </summary>
        string ServiceInformationSoundFileFormat { get; }
    }
}
