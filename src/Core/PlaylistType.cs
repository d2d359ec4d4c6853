namespace WP7Quavotro.Core
{
    /// <summary>
    /// How the player moves on: a normal list loops, a radio list fetches a new batch at its end.
    /// </summary>
    public enum PlaylistType
    {
        NORMAL,
        ArtistHot,
        FM
    }
}
