/*
 * The plug-in's own globals: its settings, read from their file in the settings folder when it
 * exists and made with their defaults otherwise.
 */
using System.IO;
using S9PalCommon;

namespace LastFMPhotoCrawler
{
    public sealed class Global
    {
        private static LastFMPhotoCrawlerSettings settings;

        private Global()
        {
        }

        public static LastFMPhotoCrawlerSettings Settings
        {
            get
            {
                if (settings == null)
                {
                    string fileName = S9PalCommon.Global.SettingsDirectoryPath + "LastFMPhotoCrawlerSettings.dat";

                    if (File.Exists(fileName))
                        settings = Helper.DeserializeObject<LastFMPhotoCrawlerSettings>(fileName);
                    else
                        settings = new LastFMPhotoCrawlerSettings();
                }

                return settings;
            }
        }
    }
}
