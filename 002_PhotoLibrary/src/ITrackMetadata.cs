using System;
using WelteVio.Media;

namespace PhotoLibrary
{
    /// <summary>
    /// One track record of a music database, as <see cref="MediaItem"/> reads it.
    /// </summary>
    internal interface ITrackMetadata
    {
        TrackInfo GetDetails();
        long FileSize();
        string SortName();
        string Title();
        string Artist();
        string Album();
        string Genre();
        string Composer();
        string Comment();
        string Kind();
        string Location();
        string Description();
        string Grouping();
        string Lyrics();
        int Rating();
        bool IsProtected();
        TracksSectionType MediaKind();
        long Duration();
        DateTime DateAdded();
    }
}
