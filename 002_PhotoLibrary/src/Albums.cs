/*
 * Models album groups inside a track hierarchy, plus a record for one library item. AlbumBase adds
 * a walk up the Parent chain to the nearest TracksSection. UnknownAlbum2 and ArtistAlbum differ in
 * their fixed default names. ArtistAlbum converts both ways between one display string and its
 * artist, title and year: one constructor composes the string from the parts, and another parses
 * the parts back out of a string.
 */
using System;
using System.Collections.Generic;

namespace PhotoLibrary
{
    public abstract class AlbumBase : TrackGroup
    {
        public AlbumBase()
        {
        }
        public AlbumBase(string name) : base(name)
        {
        }


        /// <summary>
        /// Starts at this group and follows Parent links until a group is a TracksSection; returns
        /// null when the chain reaches a null Parent without finding one.
        /// </summary>
        internal virtual TracksSection FindAlbumContainer()
        {
            TracksSection section;
            TrackGroup group = this;
            for (; (section = group as TracksSection) == null && group != null; group = group.Parent) { }

            return section;
        }
    }

    /// <summary>
    /// Holds values with no validation; every property reads and writes its own field, and each
    /// starts at null or 0 until assigned.
    /// </summary>
    public sealed class LibraryItem
    {
        MediaItem track;
        long id;
        string pathInLibrary;
        string filePathOnDevice;
        SyncFolder dataClass;
        byte[] artwork;
        TrackMetadata metadata;
        Dictionary<string, object> operation;
        long artworkId;

        public LibraryItem()
        {
        }

        public MediaItem Track { get { return track; } set { track = value; } }

        public long Id { get { return id; } set { id = value; } }

        public string PathInLibrary { get { return pathInLibrary; } set { pathInLibrary = value; } }

        public string FilePathOnDevice { get { return filePathOnDevice; } set { filePathOnDevice = value; } }

        public SyncFolder DataClass { get { return dataClass; } set { dataClass = value; } }

        public byte[] Artwork { get { return artwork; } set { artwork = value; } }

        public TrackMetadata Metadata { get { return metadata; } set { metadata = value; } }

        public Dictionary<string, object> Operation { get { return operation; } set { operation = value; } }

        public long ArtworkId { get { return artworkId; } set { artworkId = value; } }
    }

    public sealed class UnknownAlbum2 : AlbumBase
    {
        public UnknownAlbum2()
        {
        }

        public UnknownAlbum2(string name) : base(name)
        {
        }

        protected override string GetDefaultName()
        {
            return "Unknown Album";
        }
    }

    public sealed class ArtistAlbum : AlbumBase
    {
        string title;
        string artist;
        uint year;

        public ArtistAlbum()
        {
        }

        /// <summary>
        /// The display name is composed before the fields are stored, so a null title and a null
        /// artist hand the base a null name.
        /// </summary>
        public ArtistAlbum(string title, string artist, uint year) : base(BuildDisplayName(title, artist, year))
        {
            this.title = title;
            this.artist = artist;
            this.year = year;
        }

        public ArtistAlbum(string name) : base(name)
        {
            if (!string.IsNullOrEmpty(name))
            {
                // Matches an optional artist before one or more dash characters, then a lazily
                // matched title, then an optional year in parentheses, trimming surrounding
                // whitespace. Example: "Pink Floyd - Animals (1977)" gives artist "Pink Floyd",
                // title "Animals" and year 1977; "Animals" alone sets only the title.
                System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("^(?:\\s*(.+?)\\s*\\p{Pd}+)?\\s*(.+?)(?:\\s*\\(\\s*((?:18|19|20|21)\\d{2})\\s*\\))?\\s*$");
                System.Text.RegularExpressions.Match match = regex.Match(name);
                if (match.Success)
                {
                    if (match.Groups[1].Success)
                        artist = match.Groups[1].Value;

                    if (match.Groups[2].Success)
                        title = match.Groups[2].Value;

                    // The pattern accepts only years 1800 to 2199, so Parse always gets four
                    // digits. A year outside that range, such as "(2500)", stays part of the title
                    // and the year stays 0.
                    if (match.Groups[3].Success)
                    {
                        year = uint.Parse(match.Groups[3].Value);
                        return;
                    }
                }
                else
                {
                    title = name;
                }
            }
        }

        public string Title2 { get { return title; } }

        public string Artist { get { return artist; } }

        public uint Year { get { return year; } }

        protected override string GetDefaultName()
        {
            return "Unknown Artist - Unknown Album (Unknown Year)";
        }

        /// <summary>
        /// Builds "artist - title (year)", dropping the year when it is 0. It collapses to one part
        /// when the other is null, or when the two match ignoring case. Example: artist "Queen",
        /// title "queen", year 1975 gives "Queen (1975)"; a null title and null artist give null.
        /// </summary>
        internal static string BuildDisplayName(string title, string artist, uint year)
        {
            bool artistMissing = artist == null;
            bool titleMissing = title == null;
            bool noYear = year == 0;
            bool sameName = string.Equals(artist, title, StringComparison.OrdinalIgnoreCase);
            return titleMissing && artistMissing ? null : titleMissing || sameName ? artist + (noYear ? "" : " (" + year + ")") : artistMissing ? title + (noYear ? "" : " (" + year + ")") : artist + " - " + title + (noYear ? "" : " (" + year + ")");
        }
    }
}
