/*
 * Serializable album record holding a name, a release year and a list of album-art entries; the
 * updater keys albums by trimmed tag name within an artist and adds art entries by hash.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;

namespace S9PalCommon.ArtistLibrary
{
	[Serializable]
	public class Album
	{
		List<AlbumArt> albumArt = new List<AlbumArt>();
		string name;
		uint year;

		/// <summary>
		/// Year stays 0 with this constructor.
		/// </summary>
		public Album(string albumName)
		{
			this.Name = albumName;
		}

		public Album(string albumName, uint albumYear)
		{
			this.Name = albumName;
			this.Year = albumYear;
		}

		public List<AlbumArt> AlbumArt
		{
			get
			{
				return this.albumArt;
			}
			set
			{
				this.albumArt = value;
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
		public uint Year
		{
			get
			{
				return this.year;
			}
			set
			{
				this.year = value;
			}
		}
	}
}
