/*
 * Plays sounds through the injected provider and supplies the paths of the two notification sound
 * files. The first time each path is read, the getter copies the embedded resource into the file
 * store under the settings' sound path if the file is missing there. It then caches an absolute
 * path built from the Documents folder.
 */
using RALLAREX.OBRORO.Core.Interfaces;
using GalaSoft.MvvmLight.Ioc;
using System;
using System.IO;
using System.Reflection;
using SymeFen.Core.Interfaces;

namespace RALLAREX.OBRORO.Core.Services
{
    public class SoundService
    {
        public const string DEFAULT_NOTIFICATION_SOUND = "$default";
        private readonly ISoundProvider _soundProvider;

        public ISoundProvider SoundProvider { get { return _soundProvider; } }

        public SoundService(ISoundProvider soundProvider)
        {
            _soundProvider = soundProvider;
        }

        public void PlaySound(string fileName, bool vibrate = false)
        {
            _soundProvider.PlaySound(fileName, vibrate);
        }

        private string _ServiceOfferFileName;
        public string ServiceOfferFileName
        {
            get
            {
                // The path is cached on the first read. Setting the field back to null or empty
                // makes the next read rebuild it and check the file again.
                if(String.IsNullOrEmpty(_ServiceOfferFileName))
                {
                    // The IFilePath value is used as the name of the embedded resource to copy.
                    var soundFileFormat = SimpleIoc.Default.GetInstance<IFilePath>().ServiceOfferSoundFileFormat;
                    var filename = Path.Combine(SimpleIoc.Default.GetInstance<RallarexAppSettingsManager>().SoundPath, "SO1.wav");
                    var filestore = SimpleIoc.Default.GetInstance<IFileStore>();
                    // The resource is copied only when the file is missing, so a file already in
                    // the store is never overwritten.
                    if(!filestore.Exists(filename))
                    {
                        filestore.WriteFile(filename, s =>
                        {
                            using(Stream stream = typeof(SoundService).GetTypeInfo().Assembly.GetManifestResourceStream(soundFileFormat))
                            {
                                stream.CopyTo(s);
                            }
                        });
                    }
                    // The file store's relative path is placed under
                    // Documents/.config/.isolated-storage to give the absolute path returned to
                    // callers.
                    _ServiceOfferFileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), ".config", ".isolated-storage", filename);
                }
                return _ServiceOfferFileName;
                
            }
        }


        private string _ServiceInformationFileName;
        public string ServiceInformationFileName
        {
            get
            {
                // Same steps as ServiceOfferFileName, using the SI2.wav file and the
                // ServiceInformationSoundFileFormat resource.
                if (String.IsNullOrEmpty(_ServiceInformationFileName))
                {
                    var soundFileFormat = SimpleIoc.Default.GetInstance<IFilePath>().ServiceInformationSoundFileFormat;
                    var filename = Path.Combine(SimpleIoc.Default.GetInstance<RallarexAppSettingsManager>().SoundPath,  "SI2.wav");
                    var filestore = SimpleIoc.Default.GetInstance<IFileStore>();
                    if (!filestore.Exists(filename))
                    {
                        filestore.WriteFile(filename, s =>
                        {
                            using (Stream stream = typeof(SoundService).GetTypeInfo().Assembly.GetManifestResourceStream(soundFileFormat))
                            {
                                stream.CopyTo(s);
                            }
                        });
                    }
                    _ServiceInformationFileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), ".config", ".isolated-storage", filename);
                }
                return _ServiceInformationFileName;
                
            }
        }
    }
}
