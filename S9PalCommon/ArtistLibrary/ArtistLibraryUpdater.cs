/*
 * Scans a folder tree for audio files, reads each file's tags with TagLib, and adds missing
 * artists and albums to the library's artist list, copying embedded and folder images into
 * per-album files named by MD5 hash. OnStart runs on the Worker thread and checks Status before
 * each file, so Pause and Stop take effect between files; a pause stores the index to resume from.
 * When the loop runs to its end, artists not seen in any tag are removed, and the library is saved
 * only if Status is still Active.
 */
using System;
using TagLib;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using log4net;
using System.Drawing;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;

namespace S9PalCommon.ArtistLibrary
{
	public class ArtistLibraryUpdater : Worker
	{
		/// <summary>
		/// Patterns overlap: a cover*.jpg file also matches *.jpg and is listed twice; the hash
		/// check in DoesAlbumArtExist keeps it from being added twice.
		/// </summary>
		const string c_albumArtFileNames = "cover*.jpg; cover*.jpeg; folder*.jpg; folder*.jpeg; *.jpg";
		const string c_audioFileTypes = "*.mp3; *.flac; *.wma; *.ogg; *.ape";

		/// <summary>
		/// Holds the same list object as the library's Artists, so changes here change the library
		/// directly.
		/// </summary>
		SortedList<string, Artist> artists = new SortedList<string, Artist>();
		/// <summary>
		/// Artists seen in tags during this run; being a field, it survives a pause and resume.
		/// </summary>
		SortedList<string, Artist> artistsFound = new SortedList<string,Artist>();

		string path;

		/// <summary>
		/// Index of the first file to process; set when pausing, so the next Start lists the files
		/// again and continues from here.
		/// </summary>
		int startResumeIndex;

		public ArtistLibraryUpdater(Library artistLibrary, string path)
		{
			this.artists = artistLibrary.Artists;
			this.path = path;
			Name = "Artist Library Updater";
			ItemCategory = "File";
		}

