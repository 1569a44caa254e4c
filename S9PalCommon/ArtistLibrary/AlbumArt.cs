/*
 * Serializable entry for one album image, identified by the hash string of its bytes, which the
 * updater also uses in the saved file name; two flags mark syncing and user addition.
 */
using System;
namespace S9PalCommon.ArtistLibrary
{
	[Serializable]
	public class AlbumArt
	{
		private string hashValue;
		private bool syncPhoto;
		private bool userAddedPhoto;
		public AlbumArt(string fileHashValue)
		{
			this.HashValue = fileHashValue;
		}
		public string HashValue
		{
			get
			{
				return this.hashValue;
			}
			set
			{
				this.hashValue = value;
			}
		}
		public bool SyncPhoto
		{
			get
			{
				return this.syncPhoto;
			}
			set
			{
				this.syncPhoto = value;
			}
		}
		public bool UserAddedPhoto
		{
			get
			{
				return this.userAddedPhoto;
			}
			set
			{
				this.userAddedPhoto = value;
			}
		}
	}
}
