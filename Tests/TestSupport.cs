/*
 * Sets up the one running S9Pal that every test class in the S9Pal collection shares: xUnit builds
 * ProgramFixture once for the collection. It prepares a temporary working folder, copies the built
 * plug-in into Plugins, runs the program on its own STA thread and keeps its log in memory.
 * Helpers find controls by name, act on the form's thread, poll for conditions, close message
 * boxes and build the MP3s, images, photo proxy and player mounts the tests use.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using log4net.Appender;
using S9Pal;
using S9PalCommon.ArtistLibrary;
using Xunit;

[CollectionDefinition("S9Pal")]
public class S9PalCollection : ICollectionFixture<ProgramFixture> { }

/// <summary>
/// Runs the tests in a folder of their own, with the built plug-in in the Plugins folder, and starts
/// S9Pal.exe's Main once, as the program starts; its main form is then used through Invoke.
/// </summary>
public sealed class ProgramFixture : IDisposable
{
    public static readonly string RepositoryDirectory = FindRepositoryDirectory();
    /// <summary>
    /// A new GUID in N format, 32 hex digits with no dashes, gives each run its own folder.
    /// </summary>
    public readonly string WorkDirectory = Path.Combine(Path.GetTempPath(), "s9pal-tests-" + Guid.NewGuid().ToString("N"));
    public readonly MemoryAppender Log = new MemoryAppender();
    public string[] StartTabs, StartJobs;
    Process lastFM;

    public ProgramFixture()
    {
        Directory.CreateDirectory(WorkDirectory);
        // From here on, relative paths such as Library and artistlibrary.dat, used by the program
        // and the tests, resolve inside this folder.
        Environment.CurrentDirectory = WorkDirectory;
        // The Settings and Plugins folders sit under the test binaries' base directory, not the
        // work folder; deleting Settings makes the program start without any files from it.
        if (Directory.Exists(S9PalCommon.Global.SettingsDirectoryPath))
            Directory.Delete(S9PalCommon.Global.SettingsDirectoryPath, true);
        Directory.CreateDirectory(S9PalCommon.Global.PluginsDirectoryPath);
        File.Copy(typeof(LastFMPhotoCrawler.Plugin).Assembly.Location, S9PalCommon.Global.PluginsDirectoryPath + "LastFMPhotoCrawler.dll", true);

        // ExecuteAssembly runs the program's entry point on the new thread, and Start returns once
        // its main form exists.
        Start(() => AppDomain.CurrentDomain.ExecuteAssembly(typeof(MainForm).Assembly.Location));
        // Log then receives the events logged after this point, which Logged searches.
        log4net.Config.BasicConfigurator.Configure(Log);
        Form.Invoke(new MethodInvoker(() =>
        {
            StartTabs = Find<TabControl>(Form, "mainTabControl").TabPages.Cast<TabPage>().Select(t => t.Text).ToArray();
            StartJobs = Find<JobManagerControl>(Form, "jobManagerControl").Controls.OfType<JobViewerControl>().Select(j => j.Worker.Name).ToArray();
        }));
        // Later plug-in reloads start no whole-library crawl of their own, which would race the tests.
        S9Pal.Global.Settings.PluginComponentEnabled["LastFMPhotoCrawler.LastFMPhotoCrawler"] = false;
    }

    public MainForm Form
    {
        get { return Application.OpenForms.OfType<MainForm>().FirstOrDefault(); }
    }

    /// <summary>Starts the program again after its main form was closed.</summary>
    public void Restart()
    {
        Start(() => Application.Run(new MainForm()));
    }

    void Start(ThreadStart main)
    {
        Thread thread = new Thread(main);
        // Windows Forms needs a single-threaded apartment, and a background thread does not keep
        // the test process alive.
        thread.SetApartmentState(ApartmentState.STA);
        thread.IsBackground = true;
        thread.Start();
        // InvokeRequired is true from this thread only once the form's handle exists, so Invoke is
        // usable when this returns.
        WaitFor(() => Form != null && Form.InvokeRequired);
    }

    public void OnUI(Action action)
    {
        Form.Invoke(action);
    }

    public static T Find<T>(Control parent, string name) where T : Control
    {
        // Searches all descendants and takes the first match; a missing name throws from First,
        // and a wrong type throws from the cast.
        return (T)parent.Controls.Find(name, true).First();
    }

    public static void Click(Control control)
    {
        // Invokes the protected OnClick by reflection, for controls such as PictureBox that have
        // no PerformClick.
        typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
    }

    /// <summary>Waits for a message box, closes it and returns its text.</summary>
    public string CloseMessageBox()
    {
        Form messageBox = null;
        // Finds the box by its form type's name and reads its private text field by reflection, as
        // neither is public.
        WaitFor(() => (messageBox = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm")) != null);
        string text = (string)messageBox.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(messageBox);
        OnUI(() => messageBox.Close());
        return text;
    }

    public static void WaitFor(Func<bool> condition, [CallerLineNumber] int line = 0)
    {
        // Up to 300 polls 100 ms apart, about 30 seconds; the final check asserts with the
        // caller's line in the message.
        for (int i = 0; i < 300 && !condition(); i++)
            Thread.Sleep(100);
        Assert.True(condition(), "Waited in vain at line " + line);
    }

    public bool Logged(string message)
    {
        return Log.GetEvents().Any(e => e.RenderedMessage.Contains(message));
    }

    /// <summary>A fresh, empty artist library folder for one test.</summary>
    public Library EmptyLibrary()
    {
        // Clears the shared library object rather than replacing it, so the program and the
        // plug-in keep using the same instance.
        S9PalCommon.Global.ArtistLibrary.Artists.Clear();
        // The folder itself stays, as the plug-in's watcher watches it.
        foreach (string directory in Directory.GetDirectories("Library"))
            Directory.Delete(directory, true);
        File.Delete("artistlibrary.dat");
        return S9PalCommon.Global.ArtistLibrary;
    }

    /// <summary>Starts the Last.fm stand-in on a free port over PHOTOS_DIR and routes web requests through it.</summary>
    public void StartLastFM(string photosDirectory)
    {
        StopLastFM();
        // Port 0 lets the proxy pick a free port, which it reports on its first line of output.
        lastFM = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(RepositoryDirectory, "stubs", "lastfm_proxy.py") + "\" \"" + photosDirectory + "\" --port 0 --per-page 2")
        {
            UseShellExecute = false,
            RedirectStandardOutput = true
        });
        // The port is the last space-separated word of that line: a line ending in " 8123" gives
        // "8123".
        string port = lastFM.StandardOutput.ReadLine().Split(' ').Last();
        // Every WebRequest that has no proxy of its own now goes through the local proxy.
        WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
    }

    void StopLastFM()
    {
        if (lastFM != null && !lastFM.HasExited)
            lastFM.Kill();
    }

    public static void Player(string arguments)
    {
        Process player = Process.Start(new ProcessStartInfo("bash", "\"" + Path.Combine(RepositoryDirectory, "stubs", "player.sh") + "\" " + arguments) { UseShellExecute = false });
        player.WaitForExit();
        Assert.Equal(0, player.ExitCode);
    }

    /// <summary>Writes an MP3 of a few silent frames and tags it.</summary>
    public static void MakeMp3(string path, string artist, string album, byte[] picture = null)
    {
        // Ten blocks of 417 bytes, each starting with the same four fixed bytes, the rest zero.
        byte[] frames = new byte[417 * 10];
        for (int i = 0; i < frames.Length; i += 417)
        {
            frames[i] = 0xFF;
            frames[i + 1] = 0xFB;
            frames[i + 2] = 0x90;
            frames[i + 3] = 0x64;
        }
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllBytes(path, frames);

        TagLib.File file = TagLib.File.Create(path);
        // With a null artist no performer tag is written, which the library tests use to make an
        // untagged file.
        if (artist != null)
            file.Tag.Performers = new[] { artist };
        file.Tag.Album = album;
        if (picture != null)
            file.Tag.Pictures = new TagLib.IPicture[] { new TagLib.Picture(new TagLib.ByteVector(picture)) };
        file.Save();
    }

    /// <summary>
    /// Encodes a blank size×size bitmap in the given format; different sizes give different bytes.
    /// </summary>
    public static byte[] Image(System.Drawing.Imaging.ImageFormat format, int size = 8)
    {
        using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(size, size))
        using (MemoryStream stream = new MemoryStream())
        {
            bitmap.Save(stream, format);
            return stream.ToArray();
        }
    }

    static string FindRepositoryDirectory()
    {
        string directory = AppDomain.CurrentDomain.BaseDirectory;
        // Climbs from the base directory to the first folder that holds a stubs folder, where the
        // proxy and player scripts are.
        while (!Directory.Exists(Path.Combine(directory, "stubs")))
            directory = Path.GetDirectoryName(directory);
        return directory;
    }

    public void Dispose()
    {
        // Kills the proxy if it is still running when the collection ends.
        StopLastFM();
    }
}
