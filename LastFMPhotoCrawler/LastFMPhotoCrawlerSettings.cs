/*
 * The crawler's settings: the artist a paused crawl resumes at, how many photos one pass takes for
 * an artist, the most photos kept for an artist, the milliseconds to sleep between requests and the
 * quality a png or gif is converted to JPEG at.
 */
using System;
using S9PalCommon;
using S9PalCommon.ArtistLibrary;

namespace LastFMPhotoCrawler
{
    [Serializable]
    public sealed class LastFMPhotoCrawlerSettings : Settings
    {
        private Artist resumeArtist;
        private int photosToDownloadPerPass;
        private int maxPhotosPerArtist;
        private int httpSleepTime;
        private int jpegConversionQuality;

        public LastFMPhotoCrawlerSettings() :
            base("LastFMPhotoCrawlerSettings.dat")
        { }

        public Artist ResumeArtist
        {
            get { return resumeArtist; }
            set { resumeArtist = value; }
        }

        public int PhotosToDownloadPerPass
        {
            get { return photosToDownloadPerPass; }
            set { photosToDownloadPerPass = value; }
        }

        public int MaxPhotosPerArtist
        {
            get { return maxPhotosPerArtist; }
            set { maxPhotosPerArtist = value; }
        }

        public int HTTPSleepTime
        {
            get { return httpSleepTime; }
            set { httpSleepTime = value; }
        }

        public int JPEGConversionQuality
        {
            get { return jpegConversionQuality; }
            set { jpegConversionQuality = value; }
        }

        protected override void OnDefault()
        {
            resumeArtist = null;
            photosToDownloadPerPass = 5;
            maxPhotosPerArtist = 20;
            httpSleepTime = 1000;
            jpegConversionQuality = 90;
        }
    }
}
