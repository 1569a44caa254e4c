/*
 * Tests the Last.fm photo crawler and the photo syncer against a local HTTP proxy over a small
 * photo folder and a scripted player mount; Global here is the crawler plug-in's settings holder.
 * xUnit builds a new instance for each test, so the constructor empties the shared library, writes
 * the photos, restarts the proxy, adds three artists and resets the crawler settings. Each test
 * starts a worker, waits for its status, then checks the in-memory library, the files under
 * Library and the saved artistlibrary.dat.
 */
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LastFMPhotoCrawler;
using S9PalCommon;
using S9PalCommon.ArtistLibrary;
using Xunit;
using Global = LastFMPhotoCrawler.Global;

[Collection("S9Pal")]
public class CrawlerTests
{
    readonly ProgramFixture program;
    readonly Library library;

    /// <summary>Last.fm knows Alpha (a1 to a4, a3 a png) and Beta (b1); Gamma is only in the library.</summary>
    public CrawlerTests(ProgramFixture program)
    {
        this.program = program;
        library = program.EmptyLibrary();
        string photos = Path.Combine(program.WorkDirectory, "lastfm");
        Directory.CreateDirectory(Path.Combine(photos, "Alpha"));
        Directory.CreateDirectory(Path.Combine(photos, "Beta"));
        foreach (string id in new[] { "a1", "a2", "a4" })
            File.WriteAllBytes(Path.Combine(photos, "Alpha", id + ".jpg"), ProgramFixture.Image(ImageFormat.Jpeg));
        File.WriteAllBytes(Path.Combine(photos, "Alpha", "a3.png"), ProgramFixture.Image(ImageFormat.Png));
        File.WriteAllBytes(Path.Combine(photos, "Beta", "b1.jpg"), ProgramFixture.Image(ImageFormat.Jpeg));
        program.StartLastFM(photos);
        // The pause test expects item 2 to be Beta, the second of these.
        foreach (string artist in new[] { "Alpha", "Beta", "Gamma" })
            library.Artists.Add(artist, new Artist(artist));
        // Cleared so each test's first crawl starts at the first artist, whatever the pause test
        // left behind.
        Global.Settings.ResumeArtist = null;
        Global.Settings.PhotosToDownloadPerPass = 10;
        // With a maximum of 3, Alpha ends with a1, a2 and a3 in the first test: a1 is already
        // there, a2 and a3 fill it up, and a4 is left out.
        Global.Settings.MaxPhotosPerArtist = 3;
        Global.Settings.HTTPSleepTime = 0;
    }

    static string[] PhotoIDs(Artist artist)
    {
        return artist.Photos.Select(p => p.SourceFileID).ToArray();
    }

    static bool IsJpeg(string fileName)
    {
        // Judges by content, not by extension: the file must exist and start with the two given
        // bytes, which is how a3, served as a PNG, is checked to have been converted.
        return File.Exists(fileName) && File.ReadAllBytes(fileName).Take(2).SequenceEqual(new byte[] { 0xFF, 0xD8 });
    }

    [Fact]
    public void CrawlRecordsNewPhotosUpToTheMaximumConvertsPngAndPassesOverUnknownArtists()
    {
        library.Artists["Alpha"].Photos.Add(new ArtistPhoto { SourceFileID = "a1", LocalFileName = "a1.jpg" });
        LastFMPhotoCrawler.LastFMPhotoCrawler crawler = new LastFMPhotoCrawler.LastFMPhotoCrawler();
        crawler.Start();
        ProgramFixture.WaitFor(() => crawler.Status == WorkerStatus.Finished);

        // a1 appears once, so an ID already in the library is not added again.
        Assert.Equal(new[] { "a1", "a2", "a3" }, PhotoIDs(library.Artists["Alpha"]));
        Assert.Equal(new[] { "b1" }, PhotoIDs(library.Artists["Beta"]));
        Assert.Empty(library.Artists["Gamma"].Photos);
        Assert.True(program.Logged("Could not locate Last.fm page for artist \"Gamma\"."));
        // Waited for rather than asserted, as the files may land after the crawler reports
        // Finished.
        ProgramFixture.WaitFor(() => IsJpeg(Path.Combine("Library", "Alpha", "a3.jpg")) && IsJpeg(Path.Combine("Library", "Beta", "b1.jpg")));
        Assert.Equal(new[] { "a1", "a2", "a3" }, PhotoIDs(Helper.DeserializeObject<Library>("artistlibrary.dat").Artists["Alpha"]));
    }

