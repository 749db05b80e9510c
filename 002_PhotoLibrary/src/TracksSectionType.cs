namespace WelteVio.Media
{
    /// <summary>
    /// The section of the music library a track belongs to; <see cref="Unknown"/> (the default)
    /// means "not set".
    /// </summary>
    public enum TracksSectionType
    {
        Unknown = 0,
        Audio,
        Video,
        HomeVideos,
        AudioAndVideo,
        Podcast,
        VideoPodcast,
        TVShow,
        Book,
        Audiobook,
        Ringtone,
        ItunesU,
        VoiceMemo,
    }
}
