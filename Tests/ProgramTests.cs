/*
 * Drives the running S9Pal main form through the shared fixture: the tabs and jobs at start-up,
 * updating the library, the plug-ins and settings dialogs, errors for a missing player or folder,
 * the job manager's paging and buttons, and the window size kept across a restart. Actions on
 * forms go through OnUI, which uses Invoke, or through BeginInvoke; Global here is S9Pal.Global,
 * the application settings, not S9PalCommon.Global.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using S9Pal;
using S9PalCommon;
using Xunit;
using Global = S9Pal.Global;

[Collection("S9Pal")]
public class ProgramTests
{
    readonly ProgramFixture program;

    public ProgramTests(ProgramFixture program)
    {
        this.program = program;
    }

    /// <summary>Runs until stopped; pauses when asked to.</summary>
    class WaitingWorker : Worker
    {
        /// <summary>
        /// Set when OnStart begins, so a test can Join this thread after a pause before starting
        /// the worker again.
        /// </summary>
        public Thread WorkThread;

        protected override void OnStart()
        {
            WorkThread = Thread.CurrentThread;
            while (Status == WorkerStatus.Active)
                Thread.Sleep(10);
            // Pausing ends as Paused; any other status that is not Active, such as a stop request,
            // ends as Stopped.
            Status = (Status == WorkerStatus.Pausing) ? WorkerStatus.Paused : WorkerStatus.Stopped;
        }
    }

    [Fact]
    public void StartShowsThePluginTabAndTheCrawlerJob()
    {
        Assert.Equal(new[] { "Artist Photos" }, program.StartTabs);
        Assert.Equal(new[] { "Last.fm Photo Crawler" }, program.StartJobs);
        // The photos tab's component is enabled at start-up; after reading StartJobs the fixture
        // disables only the crawler job.
        Assert.True(Global.Settings.PluginComponentEnabled["LastFMPhotoCrawler.ArtistPhotosControl"]);
    }

    [Fact]
    public void UpdateLibraryOverCustomFolderFillsTheArtistListAndSelectionSetsSelectedArtist()
    {
        program.EmptyLibrary();
        string music = Path.Combine(program.WorkDirectory, "update-music");
        ProgramFixture.MakeMp3(Path.Combine(music, "b.mp3"), "Beta", "Second");
        ProgramFixture.MakeMp3(Path.Combine(music, "a.mp3"), "Alpha", "First");
        // Pulling from the device is turned off, so the update reads the custom folder.
        Global.Settings.PullLibraryFromDevice = false;
        Global.Settings.CustomLibraryDirectory = new DirectoryInfo(music);
        ListBox artists = ProgramFixture.Find<ListBox>(program.Form, "artistListBox");

        program.OnUI(() => ProgramFixture.Find<Button>(program.Form, "updateLibraryButton").PerformClick());
        ProgramFixture.WaitFor(() => artists.Items.Count == 2);
        program.OnUI(() => artists.SelectedItem = "Beta");

        Assert.Equal(new object[] { "Alpha", "Beta" }, artists.Items.Cast<object>());
        // Selecting a name in the list must set SelectedArtist to the very Artist object held by
        // the library.
        Assert.Same(S9PalCommon.Global.ArtistLibrary.Artists["Beta"], S9PalCommon.Global.SelectedArtist);

        // A cover that can't be read fails the update: the error is shown, the job stops and S9Pal goes on.
        Process.Start("ln", "-s missing.jpg \"" + Path.Combine(music, "cover.jpg") + "\"").WaitForExit();
        program.OnUI(() => ProgramFixture.Find<Button>(program.Form, "updateLibraryButton").PerformClick());
        Assert.Contains("cover.jpg", program.CloseMessageBox());
        // The test takes the last job viewer in the job manager as this update's viewer.
        Worker updater = ProgramFixture.Find<JobManagerControl>(program.Form, "jobManagerControl").Controls.OfType<JobViewerControl>().Last().Worker;
        ProgramFixture.WaitFor(() => updater.Status == WorkerStatus.Stopped);
    }

    [Fact]
    public void PluginsDialogOkSavesUntickedPartAndReloadsWithoutItWhileCancelKeepsIt()
    {
        TabControl tabs = ProgramFixture.Find<TabControl>(program.Form, "mainTabControl");
        string key = "LastFMPhotoCrawler.ArtistPhotosControl";
        // Cancel runs first, so the component is still enabled when the OK pass unticks it again.
        foreach (string button in new[] { "cancelButton", "okButton" })
        {
            program.OnUI(() =>
            {
                PluginsForm plugins = new PluginsForm();
                plugins.Show(program.Form);
                TreeView tree = ProgramFixture.Find<TreeView>(plugins, "pluginTreeView");
                TreeNode root = tree.Nodes[0];
                // The root must list Main Controls, Workers and Syncers in that order; the photos
                // tab's component is the first node under Main Controls.
                Assert.Equal(new[] { "Main Controls", "Workers", "Syncers" }, root.Nodes.Cast<TreeNode>().Select(n => n.Text));
                TreeNode photos = root.Nodes[0].Nodes[0];
                Assert.True(photos.Checked);
                tree.SelectedNode = photos;
                Assert.Contains("Last.fm Photo Crawler", ProgramFixture.Find<Label>(plugins, "pluginInfoLabel").Text);
                Assert.Contains("Written by Alex Sample.", ProgramFixture.Find<Label>(plugins, "pluginInfoLabel").Text);
                photos.Checked = false;
                ProgramFixture.Find<Button>(plugins, button).PerformClick();
            });
            // Cancel keeps the component enabled and its tab shown; OK saves it as disabled and
            // the plug-ins reload without the tab.
            Assert.Equal(button == "cancelButton", Global.Settings.PluginComponentEnabled[key]);
            Assert.Equal(button == "cancelButton" ? 1 : 0, tabs.TabPages.Count);
        }

        Global.Settings.PluginComponentEnabled[key] = true;
        // Re-enabling and reloading puts the one tab back for the tests that follow.
        program.OnUI(() => { program.Form.PurgePlugins(); program.Form.LoadPlugins(); });
        Assert.Single(tabs.TabPages);
    }

    [Fact]
    public void SettingsDialogKeepsAnInvalidCustomFolderOutAndSavesValidSettings()
    {
        DirectoryInfo oldFolder = new DirectoryInfo(program.WorkDirectory);
        Global.Settings.CustomLibraryDirectory = oldFolder;
        SettingsForm settings = null;
        program.OnUI(() =>
        {
            settings = new SettingsForm();
            settings.Show(program.Form);
            Assert.Equal(new[] { "General", "Last.fm Photo Crawler" }, ProgramFixture.Find<TabControl>(settings, "settingsTabControl").TabPages.Cast<TabPage>().Select(t => t.Text));
            ProgramFixture.Find<CheckBox>(settings, "pullLibraryFromDeviceCheckBox").Checked = false;
            ProgramFixture.Find<TextBox>(settings, "customLibraryPathTextBox").Text = "";
            // The last NumericUpDown on the crawler's settings control sets JPEGConversionQuality,
            // as the final asserts check.
            ProgramFixture.Find<Control>(settings, "LastFMPhotoCrawlerSettingsControl").Controls.OfType<NumericUpDown>().Last().Value = 42;
        });

        // BeginInvoke, not Invoke: OK opens a modal message box, and the test thread must stay
        // free to close it.
        program.Form.BeginInvoke(new MethodInvoker(() => ProgramFixture.Find<Button>(settings, "okButton").PerformClick()));
        Assert.Equal("Invalid custom library directory. Please enter a valid directory.", program.CloseMessageBox());
        // The rejected folder must not reach the settings: the same DirectoryInfo object is still
        // there.
        Assert.Same(oldFolder, Global.Settings.CustomLibraryDirectory);

        program.OnUI(() =>
        {
            // The dialog stayed open after the rejected OK; a valid folder lets the next OK apply,
            // save and close it.
            Assert.True(settings.Visible);
            ProgramFixture.Find<TextBox>(settings, "customLibraryPathTextBox").Text = "/tmp";
            ProgramFixture.Find<Button>(settings, "okButton").PerformClick();
            Assert.False(settings.Visible);
        });
        Assert.Equal("/tmp", Global.Settings.CustomLibraryDirectory.FullName);
        // Both the application settings file and the crawler settings file must have been written.
        Assert.False(Helper.DeserializeObject<ApplicationSettings>(S9PalCommon.Global.SettingsDirectoryPath + "ApplicationSettings.dat").PullLibraryFromDevice);
        Assert.Equal(42, LastFMPhotoCrawler.Global.Settings.JPEGConversionQuality);
        Assert.Equal(42, Helper.DeserializeObject<LastFMPhotoCrawler.LastFMPhotoCrawlerSettings>(S9PalCommon.Global.SettingsDirectoryPath + "LastFMPhotoCrawlerSettings.dat").JPEGConversionQuality);
    }

    [Fact]
    public void UpdateLibraryAndSyncWithoutPlayerOrFolderSaySoAndStartNothing()
    {
        int jobsAdded = 0;
        // Counts every job viewer added to the job manager; it must stay at 0, as none of these
        // clicks may start a job.
        ProgramFixture.Find<JobManagerControl>(program.Form, "jobManagerControl").ControlAdded += (sender, e) => jobsAdded++;
        Action<string> click = name => program.Form.BeginInvoke(new MethodInvoker(() => ProgramFixture.Find<Button>(program.Form, name).PerformClick()));

        Global.Settings.PullLibraryFromDevice = true;
        click("updateLibraryButton");
        Assert.Equal("The player is not connected.", program.CloseMessageBox());
        click("syncButton");
        Assert.Equal("The player is not connected.", program.CloseMessageBox());
        // The failed player check also updates the device status label.
        Assert.Equal("Player not connected", ProgramFixture.Find<Label>(program.Form, "deviceStatusLabel").Text);

        Global.Settings.PullLibraryFromDevice = false;
        Global.Settings.CustomLibraryDirectory = null;
        click("updateLibraryButton");
        Assert.Equal("No custom library folder is chosen. Choose one in Settings.", program.CloseMessageBox());
        Assert.Equal(0, jobsAdded);
    }

    [Fact]
    public void JobManagerPagesRoundPausesResumesAndRemovesAStoppingJob()
    {
        JobManagerControl jobManager = null;
        WaitingWorker[] workers = { new WaitingWorker(), new WaitingWorker(), new WaitingWorker() };
        program.OnUI(() =>
        {
            jobManager = new JobManagerControl();
            program.Form.Controls.Add(jobManager);
            foreach (WaitingWorker worker in workers)
            {
                jobManager.AddJob(new JobViewerControl(worker));
                worker.Start();
            }
        });
        Label jobsLabel = ProgramFixture.Find<Label>(jobManager, "jobsLabel");
        Action<string> click = name => program.OnUI(() => ProgramFixture.Click(ProgramFixture.Find<PictureBox>(jobManager, name)));

        // The newest job is shown first, and paging wraps at both ends: next from 3 goes to 1, and
        // previous from 1 goes back to 3.
        Assert.Equal("Job 3 of 3", jobsLabel.Text);
        click("nextPictureBox");
        Assert.Equal("Job 1 of 3", jobsLabel.Text);
        click("previousPictureBox");
        Assert.Equal("Job 3 of 3", jobsLabel.Text);

        // Pause and resume act on the shown job, workers[2].
        click("pauseResumePictureBox");
        ProgramFixture.WaitFor(() => workers[2].Status == WorkerStatus.Paused);
        // Worker.Start while the paused thread still runs would have that thread mark it Finished.
        workers[2].WorkThread.Join();
        click("pauseResumePictureBox");
        Assert.Equal(WorkerStatus.Active, workers[2].Status);

        // Stopping removes the job once it has stopped, and the shown position becomes 2 of 2.
        click("stopPictureBox");
        ProgramFixture.WaitFor(() => jobManager.JobCount == 2);
        Assert.Equal("Job 2 of 2", jobsLabel.Text);
        ProgramFixture.WaitFor(() => workers[2].Status == WorkerStatus.Stopped);

        // A job before the shown one goes: stop job 1, then page to job 2 before it is removed.
        WaitingWorker added = new WaitingWorker();
        program.OnUI(() => { jobManager.AddJob(new JobViewerControl(added)); added.Start(); });
        click("nextPictureBox");
        // Both clicks run in one UI call, so the page moves to job 2 before the stopped job 1 is
        // removed; after removal job 2 becomes job 1 of 2 and is the only visible viewer.
        program.OnUI(() =>
        {
            ProgramFixture.Click(ProgramFixture.Find<PictureBox>(jobManager, "stopPictureBox"));
            ProgramFixture.Click(ProgramFixture.Find<PictureBox>(jobManager, "nextPictureBox"));
        });
        ProgramFixture.WaitFor(() => jobManager.JobCount == 2);
        Assert.Equal("Job 1 of 2", jobsLabel.Text);
        Assert.Equal(new[] { true, false }, jobManager.Controls.OfType<JobViewerControl>().Select(j => j.Visible));
        // Removes the test's job manager and stops the remaining workers, whose loops would
        // otherwise keep running.
        program.OnUI(() => program.Form.Controls.Remove(jobManager));
        workers[1].Stop();
        added.Stop();
    }

    [Fact]
    public void WindowSizeAndStateStoredOnCloseComeBackAtTheNextStart()
    {
        program.OnUI(() =>
        {
            program.Form.WindowState = FormWindowState.Normal;
            program.Form.Size = new System.Drawing.Size(700, 520);
            program.Form.Close();
        });
        ProgramFixture.WaitFor(() => program.Form == null);
        // Clears the private static settings field by reflection, so the next Global.Settings read
        // cannot return the cached object.
        typeof(Global).GetField("settings", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

        Assert.Equal(new System.Drawing.Size(700, 520), Global.Settings.WindowSize);
        Assert.Equal(FormWindowState.Normal, Global.Settings.WindowState);
        // The new MainForm must open at the stored 700×520.
        program.Restart();
        Assert.Equal(new System.Drawing.Size(700, 520), program.Form.Size);
    }
}
