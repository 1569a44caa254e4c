/*
 * Copies each library photo that is marked for sync and needs it to the player, into a folder for
 * its artist under Photos, records the copy's place on the player in DeviceFileName and marks the
 * photo as done. A photo whose file has not landed yet is left for the next sync.
 */
using System.Collections.Generic;
using System.IO;
using S9PalCommon;
using S9PalCommon.ArtistLibrary;

namespace LastFMPhotoCrawler
{
    public class ArtistPhotoSyncer : Syncer
    {
        const string c_devicePhotosDirectory = "Photos";

        public ArtistPhotoSyncer()
        {
            Name = "Artist Photo Syncer";
            ItemCategory = "Photo";
        }

        protected override void OnStart()
        {
            List<KeyValuePair<Artist, ArtistPhoto>> photosToSync = new List<KeyValuePair<Artist, ArtistPhoto>>();

            foreach (Artist artist in S9PalCommon.Global.ArtistLibrary.Artists.Values)
            {
                foreach (ArtistPhoto photo in artist.Photos.ToArray())
                {
                    if (photo.SyncPhoto && photo.NeedsToBeUpdated)
                        photosToSync.Add(new KeyValuePair<Artist, ArtistPhoto>(artist, photo));
                }
            }

            ItemCount = photosToSync.Count;

            for (int i = 0; i < photosToSync.Count; i++)
            {
                if (Status == WorkerStatus.Stopping)
                {
                    Status = WorkerStatus.Stopped;
                    break;
                }
                else if (Status == WorkerStatus.Pausing)
                {
                    Status = WorkerStatus.Paused;
                    break;
                }

                ArtistPhoto photo = photosToSync[i].Value;
                string artistDirectory = Helper.RemoveInvalidFileNameCharacters(photosToSync[i].Key.Name);
                string localFileName = Path.Combine(S9PalCommon.Global.ArtistLibrary.LibraryDirectory, artistDirectory, photo.LocalFileName);
                string deviceFileName = Path.Combine(c_devicePhotosDirectory, artistDirectory, photo.LocalFileName);

                CurrentItemName = photosToSync[i].Key.Name + " - " + photo.LocalFileName;
                CurrentItemNumber = i + 1;

                if (!File.Exists(localFileName))
                    continue;

                // A player taken away leaves no root folder; Syncer then stops this syncer.
                if (!Directory.Exists(Drive.RootDirectory.FullName))
                    throw new DirectoryNotFoundException("Could not find the player at " + Drive.RootDirectory.FullName);

                Directory.CreateDirectory(Path.Combine(Drive.RootDirectory.FullName, c_devicePhotosDirectory, artistDirectory));
                File.Copy(localFileName, Path.Combine(Drive.RootDirectory.FullName, deviceFileName), true);
                photo.DeviceFileName = deviceFileName;
                photo.NeedsToBeUpdated = false;
            }

            S9PalCommon.Global.ArtistLibrary.SaveLibrary();
        }
    }
}
