/*
 * The Artist Photos tab: shows the photos recorded for the selected artist, read from the artist's
 * folder in the library, and shows new ones as the watcher reports them. Its button crawls Last.fm
 * for the selected artist alone.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using S9PalCommon;
using S9PalCommon.ArtistLibrary;

namespace LastFMPhotoCrawler
{
    /// <summary>
    /// Shows the selected artist's photos as thumbnails and redraws them whenever the selected
    /// artist changes or the watcher reports a change in that artist's folder. Those events can
    /// arrive on another thread, so they go through ShowPhotosOnUIThread, which runs ShowPhotos on
    /// the control's own thread. ShowPhotos empties the panel, then loads each recorded photo from
    /// the library folder. A photo that cannot be read yet starts a one-second timer for a single
    /// second pass. The control keeps the watcher passed to its constructor and disposes it along
    /// with itself.
    /// </summary>
    public class ArtistPhotosControl : UserControl, IMainControl
    {
        private Label artistNameLabel;
        private Button crawlButton;
        private FlowLayoutPanel photosPanel;
        private Timer retryTimer;
        private ArtistPhotoWatcher watcher;
        /// <summary>
        /// True only while the timer's second pass runs, so a photo that still fails then starts no
        /// further retry.
        /// </summary>
        private bool retrying;

        public ArtistPhotosControl(ArtistPhotoWatcher watcher)
        {
            InitializeComponent();

            this.watcher = watcher;
            // Both handlers are removed in Dispose. The static SelectedArtistChanged event would
            // otherwise keep a disposed control reachable and still called.
            this.watcher.ArtistPhotoChanged += watcher_ArtistPhotoChanged;
            S9PalCommon.Global.SelectedArtistChanged += Global_SelectedArtistChanged;
        }

        public string DisplayTitle
        {
            get
            {
                return "Artist Photos";
            }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // This is the first showing of the photos, because ShowPhotosOnUIThread ignores every
            // event until the handle exists.
            ShowPhotos();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                S9PalCommon.Global.SelectedArtistChanged -= Global_SelectedArtistChanged;
                retryTimer.Dispose();
                watcher.ArtistPhotoChanged -= watcher_ArtistPhotoChanged;
                // The watcher is disposed here, so it must not be shared with anything that
                // outlives this control.
                watcher.Dispose();
            }
            base.Dispose(disposing);
        }

        void InitializeComponent()
        {
            this.artistNameLabel = new System.Windows.Forms.Label();
            this.crawlButton = new System.Windows.Forms.Button();
            this.photosPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.retryTimer = new System.Windows.Forms.Timer();
            this.SuspendLayout();
            // 
            // artistNameLabel
            // 
            this.artistNameLabel.AutoEllipsis = true;
            this.artistNameLabel.Location = new System.Drawing.Point(3, 8);
            this.artistNameLabel.Name = "artistNameLabel";
            this.artistNameLabel.Size = new System.Drawing.Size(240, 17);
            this.artistNameLabel.UseMnemonic = false;
            // 
            // crawlButton
            // 
            this.crawlButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.crawlButton.Location = new System.Drawing.Point(250, 3);
            this.crawlButton.Name = "crawlButton";
            this.crawlButton.Size = new System.Drawing.Size(147, 25);
            this.crawlButton.Text = "Crawl This Artist";
            this.crawlButton.Click += new System.EventHandler(this.crawlButton_Click);
            // 
            // photosPanel
            // 
            this.photosPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.photosPanel.AutoScroll = true;
            this.photosPanel.Location = new System.Drawing.Point(3, 32);
            this.photosPanel.Name = "photosPanel";
            this.photosPanel.Size = new System.Drawing.Size(394, 265);
            // 
            // retryTimer
            // 
            this.retryTimer.Interval = 1000;
            this.retryTimer.Tick += new System.EventHandler(this.retryTimer_Tick);
            // 
            // ArtistPhotosControl
            // 
            this.Controls.Add(this.artistNameLabel);
            this.Controls.Add(this.crawlButton);
            this.Controls.Add(this.photosPanel);
            this.Name = "ArtistPhotosControl";
            this.Size = new System.Drawing.Size(400, 300);
            this.ResumeLayout(false);
        }

        void ShowPhotos()
        {
            Artist artist = S9PalCommon.Global.SelectedArtist;

            // Disposing a PictureBox also removes it from the panel, so index 0 is always the next
            // one and the loop ends. The image is disposed on its own, since it was read into
            // memory for this control.
            while (photosPanel.Controls.Count > 0)
            {
                PictureBox pictureBox = (PictureBox)photosPanel.Controls[0];
                Image image = pictureBox.Image;
                pictureBox.Dispose();
                image.Dispose();
            }

            artistNameLabel.Text = (artist == null) ? "No artist selected" : artist.Name;
            crawlButton.Enabled = (artist != null);

            if (artist == null)
                return;

            string artistDirectory = Path.Combine(S9PalCommon.Global.ArtistLibrary.LibraryDirectory, Helper.RemoveInvalidFileNameCharacters(artist.Name));

            // Iterates a copy, so the loop is not broken if the photo list changes while it runs.
            foreach (ArtistPhoto photo in artist.Photos.ToArray())
            {
                string fileName = Path.Combine(artistDirectory, photo.LocalFileName);

                // Read into memory, so the file stays free. A photo not landed yet or still being
                // written is shown when the watcher reports it, or by one retry a second later, as
                // the watcher can miss a photo written just after its artist's folder was made.
                Image image;
                try
                {
                    image = Image.FromStream(new MemoryStream(File.ReadAllBytes(fileName)));
                }
                catch (Exception ex) when (ex is IOException || ex is ArgumentException)
                {
                    // During the retry pass the timer is left stopped. A photo that never loads is
                    // therefore tried once more and then waits for the watcher.
                    if (!retrying)
                        retryTimer.Start();
                    continue;
                }

                PictureBox pictureBox = new PictureBox();
                pictureBox.Image = image;
                pictureBox.Size = new Size(120, 120);
                pictureBox.SizeMode = PictureBoxSizeMode.Zoom;
                photosPanel.Controls.Add(pictureBox);
            }
        }

        // A control with no window yet shows the photos when it gets one.
        void ShowPhotosOnUIThread()
        {
            if (!IsHandleCreated)
                return;

            // BeginInvoke queues the redraw and returns at once, so the thread that raised the
            // event is not held.
            if (InvokeRequired)
                BeginInvoke(new MethodInvoker(ShowPhotos));
            else
                ShowPhotos();
        }

        private void Global_SelectedArtistChanged(object sender, EventArgs e)
        {
            ShowPhotosOnUIThread();
        }

        private void watcher_ArtistPhotoChanged(object sender, ArtistEventArgs e)
        {
            // This is a reference comparison, so only a change for the artist on show causes a
            // redraw.
            if (e.artist == S9PalCommon.Global.SelectedArtist)
                ShowPhotosOnUIThread();
        }

        private void retryTimer_Tick(object sender, EventArgs e)
        {
            // Stopped first, so each arming of the timer gives one tick.
            retryTimer.Stop();
            retrying = true;
            ShowPhotos();
            retrying = false;
        }

        private void crawlButton_Click(object sender, EventArgs e)
        {
            // The button is enabled only while ShowPhotos has an artist to show, so SelectedArtist
            // is set here.
            new LastFMPhotoCrawler(S9PalCommon.Global.SelectedArtist).Start();
        }
    }
}