    [Fact]
    public void PausedCrawlSavesTheResumeArtistAndTheNextStartResumesThere()
    {
        LastFMPhotoCrawler.LastFMPhotoCrawler paused = new LastFMPhotoCrawler.LastFMPhotoCrawler();
        // Pausing from inside the progress handler when item 2 is reported stops the pass at Beta.
        paused.ProgressChanged += (sender, e) => { if (paused.CurrentItemNumber == 2) paused.Pause(); };
        paused.Start();
        ProgramFixture.WaitFor(() => paused.Status == WorkerStatus.Paused);

        Assert.Equal("Beta", Global.Settings.ResumeArtist.Name);
        // ResumeArtist must be set in memory and also written to the crawler's settings file in
        // the Settings folder.
        Assert.Equal("Beta", Helper.DeserializeObject<LastFMPhotoCrawlerSettings>(S9PalCommon.Global.SettingsDirectoryPath + "LastFMPhotoCrawlerSettings.dat").ResumeArtist.Name);

        // Runs one pass to Finished and returns the CurrentItemName seen at its first progress
        // event, which is where the pass began.
        string FirstArtistOfAPass()
        {
            LastFMPhotoCrawler.LastFMPhotoCrawler crawler = new LastFMPhotoCrawler.LastFMPhotoCrawler();
            string firstArtist = null;
            crawler.ProgressChanged += (sender, e) => { if (firstArtist == null) firstArtist = crawler.CurrentItemName; };
            crawler.Start();
            ProgramFixture.WaitFor(() => crawler.Status == WorkerStatus.Finished);
            return firstArtist;
        }
        Assert.Equal("Beta", FirstArtistOfAPass());
        // The resumed pass ran to its end, so the next one starts at the first artist again.
        Assert.Equal("Alpha", FirstArtistOfAPass());
    }

    [Fact]
    public void ArtistPhotosTabCrawlsTheSelectedArtistAndShowsItsPhotosAsTheyLand()
    {
        TabPage tab = ProgramFixture.Find<TabControl>(program.Form, "mainTabControl").TabPages[0];
        FlowLayoutPanel photos = ProgramFixture.Find<FlowLayoutPanel>(tab, "photosPanel");
        // Set through OnUI so the SelectedArtistChanged handlers, which update the tab's label,
        // run on the form's thread.
        program.OnUI(() => S9PalCommon.Global.SelectedArtist = library.Artists["Beta"]);
        Assert.Equal("Beta", ProgramFixture.Find<Label>(tab, "artistNameLabel").Text);

        program.OnUI(() => ProgramFixture.Find<Button>(tab, "crawlButton").PerformClick());
        ProgramFixture.WaitFor(() => photos.Controls.Count == 1);
        Assert.Equal(new[] { "b1" }, PhotoIDs(library.Artists["Beta"]));
        // EmptyLibrary deleted this file, so its existence shows the crawl saved the library.
        ProgramFixture.WaitFor(() => File.Exists("artistlibrary.dat"));
        Assert.Equal(new[] { "b1" }, PhotoIDs(Helper.DeserializeObject<Library>("artistlibrary.dat").Artists["Beta"]));

        // A photo page that is gone by the time it is read is passed over.
        LastFMPhotoCrawler.LastFMPhotoCrawler crawler = new LastFMPhotoCrawler.LastFMPhotoCrawler(library.Artists["Alpha"]);
        // Runs at every progress event; File.Delete does nothing when the file is already gone, so
        // only the first call has an effect.
        crawler.ProgressChanged += (sender, e) => File.Delete(Path.Combine(program.WorkDirectory, "lastfm", "Alpha", "a1.jpg"));
        crawler.Start();
        ProgramFixture.WaitFor(() => crawler.Status == WorkerStatus.Finished);
        // a1 is removed before it can be read and is passed over without stopping the crawl,
        // leaving a2 and a3.
        Assert.Equal(new[] { "a2", "a3" }, PhotoIDs(library.Artists["Alpha"]));
    }

