using System.Collections.Generic;

namespace WP7Quavotro.Core
{
    public class PlaylistEntity
    {
        public string PlaylistID { get; set; }

        public string PlaylistName { get; set; }

        public string PlaylistPic { get; set; }

        /// <summary>
        /// A chart's category ("0", "1", "2"), a menu entry's position, or the saved play index.
        /// </summary>
        public string Tag { get; set; }

        public PlaylistType PlaylistType { get; set; }

        public List<SongEntity> Songs { get; set; } = new List<SongEntity>();
    }
}
