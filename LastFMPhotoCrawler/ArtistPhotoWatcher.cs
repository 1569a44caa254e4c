/*
 * Watches the library folder and its artist folders, and raises ArtistPhotoChanged for the artist
 * whose photo folder had a file created, changed or renamed.
 */
using System;
using System.IO;
using S9PalCommon;
using S9PalCommon.ArtistLibrary;

namespace LastFMPhotoCrawler
{
    public class ArtistPhotoWatcher : IDisposable
    {
        private FileSystemWatcher fileSystemWatcher;

        public event ArtistEventHandler ArtistPhotoChanged;

        public ArtistPhotoWatcher()
        {
            string libraryDirectory = Path.GetFullPath(S9PalCommon.Global.ArtistLibrary.LibraryDirectory);
            Directory.CreateDirectory(libraryDirectory);

            fileSystemWatcher = new FileSystemWatcher(libraryDirectory);
            fileSystemWatcher.IncludeSubdirectories = true;
            fileSystemWatcher.Created += fileSystemWatcher_Changed;
            fileSystemWatcher.Changed += fileSystemWatcher_Changed;
            fileSystemWatcher.Renamed += fileSystemWatcher_Changed;
            fileSystemWatcher.EnableRaisingEvents = true;
        }

        public void Dispose()
        {
            fileSystemWatcher.Dispose();
        }

        private void fileSystemWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            // The artist folder is the first part of the path below the library folder.
            string artistDirectory = e.Name.Split(Path.DirectorySeparatorChar)[0];

            foreach (Artist artist in S9PalCommon.Global.ArtistLibrary.Artists.Values)
            {
                if (Helper.RemoveInvalidFileNameCharacters(artist.Name) == artistDirectory)
                {
                    if (ArtistPhotoChanged != null)
                        ArtistPhotoChanged(this, new ArtistEventArgs(artist));
                    return;
                }
            }
        }
    }
}