		protected override void OnStart()
		{
			string[] files;
			TagLib.File tfile = null;
			Tag tag = null;
			string strArtist;
			string strAlbum;
			byte[] picData;
			uint albumYear;
			Artist dirArtist;
			Artist prevArtist = null;
			Album dirAlbum;
			string directoryName;
			string previousDirectoryName = null;

			// Results are grouped by pattern, not by folder: all mp3 files, then all flac files,
			// and so on.
			files = Helper.GetFilesWithMultiplePatterns(this.path, c_audioFileTypes, SearchOption.AllDirectories);

			// Set before CurrentItemNumber, whose setter divides by it.
			ItemCount = files.Length;

			for (int count = startResumeIndex; count < files.Length; count++)
			{
				if (Status == WorkerStatus.Stopping)
				{
					Status = WorkerStatus.Stopped;
					return;
				}
				else if (Status == WorkerStatus.Pausing)
				{
					
					// Records the current, still unprocessed file so resuming begins with it.
					startResumeIndex = count;
					Status = WorkerStatus.Paused;
					return;
				}

				picData = null;
				CurrentItemName = Path.GetFileName(files[count]);
				CurrentItemNumber = count + 1;

				try
				{
					tfile = TagLib.File.Create(files[count]);
				}
				catch (DirectoryNotFoundException)
				{
					// With no drive in Syncer.Drive a stop is requested, and continue brings the
					// loop to the Stopping check on its next pass; otherwise the file is logged
					// and skipped.
					if (Syncer.Drive == null)
					{
						this.Stop();
					}
					else
					{
						Global.Logger.Error("Could not find directory: " + Path.GetDirectoryName(files[count]));
					}
					continue;
				}
				catch (FileNotFoundException)
				{
					if (Syncer.Drive == null)
					{
						this.Stop();
					}
					else
					{
						Global.Logger.Error("Could not find file: " + Path.GetFileName(files[count]));
					}
					continue;
				}
				catch (CorruptFileException)
				{
					Global.Logger.Error("File appears to be corrupt: " + Path.GetFileName(files[count]));
					continue;
				}
				catch (UnsupportedFormatException)
				{
					Global.Logger.Error("File format is unsupported: " + Path.GetFileName(files[count]));
					continue;
				}

				#region Get the TagLib.Tag
				// Formats are tried in this fixed order, so a file with both ID3v2 and ID3v1 uses
				// ID3v2; a file with none of these is skipped without a log entry.
				if (tfile.TagTypes.HasFlag(TagTypes.Id3v2))
					tag = tfile.GetTag(TagTypes.Id3v2);
				else if (tfile.TagTypes.HasFlag(TagTypes.Id3v1))
					tag = tfile.GetTag(TagTypes.Id3v1);
				else if (tfile.TagTypes.HasFlag(TagTypes.Asf))
					tag = tfile.GetTag(TagTypes.Asf);
				else if (tfile.TagTypes.HasFlag(TagTypes.Xiph))
					tag = tfile.GetTag(TagTypes.Xiph);
				else if (tfile.TagTypes.HasFlag(TagTypes.FlacMetadata))
					tag = tfile.GetTag(TagTypes.FlacMetadata);
				else
					continue;
				#endregion

				#region Retrieve and add new artist to the library if needed
				try
				{
					strArtist = tag.FirstPerformer;

					if (strArtist != null)
						strArtist = strArtist.Trim();
				}
				catch (IndexOutOfRangeException)
				{
					Global.Logger.Error("Error getting artist name in file: " + Path.GetFileName(files[count]));
					continue;
				}

				// The check uses the name with file-name characters stripped, but the key stays
				// the trimmed tag text; e.g. an artist tag of "..." strips to empty and the file
				// is skipped.
				if (String.IsNullOrWhiteSpace(Helper.RemoveInvalidFileNameCharacters(strArtist)))
				{
					Global.Logger.Warn("No artist name found in file: " + Path.GetFileName(files[count]));
					continue;
				}

				if (!this.artists.ContainsKey(strArtist))
				{
					this.artists.Add(strArtist, new Artist(strArtist));
				}

				dirArtist = this.artists[strArtist];

				// Shortcut for runs of files by the same artist; the ContainsKey check still
				// prevents a duplicate when an artist comes back later.
				if (dirArtist != prevArtist)
				{
					if (!this.artistsFound.ContainsKey(strArtist))
						this.artistsFound.Add(strArtist, dirArtist);
					prevArtist = dirArtist;
				}

				#endregion

				#region Retrieve and add new album to the artist if needed
				strAlbum = tag.Album;

				if (strAlbum != null)
					strAlbum = strAlbum.Trim();

				albumYear = tag.Year;

				if (String.IsNullOrWhiteSpace(Helper.RemoveInvalidFileNameCharacters(strAlbum)))
				{
					Global.Logger.Warn("No album name found in file: " + Path.GetFileName(files[count]));
					continue;
				}

				// The year is taken only when the album is first created; later files of the same
				// album do not change it.
				if (!dirArtist.Albums.ContainsKey(strAlbum))
				{
					dirArtist.Albums.Add(strAlbum, new Album(strAlbum, albumYear));
				}

				dirAlbum = dirArtist.Albums[strAlbum];
				#endregion

				#region Import the album art for the file and directory
				// Every embedded picture is imported; duplicates within or across files are
				// dropped by hash.
				for (int i = 0; i < tag.Pictures.Length; i++)
				{
					picData = tag.Pictures[i].Data.ToArray();

					if (picData != null && picData.Length > 0)
						ImportAlbumArtFromPictureData(picData, dirArtist, dirAlbum);
				}

				directoryName = Path.GetDirectoryName(files[count]);

				// CompareTo(null) is positive for any string, so the first file always triggers a
				// scan. Since files are grouped by pattern, a folder can come up again later and
				// be scanned again; hashes keep entries unique. Folder images go to the album of
				// the file that triggers the scan.
				if (directoryName.CompareTo(previousDirectoryName) != 0)
				{
					ImportAlbumArtFromDirectory(files[count].Remove(files[count].LastIndexOf(Path.DirectorySeparatorChar)), c_albumArtFileNames, dirArtist, dirAlbum);
					previousDirectoryName = directoryName;
				}
				#endregion

			}

			// Reached only when the loop completes, not on a pause or stop handled inside it.
			RemoveMissingArtists(this.artistsFound);

			// No save if a stop was requested during the last file, since Status is then Stopping.
			if (Status == WorkerStatus.Active)
			{
				Global.ArtistLibrary.SaveLibrary();
				Status = WorkerStatus.Finished;
			}
		}

		#region Album Art Functions
		/// <summary>
		/// Linear search of the album's art entries for an equal hash string; returns true on the
		/// first match.
		/// </summary>
		bool DoesAlbumArtExist(string hashValue, Artist artist, Album album)
		{
			foreach (AlbumArt aAlbumArt in artist.Albums[album.Name].AlbumArt)
			{
				if (hashValue.CompareTo(aAlbumArt.HashValue) == 0)
					return true;
			}
			return false;
		}

