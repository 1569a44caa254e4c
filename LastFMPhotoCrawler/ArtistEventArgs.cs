using System;
using S9PalCommon;
using S9PalCommon.ArtistLibrary;

namespace LastFMPhotoCrawler
{
    //Holds event data created by changes in artist.
    public class ArtistEventArgs : EventArgs
    {
        public Artist artist;
        public ArtistEventArgs(Artist artist)
        {
            this.artist = artist;
        }
    }

    //Artist event delegate.
    public delegate void ArtistEventHandler(object sender, ArtistEventArgs e);
}
