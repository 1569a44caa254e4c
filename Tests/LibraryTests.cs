/*
 * Tests the artist library updater over small generated music folders: one test checks what an
 * update records, logs, copies into Library and saves, and the other checks how pausing, resuming
 * and stopping affect the item count and the save.
 */
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using S9PalCommon;
using S9PalCommon.ArtistLibrary;
using Xunit;

[Collection("S9Pal")]
public class LibraryTests
{
    readonly ProgramFixture program;

    public LibraryTests(ProgramFixture program)
    {
        this.program = program;
    }

    /// <summary>
    /// Starts the worker and waits, up to WaitFor's limit, for the given status; it is also used to
    /// start a paused worker again.
    /// </summary>
    static void Run(Worker worker, WorkerStatus until)
    {
        worker.Start();
        ProgramFixture.WaitFor(() => worker.Status == until);
    }

    [Fact]
    public void UpdateReadsTagsImportsAlbumArtSkipsBadFilesDropsMissingArtistsAndSaves()
    {
        Library library = program.EmptyLibrary();
        // Gone has no files in the music folder, so the update must drop it.
        library.Artists.Add("Gone", new Artist("Gone"));
        string music = Path.Combine(program.WorkDirectory, "library-music");
        byte[] embedded = ProgramFixture.Image(ImageFormat.Jpeg);
        // A 16-pixel image, so its bytes and hash differ from the 8-pixel embedded one.
        byte[] cover = ProgramFixture.Image(ImageFormat.Jpeg, 16);
        ProgramFixture.MakeMp3(Path.Combine(music, "Alpha", "First", "01.mp3"), "Alpha", "First", embedded);
        ProgramFixture.MakeMp3(Path.Combine(music, "Beta", "Second", "01.mp3"), "Beta", "Second");
        File.WriteAllBytes(Path.Combine(music, "Beta", "Second", "cover.jpg"), cover);
        // A null artist leaves the file without a performer tag, which the updater logs and skips.
        ProgramFixture.MakeMp3(Path.Combine(music, "untagged.mp3"), null, "Nobody's");
        File.WriteAllBytes(Path.Combine(music, "corrupt.mp3"), new byte[] { 1, 2, 3 });

        Run(new ArtistLibraryUpdater(library, music), WorkerStatus.Finished);

        Assert.Equal(new[] { "Alpha", "Beta" }, library.GetArtistNames());
        Assert.True(program.Logged("No artist name found in file: untagged.mp3"));
        Assert.True(program.Logged("File appears to be corrupt: corrupt.mp3"));
        string coverHash = Helper.GetHashValue(cover);
        // The cover's hash is computed from its bytes, while the embedded art's hash is read back
        // from the library; either one names the copied file AlbumArt-<hash>.jpg under
        // Library/artist/album.
        Assert.Equal(coverHash, library.Artists["Beta"].Albums["Second"].AlbumArt.Single().HashValue);
        Assert.True(File.Exists(Path.Combine("Library", "Beta", "Second", "AlbumArt-" + coverHash + ".jpg")));
        string embeddedHash = library.Artists["Alpha"].Albums["First"].AlbumArt.Single().HashValue;
        Assert.True(File.Exists(Path.Combine("Library", "Alpha", "First", "AlbumArt-" + embeddedHash + ".jpg")));

        Library saved = Helper.DeserializeObject<Library>("artistlibrary.dat");
        Assert.Equal(new[] { "Alpha", "Beta" }, saved.GetArtistNames());
        Assert.Equal(coverHash, saved.Artists["Beta"].Albums["Second"].AlbumArt.Single().HashValue);
    }

    [Fact]
    public void UpdatePausedResumesWhereItStoppedAndAStoppedUpdateEndsEarly()
    {
        Library library = program.EmptyLibrary();
        string music = Path.Combine(program.WorkDirectory, "pause-music");
        foreach (string artist in new[] { "A", "B", "C", "D", "E" })
            ProgramFixture.MakeMp3(Path.Combine(music, artist + ".mp3"), artist, "Album");

        ArtistLibraryUpdater paused = new ArtistLibraryUpdater(library, music);
        paused.ProgressChanged += (sender, e) => { if (paused.CurrentItemNumber == 2) paused.Pause(); };
        Run(paused, WorkerStatus.Paused);
        Assert.Equal(2, paused.CurrentItemNumber);
        // EmptyLibrary deleted the file, so its absence shows a paused update has not saved yet.
        Assert.False(File.Exists("artistlibrary.dat"));
        // Starting the paused worker again carries on from item 2 and ends at item 5, with all
        // five artists.
        Run(paused, WorkerStatus.Finished);
        Assert.Equal(5, paused.CurrentItemNumber);
        Assert.Equal(new[] { "A", "B", "C", "D", "E" }, library.GetArtistNames());

        ArtistLibraryUpdater stopped = new ArtistLibraryUpdater(library, music);
        stopped.ProgressChanged += (sender, e) => { if (stopped.CurrentItemNumber == 3) stopped.Stop(); };
        Run(stopped, WorkerStatus.Stopped);
        // Stopping at item 3 leaves the count at 3, not 5.
        Assert.Equal(3, stopped.CurrentItemNumber);
    }
}
