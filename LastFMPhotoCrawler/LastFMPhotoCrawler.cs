/*
 * Crawls Last.fm image pages and records downloaded photos in the shared artist library, running
 * as a Worker over either the whole library or one artist. OnStart picks the mode, and each artist
 * goes through PullPhotosByArtist. That method caps the request, collects unseen photo page links
 * with GetPhotoPageLinks, then fetches each page and starts an asynchronous download of the image
 * it names. JPEG images are written straight to the artist's folder, while PNG and GIF bytes go to
 * webClient_DownloadDataCompleted and are re-encoded as JPEG. The loops poll Status so Stopping
 * and Pausing take effect between requests, and all page requests share one cookie container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Drawing;
using System.Drawing.Imaging;
using System.Net;
using System.IO;
using System.Threading;
using System.Reflection;
using S9PalCommon;
using S9PalCommon.ArtistLibrary;

namespace LastFMPhotoCrawler
{
    /// <summary>The worker class for the Last.fm Photo Crawler.</summary>
    public sealed class LastFMPhotoCrawler : Worker
    {
        /// <summary>
        /// Carries the photo entry and artist name through DownloadDataAsync's user state, since
        /// the completion handler receives only that object and the downloaded bytes.
        /// </summary>
        private struct PhotoBeingDownloadedToken
        {
            public ArtistPhoto artistPhoto;
            public string artistName;

            public PhotoBeingDownloadedToken(ArtistPhoto artistPhoto, string artistName)
            {
                this.artistPhoto = artistPhoto;
                this.artistName = artistName;
            }
        }

        /// <summary>
        /// Set only by the single-artist constructor; OnStart uses it to choose between one artist
        /// and the whole library.
        /// </summary>
        private Artist singleArtist;
        /// <summary>
        /// Shared by every request in GetHTMLFromURL, so cookies set by one page are sent with
        /// later ones.
        /// </summary>
        private CookieContainer cookieJar = new CookieContainer();

        // Setup =======================================================
        /// <summary>
        /// Default Constructor.
        /// </summary>
        public LastFMPhotoCrawler()
        {
            // Loads the icon from an embedded resource; the single-artist constructor does not set
            // Icon.
            Icon = new Bitmap(Assembly.GetExecutingAssembly().
                GetManifestResourceStream("LastFMPhotoCrawler.Resources.lastfm.png"));
            // Progress counts artists in this mode, matching ItemCount in
            // DownloadPhotosForEntireLibrary.
            ItemCategory = "Artist";
            Name = "Last.fm Photo Crawler";
            WorkaroundForSystemURIBug();
        }

        /// <summary>
        /// Constructor used to crawl a single artist.
        /// </summary>
        public LastFMPhotoCrawler(Artist artist)
        {
            // Progress counts photos in this mode, matching ItemCount in
            // DownloadPhotosForSingleArtist and the per-link increment of CurrentItemNumber.
            ItemCategory = "Photo";
            Name = "Last.fm Photo Crawler (\"" + artist.Name + "\")";
            singleArtist = artist;
            WorkaroundForSystemURIBug();
        }


        // Methods ====================================================

        protected override void OnStart()
        {
            // With no single artist and a null or empty library, nothing runs and Status is left
            // unchanged.
            if (singleArtist != null)
                DownloadPhotosForSingleArtist();
            else if ((S9PalCommon.Global.ArtistLibrary.Artists != null) && (S9PalCommon.Global.ArtistLibrary.Artists.Count > 0))
                DownloadPhotosForEntireLibrary();
        }

        // Downloads photos for entire artist library, resuming on start up if necessary.
        void DownloadPhotosForEntireLibrary()
        {
            SortedList<string, Artist> artistSortedList = S9PalCommon.Global.ArtistLibrary.Artists;
            // First() cannot fail here because OnStart calls this method only when the library has
            // at least one artist.
            Artist firstArtist = artistSortedList.First().Value;
            ItemCount = S9PalCommon.Global.ArtistLibrary.Artists.Count;
            // The saved resume artist is the one being handled when a pause took effect, so
            // resuming processes it again, and photos already recorded for it are skipped by the
            // SourceFileID check in GetPhotoPageLinks.
            if (Global.Settings.ResumeArtist != null)
                firstArtist = Global.Settings.ResumeArtist;
            // A resume artist no longer in the library gives -1, which falls back to the first
            // artist.
            int i = artistSortedList.IndexOfKey(firstArtist.Name);
            if (i < 0)
                i = 0;

            for (int artistNumber = i; artistNumber < S9PalCommon.Global.ArtistLibrary.Artists.Count; artistNumber++)
            {
                Artist artist = artistSortedList.ElementAt(artistNumber).Value;
                CurrentItemName = artist.Name;
                CurrentItemNumber = artistNumber + 1;
                PullPhotosByArtist(artist, Global.Settings.PhotosToDownloadPerPass, Global.Settings.MaxPhotosPerArtist);
                // Saving after each artist keeps its photo entries recorded even if the run stops
                // or pauses on a later artist.
                S9PalCommon.Global.ArtistLibrary.SaveLibrary(); // make sure download status for this artist is saved to library
                
                // Status is checked only once an artist is finished; the inner loops merely break
                // early, and this is where the request becomes a final Stopped or Paused state.
                if (Status == WorkerStatus.Stopping)
                {
                    Status = WorkerStatus.Stopped;
                    return;
                }
                else if (Status == WorkerStatus.Pausing)
                {
                    Global.Settings.ResumeArtist = artistSortedList.ElementAt(artistNumber).Value;
                    Global.Settings.SaveSettings();
                    Status = WorkerStatus.Paused;
                    return;
                }
            }

            // Clearing the resume point after a full pass makes the next run start at the first
            // artist; settings are not saved here.
            Global.Settings.ResumeArtist = null;
            Status = WorkerStatus.Finished;
        }

        // Downloads photos for single selected artist.
        void DownloadPhotosForSingleArtist()
        {
            // ItemCount is the per-pass target, though fewer links may be found or allowed by the
            // per-artist cap.
            ItemCount = Global.Settings.PhotosToDownloadPerPass;
            PullPhotosByArtist(singleArtist, Global.Settings.PhotosToDownloadPerPass, Global.Settings.MaxPhotosPerArtist);
            S9PalCommon.Global.ArtistLibrary.SaveLibrary();
            // Single-artist mode keeps no resume point, so a pause ends as Stopped just like a
            // stop request.
            if (Status == WorkerStatus.Stopping ||
                    Status == WorkerStatus.Pausing)
                    Status = WorkerStatus.Stopped;
        }

        // Retrieves links to photo pages. Returns a list of these links.
        private List<string> GetPhotoPageLinks(Artist artist, int numberOfNewPhotos)
        {
            // Pages through the artist's image listing, collecting relative photo page paths whose
            // IDs are not yet in the artist's Photos, until enough are found, the listing starts
            // over, page one yields nothing, or a stop or pause is requested; a fetch failure
            // returns null, which PullPhotosFromPageLinks treats as nothing to do.
            List<string> artistPhotoPageLinks = new List<string>();
            string html = null;

            bool endOfList = false;
            // Holds the first link found on page one; seeing it again on a later page means the
            // listing has started over, which ends the scan.
            string oldestAdded = "";

            int page = 1;
            // A zero or negative count from PullPhotosByArtist skips the loop and returns an empty
            // list.
            while (artistPhotoPageLinks.Count < numberOfNewPhotos && !endOfList)
            {
                if (Status == WorkerStatus.Stopping || Status == WorkerStatus.Pausing)
                {
                    break;
                }

                try
                {
                    html = GetHTMLFromURL("http://www.last.fm/music/" + SanitizeLastFMArtistName(artist.Name) + "/+images?page=" + page);
                }
                catch (WebException)
                {
                    S9PalCommon.Global.Logger.Info("Could not locate Last.fm page for artist \"" + artist.Name + "\".");
                    return null;
                }

                // Matches a link such as /+images/12345" class="pic"> on the listing page.
                Regex regex = new Regex("/\\+images/\\w*\" class=\"pic\">");
                Match match = regex.Match(html);

                while (match.Success && artistPhotoPageLinks.Count < numberOfNewPhotos)
                {
                    bool alreadyDownloaded = false;

                    string part = match.ToString();
                    // Strips the 14-character tail " class="pic">, so the example becomes
                    // /+images/12345 and sourceFileName becomes 12345.
                    part = part.Remove(part.Length - 14);
                    string sourceFileName = part.Substring(part.LastIndexOf("/") + 1);

                    if (part.CompareTo(oldestAdded) == 0)
                    {
                        endOfList = true;
                        break;
                    }

                    if (String.IsNullOrEmpty(oldestAdded))
                        oldestAdded = part;

                    // Duplicates are found by comparing the listing's ID with SourceFileID of
                    // photos already recorded in the library entry.
                    foreach (ArtistPhoto photo in S9PalCommon.Global.ArtistLibrary.Artists[artist.Name].Photos)
                        if (sourceFileName.CompareTo(photo.SourceFileID) == 0)
                        {
                            alreadyDownloaded = true;
                            break;
                        }

                    if (!alreadyDownloaded)
                        artistPhotoPageLinks.Add(part);

                    match = match.NextMatch();
                }

                // Still empty after a page means page one had no matching links, so the artist has
                // nothing to list.
                if (String.IsNullOrEmpty(oldestAdded))
                {
                    S9PalCommon.Global.Logger.Info("Could not locate any photos for artist \"" + artist.Name + "\".");
                    break;
                }

                page++;

                // Spaces page requests apart by the configured HTTPSleepTime.
                Thread.Sleep(Global.Settings.HTTPSleepTime);
            }

            return artistPhotoPageLinks;
        }

        // Downloads photos from Last.fm
        // Does not include (artist) photos user has already downloaded.
        private void PullPhotosByArtist(Artist artist, int numberOfNewPhotos, int maxNumberOfPhotos)
        {
            List<string> artistPhotoPageLinks = new List<string>();
            int desiredNumNewPhotos;

            // Adjust numberOfNewPictures to not exceed max# pictures allowed per artist
            if ((numberOfNewPhotos + artist.Photos.Count) >= maxNumberOfPhotos)
                desiredNumNewPhotos = maxNumberOfPhotos - artist.Photos.Count;
            else
                desiredNumNewPhotos = numberOfNewPhotos;

            // Example of the cap: with 10 per pass, a maximum of 25 and 20 photos stored, 10 + 20
            // >= 25 so only 5 are requested; with 30 stored the request is -5 and an empty list
            // comes back.
            artistPhotoPageLinks = GetPhotoPageLinks(artist, desiredNumNewPhotos);
            PullPhotosFromPageLinks(artist, artistPhotoPageLinks);
        }

        private void PullPhotosFromPageLinks(Artist artist, List<string> artistPhotoPageLinks)
        {
            // Null links come from a failed listing fetch in GetPhotoPageLinks.
            if (artistPhotoPageLinks == null || artist == null)
                return;

            for (int i = 0; i < artistPhotoPageLinks.Count; i++)
            {
                // Stopping and Pausing both end the loop before the next page is fetched; the
                // caller then sets the final state.
                if (Status == WorkerStatus.Stopping)
                    break;

                if (Status == WorkerStatus.Pausing)
                    return;
                
                ArtistPhoto artistPhoto = new ArtistPhoto();
                string sourceFileName = artistPhotoPageLinks[i].Substring(artistPhotoPageLinks[i].LastIndexOf("/") + 1);
                
                // In single-artist mode progress advances once per link tried, including links
                // that fail or yield no image.
                if (singleArtist != null)
                    CurrentItemNumber++;

                string html;
                try
                {
                    // The stored path already begins with /+images/, so it is appended directly to
                    // the artist's music path to reach the photo's own page.
                    html = GetHTMLFromURL("http://www.last.fm/music/" + SanitizeLastFMArtistName(artist.Name) + artistPhotoPageLinks.ElementAt(i));
                }
                catch (WebException)
                {
                    S9PalCommon.Global.Logger.Info("Could not load Last.fm photo page \"" + artistPhotoPageLinks[i] + "\" for artist \"" + artist.Name + "\".");
                    continue;
                }

                // Narrows the page to the main view block so the address search below ignores
                // images elsewhere; with no match html becomes empty and the photo is passed over.
                Regex regex = new Regex("<div id=\"view\">.*</div><!-- #view -->", RegexOptions.Singleline);
                Match match = regex.Match(html);
                html = match.ToString();

                // Finds the first image-server address ending in a dot and word characters; ext is
                // everything from its last dot, such as .jpg.
                regex = new Regex("http://userserve-ak\\.last\\.fm/serve/.*\\.\\w*");
                match = regex.Match(html);
                string location = match.ToString();

                // A page without an image address has no extension, and the photo is passed over.
                string ext = match.Success ? location.Substring(location.LastIndexOf(".")) : "";
                // Any extension other than these four adds no photo entry.
                if (ext.CompareTo(".jpg") == 0 || ext.CompareTo(".jpeg") == 0)
                {
                    string artistDirectory = S9PalCommon.Global.ArtistLibrary.LibraryDirectory + Path.DirectorySeparatorChar +
                        Helper.RemoveInvalidFileNameCharacters(artist.Name);
                    // Files are named by the source ID, so the same photo always maps to the same
                    // path.
                    string destination = artistDirectory + Path.DirectorySeparatorChar + sourceFileName + ".jpg";

                    // The entry is added before the asynchronous download completes, so the
                    // caller's SaveLibrary records it whatever the download's outcome.
                    artistPhoto.SourceFileID = sourceFileName;
                    artistPhoto.LocalFileName = sourceFileName + ".jpg";
                    artist.Photos.Add(artistPhoto);

                    if (!Directory.Exists(artistDirectory))
                        Directory.CreateDirectory(artistDirectory);

                    WebClient webClient = new WebClient();
                    // JPEG bytes are written to disk as served, with no re-encoding.
                    webClient.DownloadFileAsync(new Uri(location), destination);
                }
                else if (ext.CompareTo(".png") == 0 || ext.CompareTo(".gif") == 0)
                {
                    artistPhoto.SourceFileID = sourceFileName;
                    // LocalFileName uses .jpg because the completion handler re-encodes PNG and
                    // GIF images as JPEG before saving.
                    artistPhoto.LocalFileName = sourceFileName + ".jpg";
                    artist.Photos.Add(artistPhoto);
                    PhotoBeingDownloadedToken photoBeingDownloadedToken = new PhotoBeingDownloadedToken(artistPhoto,
                        artist.Name);
                    WebClient webClient = new WebClient();
                    // The handler, not this loop, creates the folder and writes the file once the
                    // bytes arrive.
                    webClient.DownloadDataCompleted += new DownloadDataCompletedEventHandler(this.webClient_DownloadDataCompleted);
                    webClient.DownloadDataAsync(new Uri(location), photoBeingDownloadedToken);
                }

                // Waits the configured delay before the next photo page request.
                Thread.Sleep(Global.Settings.HTTPSleepTime);
            }
        }

        // Retrieves the HTML from the specified URL.
        private string GetHTMLFromURL(string url)
        {
            // Throws WebException when the request fails, which the callers catch to skip an
            // artist or a photo.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.CookieContainer = cookieJar;
            WebResponse response = request.GetResponse();
            Stream stream = response.GetResponseStream();
            StreamReader reader = new StreamReader(stream);
            string html = reader.ReadToEnd();
            response.Close();
            return html;
        }

        // Replaces / and white spaces with "+" to make the artist name friendly for URL use.
        private string SanitizeLastFMArtistName(string artistName)
        {
            // Replaces each backslash, forward slash and space with +, so "A B/C" becomes "A+B+C";
            // other characters pass through unchanged.
            return Regex.Replace(artistName, @"[\\/ ]", "+");
        }

        // Method to get encoder infor - used in JPEG conversion
        private ImageCodecInfo GetEncoderInfo(String mimeType)
        {
            ImageCodecInfo[] encoders;
            encoders = ImageCodecInfo.GetImageEncoders();
            // Returns the first encoder whose MIME type matches exactly, or null when none does.
            for (int j = 0; j < encoders.Length; ++j)
            {
                if (encoders[j].MimeType == mimeType)
                    return encoders[j];
            }
            return null;
        }

        // Method to save an image as a Jpeg
        private void SaveImageAsJpeg(Image image, string path, int quality)
        {
            // Accepts 0 through 100 inclusive; the completion handler passes JPEGConversionQuality
            // here, so a setting outside that range throws inside the handler.
            if (quality < 0 || quality > 100)
                throw new ArgumentOutOfRangeException("Quality value should be between 1 and 100.");

            EncoderParameter qualityEncoder = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)quality);

            ImageCodecInfo codecInfo = GetEncoderInfo("image/jpeg");

            EncoderParameters codecParameters = new EncoderParameters(1);
            codecParameters.Param[0] = qualityEncoder;

            image.Save(path, codecInfo, codecParameters);
        }

        // Keeps "System.Uri" from unescaping encoded dots and slashes in http and https paths
        private void WorkaroundForSystemURIBug()
        {
            // Looks up the non-public GetSyntax method and m_Flags field by reflection; if either
            // is missing, nothing is changed.
            MethodInfo getSyntaxMethod = typeof(System.UriParser).GetMethod("GetSyntax", BindingFlags.Static | BindingFlags.NonPublic);
            FieldInfo flagsField = typeof(System.UriParser).GetField("m_Flags", BindingFlags.Instance | BindingFlags.NonPublic);
            if (getSyntaxMethod != null && flagsField != null)
            {
                foreach (string scheme in new[] { "http", "https" })
                {
                    UriParser parser = (UriParser)getSyntaxMethod.Invoke(null, new object[] { scheme });
                    if (parser != null)
                    {
                        const int UnEscapeDotsAndSlashesFlag = 0x1000000;
                        int flagsValue = (int)flagsField.GetValue(parser);
                        // Clears only this bit, and only when it is set, leaving the parser's
                        // other flags as they were.
                        if ((flagsValue & UnEscapeDotsAndSlashesFlag) != 0)
                            flagsField.SetValue(parser, flagsValue & ~UnEscapeDotsAndSlashesFlag);
                    }
                }
            }
        }

        private void webClient_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
        {
            // A cancelled or failed download writes no file, while its photo entry stays in the
            // library.
            if (e.Cancelled == false && e.Error == null)
            {
                // Unboxes the struct that was passed to DownloadDataAsync as user state.
                PhotoBeingDownloadedToken token = (PhotoBeingDownloadedToken)e.UserState;
                string artistDirectory = S9PalCommon.Global.ArtistLibrary.LibraryDirectory + Path.DirectorySeparatorChar +
                        Helper.RemoveInvalidFileNameCharacters(token.artistName);
                string destination = artistDirectory + Path.DirectorySeparatorChar + token.artistPhoto.LocalFileName;
                using (MemoryStream ms = new MemoryStream(e.Result))
                using (Image image = new Bitmap(ms))
                {
                    // The folder is created here because the PNG and GIF branch starts the
                    // download without creating it.
                    if (!Directory.Exists(artistDirectory))
                        Directory.CreateDirectory(artistDirectory);

                    SaveImageAsJpeg(image, destination, Global.Settings.JPEGConversionQuality);
                }
            }
        }
    }
}