		void ImportAlbumArtFromDirectory(string directoryToSearch, string albumArtFileNames, Artist artist, Album album)
		{
			string[] files;
			// Target is Library/<artist>/<album> relative to the current directory, with invalid
			// characters stripped from both names; e.g. artist "A/B" gives folder "AB".
			DirectoryInfo savedAlbumArtDirectory = new DirectoryInfo(Global.ArtistLibrary.LibraryDirectory + Path.DirectorySeparatorChar + Helper.RemoveInvalidFileNameCharacters(artist.Name) + Path.DirectorySeparatorChar + Helper.RemoveInvalidFileNameCharacters(album.Name));

			if (!savedAlbumArtDirectory.Exists)
				savedAlbumArtDirectory.Create();

			files = Helper.GetFilesWithMultiplePatterns(directoryToSearch, albumArtFileNames, SearchOption.TopDirectoryOnly);

			for (int i = 0; i < files.Length; i++)
			{
				string hashValue;
				
				// The hash covers the whole file, so the same image under two names counts once.
				hashValue = Helper.GetHashValue(System.IO.File.ReadAllBytes(files[i]));

				if (!DoesAlbumArtExist(hashValue, artist, album))
				{
					string filename;
					filename = savedAlbumArtDirectory.ToString() + Path.DirectorySeparatorChar + Global.ArtistLibrary.AlbumArtPrefix + hashValue + Global.ArtistLibrary.AlbumArtExtension;

					// Any file of that name is removed first; Copy also overwrites.
					System.IO.File.Delete(filename);

					try
					{
						System.IO.File.Copy(files[i], filename, true);
					}
					catch (DirectoryNotFoundException err)
					{
						if (Syncer.Drive == null)
						{
							this.Stop();
						}
						else
						{
							Global.Logger.Error(err.Message);
						}
						continue;
					}

					// The entry is added only after the copy succeeds.
					artist.Albums[album.Name].AlbumArt.Add(new AlbumArt(hashValue));
				}
			}
		}

		void ImportAlbumArtFromPictureData(byte[] picData, Artist artist, Album album)
		{
			DirectoryInfo savedAlbumArtDirectory;
			string hashValue;

			hashValue = Helper.GetHashValue(picData);

			savedAlbumArtDirectory = new DirectoryInfo(Global.ArtistLibrary.LibraryDirectory + Path.DirectorySeparatorChar + Helper.RemoveInvalidFileNameCharacters(artist.Name) + Path.DirectorySeparatorChar + Helper.RemoveInvalidFileNameCharacters(album.Name));

			if (!savedAlbumArtDirectory.Exists)
				savedAlbumArtDirectory.Create();

			if (!DoesAlbumArtExist(hashValue, artist, album))
			{
				try
				{
					using (MemoryStream ms = new MemoryStream(picData))
					using (Image image = Image.FromStream(ms))
					{
						// Re-encoded as JPEG whatever the embedded format; the name uses the hash
						// of the original bytes, not of the saved file.
						image.Save(savedAlbumArtDirectory.ToString() + Path.DirectorySeparatorChar + Global.ArtistLibrary.AlbumArtPrefix + hashValue + Global.ArtistLibrary.AlbumArtExtension, System.Drawing.Imaging.ImageFormat.Jpeg);
					}

					artist.Albums[album.Name].AlbumArt.Add(new AlbumArt(hashValue));
				}
				catch (ArgumentException)
				{
					Global.Logger.Error("The picture data contained in the following file appears to be invalid: " + CurrentItemName);
				}
			}
		}
		#endregion

		/// <summary>
		/// Keys are collected first and removed afterwards, because removing from this.artists
		/// while enumerating it would break the enumeration. Dropped artists leave the library with
		/// their albums and art entries; saved image files are not deleted here.
		/// </summary>
		private void RemoveMissingArtists(SortedList<string, Artist> artistsFound)
		{
			SortedList<string, Artist> orphanedArtists = new SortedList<string, Artist>();

			foreach (KeyValuePair<string, Artist> artist in this.artists)
			{
				if (!artistsFound.ContainsKey(artist.Key))
				{
					orphanedArtists.Add(artist.Key, artist.Value);
				}
			}

			foreach (KeyValuePair<string, Artist> artist in orphanedArtists)
			{
				this.artists.Remove(artist.Key);
			}
		}

	}
}
