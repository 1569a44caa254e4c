/*
 * Serializable artist record: a name, albums in a SortedList keyed by album name, and a list of
 * photos.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;

namespace S9PalCommon.ArtistLibrary
{
	[Serializable]
	public class Artist
	{
		string name;
		SortedList<string, Album> albums = new SortedList<string, Album>();
		List<ArtistPhoto> photos = new List<ArtistPhoto>();

		public Artist(string artistName)
		{
			// Replaces the list from the field initializer with a new empty one, so each artist
			// starts with no albums.
			this.Albums = new SortedList<string, Album>();
			this.Name = artistName;
		}

		public SortedList<string, Album> Albums
		{
			get
			{
				return this.albums;
			}
			set
			{
				this.albums = value;
			}
		}
		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				this.name = value;
			}
		}
		public List<ArtistPhoto> Photos
		{
			get
			{
				return this.photos;
			}
			set
			{
				this.photos = value;
			}
		}
	}
}
