/*
 * Serializable root of the artist library: a SortedList of artists keyed by name, plus constants
 * for where album art is stored and how it is named. SaveLibrary writes the whole object with
 * binary serialization to artistlibrary.dat, a relative path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace S9PalCommon.ArtistLibrary
{
	[Serializable]
	public class Library
	{
		const string c_libraryDirectory = "Library";
		const string c_libraryDataFileName = "artistlibrary.dat";
		const string c_albumArtPrefix = "AlbumArt-";
		const string c_albumArtExtension = ".jpg";

		SortedList<string, Artist> artists = new SortedList<string, Artist>();

		public Library()
		{
			// Initial capacity 1; the list still grows as artists are added.
			this.artists = new SortedList<string, Artist>(1);
		}

		public string AlbumArtExtension
		{
			get
			{
				return Library.c_albumArtExtension;
			}
		}

		public string AlbumArtPrefix
		{
			get
			{
				return Library.c_albumArtPrefix;
			}
		}

		public SortedList<string, Artist> Artists
		{
			get
			{
				return this.artists;
			}
			set
			{
				this.artists = value;
			}
		}

		/// <summary>
		/// Relative folder name; the updater builds art paths as
		/// Library/&lt;artist&gt;/&lt;album&gt;/AlbumArt-&lt;hash&gt;.jpg.
		/// </summary>
		public string LibraryDirectory
		{
			get
			{
				return Library.c_libraryDirectory;
			}
		}

		public string[] GetArtistNames()
		{
			List<string> artistNames = new List<string>();

			// Names come out in the list's key order.
			for (int i = 0; i < this.Artists.Count; i++)
			{
				artistNames.Add(this.Artists.ElementAt(i).Value.Name);
			}

			return artistNames.ToArray();
		}

		public void SaveLibrary()
		{
			Helper.SerializeObject<Library>(Library.c_libraryDataFileName, this);
		}
	}
}
