/*
 * Exposes the Last.fm photo crawler to the host as a plugin, with the list properties handing over
 * what Initialize builds: one photo watcher shared with the photos control, the crawler worker,
 * the photo syncer and the settings control. Dispose reads the crawler and syncer made by
 * Initialize, so it must come after it. It pauses an active crawler, stops an active syncer, polls
 * each every 50 ms until it reaches that state, then saves settings.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using S9PalCommon;

namespace LastFMPhotoCrawler
{
    public class Plugin: IPlugin
    {
        private string name = "Last.fm Photo Crawler";
        private string description = "Crawls Last.fm website and automatically downloads artist photos.";
        private string author = "Alex Sample";
        /// <summary>
        /// Read from the executing assembly when the plugin object is constructed.
        /// </summary>
        private string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();

        private List<IMainControl> mainControls;
        private List<ISettingsControl> settingsControls;
        private List<Settings> settings;
        private List<Syncer> syncers;
        private List<Worker> workers;

        private ArtistPhotoWatcher watcher;
        /// <summary>
        /// Kept in fields so Dispose can reach the running crawler and syncer.
        /// </summary>
        private LastFMPhotoCrawler crawler;
        private ArtistPhotoSyncer artistPhotoSyncer;

        public string Name { get { return name; } }
        public string Description { get { return description; } }
        public string Author { get { return author; } }
        public string Version { get { return version; } }
        public List<IMainControl> MainControls { get { return mainControls; } }
        public List<ISettingsControl> SettingsControls { get { return settingsControls; } }
        public List<Settings> Settings { get { return settings; } }
        public List<Syncer> Syncers { get { return syncers; } }
        public List<Worker> Workers { get { return workers; } }

        public void Initialize()
        {
            // create GUI controls
            watcher = new ArtistPhotoWatcher();
            // The same watcher instance is handed to the photos control.
            mainControls = new List<IMainControl>();
            mainControls.Add(new ArtistPhotosControl(watcher));

            // create worker
            workers = new List<Worker>();
            // The default constructor runs the crawler over the whole artist library.
            crawler = new LastFMPhotoCrawler();
            workers.Add(crawler);

            // create syncer
            syncers = new List<Syncer>();
            artistPhotoSyncer = new ArtistPhotoSyncer();
            syncers.Add(artistPhotoSyncer);

            // create settings controls
            settingsControls = new List<ISettingsControl>();
            settingsControls.Add(new LastFMPhotoCrawlerSettingsControl());
        }

        public void Dispose()
        {
            // stop crawler and wait for it to exit
            if (crawler.Status == WorkerStatus.Active)
            {
                // Pausing rather than stopping makes the crawler save the current artist as its
                // resume point before it reports Paused.
                crawler.Pause();
                while (crawler.Status != WorkerStatus.Paused)
                    System.Threading.Thread.Sleep(50);
            }

            // stop syncer and wait for it to exit
            if (artistPhotoSyncer.Status == WorkerStatus.Active)
            {
                // Blocks until the syncer reports Stopped, checking every 50 ms.
                artistPhotoSyncer.Stop();
                while (artistPhotoSyncer.Status != WorkerStatus.Stopped)
                    System.Threading.Thread.Sleep(50);
            }

            // save settings before exiting
            Global.Settings.SaveSettings();
        }
    }
}