    [Fact]
    public void SyncerCopiesMarkedPhotosToThePlayerAndStopsWhenThePlayerIsTakenAway()
    {
        string mountPoint = Path.Combine(program.WorkDirectory, "player");
        ArtistPhoto marked = new ArtistPhoto { SourceFileID = "b1", LocalFileName = "b1.jpg" };
        // SyncPhoto false marks b2 as a photo the syncer must leave off the player.
        ArtistPhoto unmarked = new ArtistPhoto { SourceFileID = "b2", LocalFileName = "b2.jpg", SyncPhoto = false };
        library.Artists["Beta"].Photos.AddRange(new[] { marked, unmarked });
        Directory.CreateDirectory(Path.Combine("Library", "Beta"));
        File.WriteAllBytes(Path.Combine("Library", "Beta", "b1.jpg"), ProgramFixture.Image(ImageFormat.Jpeg));
        File.WriteAllBytes(Path.Combine("Library", "Beta", "b2.jpg"), ProgramFixture.Image(ImageFormat.Jpeg));
        // The finally block disconnects the player even when an assertion fails, so later tests do
        // not see it mounted.
        ProgramFixture.Player("connect \"" + mountPoint + "\"");
        try
        {
            Syncer.UpdateDrive();
            Assert.Equal(mountPoint, Syncer.Drive.RootDirectory.FullName);
            ArtistPhotoSyncer syncer = new ArtistPhotoSyncer();
            syncer.Start();
            ProgramFixture.WaitFor(() => syncer.Status == WorkerStatus.Finished);

            Assert.True(File.Exists(Path.Combine(mountPoint, marked.DeviceFileName)));
            // Copying a marked photo clears its NeedsToBeUpdated flag; the unmarked one keeps its
            // flag and is not copied.
            Assert.False(marked.NeedsToBeUpdated);
            Assert.True(unmarked.NeedsToBeUpdated);
            Assert.False(File.Exists(Path.Combine(mountPoint, "Photos", "Beta", "b2.jpg")));

            // A player that takes no writes shows the error and stops the syncer, and S9Pal goes on.
            marked.NeedsToBeUpdated = true;
            // Remounting read-only makes the next copy fail; CloseMessageBox waits for the error
            // box and closes it, after which the syncer must end as Stopped.
            Process.Start("mount", "-o remount,ro \"" + mountPoint + "\"").WaitForExit();
            ArtistPhotoSyncer failing = new ArtistPhotoSyncer();
            failing.Start();
            program.CloseMessageBox();
            ProgramFixture.WaitFor(() => failing.Status == WorkerStatus.Stopped);
        }
        finally
        {
            ProgramFixture.Player("disconnect \"" + mountPoint + "\"");
        }

        // With the player disconnected, a new syncer stops without copying: Drive is null and the
        // flag stays set.
        marked.NeedsToBeUpdated = true;
        ArtistPhotoSyncer orphaned = new ArtistPhotoSyncer();
        orphaned.Start();
        ProgramFixture.WaitFor(() => orphaned.Status == WorkerStatus.Stopped);
        Assert.Null(Syncer.Drive);
        Assert.True(marked.NeedsToBeUpdated);
    }
}
