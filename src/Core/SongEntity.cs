namespace WP7Quavotro.Core
{
    public class SongEntity
    {
        public string SongName { get; set; }

        public string SongArtist { get; set; }

        /// <summary>
        /// Absolute URI of the cover picture.
        /// </summary>
        public string SongPic { get; set; }

        /// <summary>
        /// Absolute URI of the song's stream.
        /// </summary>
        public string SongUrl { get; set; }

        /// <summary>
        /// Position in the whole list its page shows; a later page continues the count.
        /// </summary>
        public int Index { get; set; }
    }
}
