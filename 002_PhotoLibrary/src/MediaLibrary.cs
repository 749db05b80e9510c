/*
 * Loads the tables of a SQLite media database into memory and serves their rows through
 * IRecordIndex as ITrackMetadata records. Open creates the instance and calls LoadTables, which
 * reads each table inside one transaction into its own collection, mostly dictionaries keyed by
 * row id. If any load throws, Open returns null. Nothing in this code writes to those collections
 * after loading. Each LibraryItem wrapper looks up an item's related rows once, when it is built:
 * extras and stats by the item's own id, and location, album, artist, genre and composer by the
 * item's foreign ids. The album artist is reached through the album.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using WelteVio.Media;

namespace PhotoLibrary
{
    sealed class MediaLibrary : IRecordIndex
    {
        #region Variables

        /// <summary>
        /// The source handed in by Open. It is used to open the single connection in LoadTables and
        /// is passed to every loader.
        /// </summary>
        private SqliteDatabase2 _database;

        /// <summary>
        /// Holds the first DbInfo row, or null when the table yields none. Only DatabaseId and
        /// PrimaryContainerId read it.
        /// </summary>
        private DbInfo _dbInfo;

        /// <summary>
        /// These empty starting dictionaries are replaced wholesale by LoadTables. Their keys are
        /// whatever ids the loaders return, and LibraryItem resolves related rows by these keys.
        /// </summary>
        private Dictionary<long, Item> _items = new Dictionary<long, Item>();
        private Dictionary<long, ItemExtra> _itemExtras = new Dictionary<long, ItemExtra>();
        private Dictionary<long, BaseLocation> _baseLocations = new Dictionary<long, BaseLocation>();
        private Dictionary<long, Album2> _albums = new Dictionary<long, Album2>();
        private Dictionary<long, AlbumArtist> _albumArtists = new Dictionary<long, AlbumArtist>();
        private Dictionary<long, ItemArtist> _itemArtists = new Dictionary<long, ItemArtist>();
        private Dictionary<long, Genre> _genres = new Dictionary<long, Genre>();
        private Dictionary<long, Composer> _composers = new Dictionary<long, Composer>();
        private Dictionary<long, Container> _containers = new Dictionary<long, Container>();
        /// <summary>
        /// Artwork rows are kept as a plain list because the only code that reads them,
        /// MaxArtworkCacheId, scans every entry.
        /// </summary>
        private List<ArtworkInfo> _artworkInfos = new List<ArtworkInfo>();
        /// <summary>
        /// Consulted only by ContainsRecord, which searches the values and not the keys.
        /// </summary>
        private Dictionary<long, EntityRevision> _entityRevisions = new Dictionary<long, EntityRevision>();
        private Dictionary<long, ItemStats> _itemStats = new Dictionary<long, ItemStats>();

        #endregion

        /// <summary>
        /// Private, so the only way to get an instance is through Open, which returns null instead
        /// of an instance whose load failed.
        /// </summary>
        private MediaLibrary(SqliteDatabase2 database)
        {
            _database = database;
        }

        #region Public static methods

        /// <summary>
        /// Returns null both for a null path and for a failed load, so callers must check the
        /// result before use.
        /// </summary>
        internal static MediaLibrary Open(string databaseFilePath)
        {
            MediaLibrary library;

            if (databaseFilePath != null)
            {
                library = new MediaLibrary(new SqliteDatabase2(databaseFilePath));
                // A failed load may have replaced some fields already, so the half-filled instance
                // is dropped rather than returned.
                if (!library.LoadTables())
                {
                    library = null;
                }
            }
            else
            {
                library = null;
            }

            return library;
        }

        #endregion

        /// <summary>
        /// Returns true only when every loader ran and the commit succeeded. If OpenConnection
        /// returns null, it returns false without touching any field.
        /// </summary>
        private Boolean LoadTables()
        {
            Boolean result = false;

            DbConnection dbConnection = _database.OpenConnection();
            if (dbConnection != null)
            {
                // All loaders share this one connection and transaction. The transaction is
                // committed on success and rolled back on any exception.
                using (DbTransaction transaction = dbConnection.BeginTransaction())
                {
                    try
                    {
                        // Only the first DbInfo row is kept. If the table yields none, _dbInfo
                        // stays null and DatabaseId and PrimaryContainerId then report -1.
                        foreach (KeyValuePair<long, DbInfo> pair in DbInfo.LoadAll(_database, dbConnection, transaction))
                        {
                            _dbInfo = pair.Value;
                            break;
                        }

                        // Each loader takes only the database, connection and transaction, so none
                        // depends on another's result here. Each call replaces its field the
                        // moment it returns.
                        _items = Item.LoadItems(_database, dbConnection, transaction);
                        _itemExtras = ItemExtra.LoadItemExtras(_database, dbConnection, transaction);
                        _baseLocations = BaseLocation.LoadBaseLocations(_database, dbConnection, transaction);
                        _albums = Album2.LoadAlbums(_database, dbConnection, transaction);
                        _albumArtists = AlbumArtist.LoadAlbumArtists(_database, dbConnection, transaction);
                        _itemArtists = ItemArtist.LoadAll(_database, dbConnection, transaction);
                        _genres = Genre.Load(_database, dbConnection, transaction);
                        _composers = Composer.LoadAll(_database, dbConnection, transaction);
                        _containers = Container.LoadContainers(_database, dbConnection, transaction);
                        _entityRevisions = EntityRevision.Load(_database, dbConnection, transaction);
                        _itemStats = ItemStats.Load(_database, dbConnection, transaction);
                        _artworkInfos = ArtworkInfo.LoadArtworkInfos(_database, dbConnection, transaction);

                        transaction.Commit();
                        result = true;
                    }
                    catch
                    {
                        // Any exception from a loader or from Commit ends up here and is
                        // swallowed. Fields assigned before the failure keep their new values, but
                        // result stays false, so Open discards the instance.
                        transaction.Rollback();
                    }
                }

                // This runs after the using block has disposed the transaction, whether the load
                // succeeded or not.
                dbConnection.Close();
            }

            return result;
        }

        #region IRecordIndex Members

        /// <summary>
        /// Every call builds a fresh LibraryItem for each item, keyed by ItemPid. Each wrapper does
        /// its related-row lookups at construction, so a large library costs one full round of
        /// lookups per call.
        /// </summary>
        Dictionary<long, ITrackMetadata> IRecordIndex.GetRecords()
        {
            Dictionary<long, ITrackMetadata> results = new Dictionary<long, ITrackMetadata>();

            List<Item> list = new List<Item>(_items.Values);
            for (int i = 0; i < list.Count; i++)
            {
                results[list[i].ItemPid] = new LibraryItem(this, list[i]);
            }

            return results;
        }

        /// <summary>
        /// Returns null when no item has this id. Otherwise it returns a new wrapper on each call,
        /// so two calls with the same id give distinct objects.
        /// </summary>
        ITrackMetadata IRecordIndex.FindRecord(long id)
        {
            ITrackMetadata results;
            Item item;

            if (_items.TryGetValue(id, out item))
            {
                results = new LibraryItem(this, item);
            }
            else
            {
                results = null;
            }

            return results;
        }

        /// <summary>
        /// Returns true only when some entity revision has this EntityPid and a non-zero Deleted
        /// value. Whether the id is present in the items plays no part. FindIndex keeps searching
        /// past matching but non-deleted revisions, so an id with one live and one deleted revision
        /// yields true.
        /// </summary>
        Boolean IRecordIndex.ContainsRecord(long id)
        {
            IdMatcher matcher = new IdMatcher();
            matcher.Id = id;

            List<EntityRevision> list = new List<EntityRevision>(_entityRevisions.Values);
            return list.FindIndex(matcher.MatchesId) >= 0;
        }

        /// <summary>
        /// Reports -1 when no DbInfo row was loaded.
        /// </summary>
        long IRecordIndex.DatabaseId
        {
            get
            {
                if (_dbInfo != null)
                {
                    return _dbInfo.DbPid;
                }
                else
                {
                    return -1;
                }
            }
        }

        /// <summary>
        /// Reports -1 both when the DbInfo row is missing and when its PrimaryContainerPid is null.
        /// Callers cannot tell these two cases apart.
        /// </summary>
        long IRecordIndex.PrimaryContainerId
        {
            get
            {
                if (_dbInfo != null)
                {
                    if (!_dbInfo.PrimaryContainerPid.HasValue)
                    {
                        return -1;
                    }
                    else
                    {
                        return _dbInfo.PrimaryContainerPid.Value;
                    }
                }
                else
                {
                    return -1;
                }
            }
        }

        /// <summary>
        /// Takes the largest CacheId that parses as a whole number and skips any that don't. For
        /// example, ids "12", "abc" and "40" give 40. With no artwork, or no numeric id, the result
        /// stays -1.
        /// </summary>
        long IRecordIndex.MaxArtworkCacheId
        {
            get
            {
                long result = -1;
                for (int i = 0; i < _artworkInfos.Count; i++)
                {
                    long number;
                    if (Int64.TryParse(_artworkInfos[i].CacheId, out number))
                    {
                        if (number > result)
                        {
                            result = number;
                        }
                    }
                }

                return result;
            }
        }

        DatabaseHeader2 IRecordIndex.Snapshot()
        {
            return null;
        }

        #endregion

        /// <summary>
        /// Wraps one item together with its related rows, which the constructor resolves from the
        /// owning library's dictionaries. Any lookup that misses leaves its field null. Getters
        /// that need that row then fall back to null, 0, false or the base date.
        /// </summary>
        private sealed class LibraryItem : ITrackMetadata
        {
            #region Variables

            private MediaLibrary library;

            private Item item;

            private ItemExtra itemExtra;

            private BaseLocation baseLocation;

            private Album2 album;

            private AlbumArtist albumArtist;

            private ItemArtist itemArtist;

            private Genre genre;

            private Composer composer;

            private ItemStats itemStats;

            #endregion

            public LibraryItem(MediaLibrary library, Item item)
            {
                this.library = library;

                this.item = item;

                // The order matters: FindAlbumArtist reads the album field, so FindAlbum must run
                // before it.
                FindItemExtra();
                FindBaseLocation();
                FindAlbum();
                FindAlbumArtist();
                FindItemArtist();
                FindGenre();
                FindComposer();
                FindItemStats();
            }

            private void FindItemStats()
            {
                if (!library._itemStats.TryGetValue(item.ItemPid, out itemStats))
                {
                    itemStats = null;
                }
            }

            private void FindItemExtra()
            {
                if (!library._itemExtras.TryGetValue(item.ItemPid, out itemExtra))
                {
                    itemExtra = null;
                }
            }

            private void FindBaseLocation()
            {
                // An item without a BaseLocationId short-circuits to null without consulting the
                // dictionary.
                if (!item.BaseLocationId.HasValue || !library._baseLocations.TryGetValue(item.BaseLocationId.Value, out baseLocation))
                {
                    baseLocation = null;
                }
            }

            private void FindAlbum()
            {
                if (!library._albums.TryGetValue(item.AlbumPid, out album))
                {
                    album = null;
                }
            }

            private void FindAlbumArtist()
            {
                // The album artist is reached only through the album's AlbumArtistPid. A missing
                // album therefore also leaves albumArtist null.
                if (album == null || !library._albumArtists.TryGetValue(album.AlbumArtistPid, out albumArtist))
                {
                    albumArtist = null;
                }
            }

            private void FindItemArtist()
            {
                if (!library._itemArtists.TryGetValue(item.ItemArtistPid, out itemArtist))
                {
                    itemArtist = null;
                }
            }

            private void FindGenre()
            {
                if (!library._genres.TryGetValue(item.GenreId, out genre))
                {
                    genre = null;
                }
            }

            private void FindComposer()
            {
                if (!library._composers.TryGetValue(item.ComposerPid, out composer))
                {
                    composer = null;
                }
            }

            #region ITrackMetadata Members

            public long FileSize()
            {
                return this.item.ItemPid;
            }

            public string SortName()
            {
                // The two parts are joined with "/" only when both exist and are non-empty. For
                // example, path "/media" and location "a/b.mp3" give "/media/a/b.mp3". If either
                // is missing, the result is null.
                if (baseLocation != null && !String.IsNullOrEmpty(baseLocation.Path)
                    && itemExtra != null && !String.IsNullOrEmpty(itemExtra.Location))
                {
                    return baseLocation.Path + "/" + itemExtra.Location;
                }
                else
                {
                    return null;
                }
            }

            public string Title()
            {
                if (itemExtra != null)
                {
                    return this.itemExtra.Title;
                }
                else
                {
                    return null;
                }
            }

            public string Artist()
            {
                if (itemExtra != null)
                {
                    return this.itemExtra.SortTitle;
                }
                else
                {
                    return null;
                }
            }

            public string Album()
            {
                if (album != null)
                {
                    return this.album.AlbumName;
                }
                else
                {
                    return null;
                }
            }

            public string Genre()
            {
                if (album != null)
                {
                    return this.album.SortAlbum;
                }
                else
                {
                    return null;
                }
            }

            public string Composer()
            {
                if (itemArtist != null)
                {
                    return this.itemArtist.ArtistName;
                }
                else
                {
                    return null;
                }
            }

            public string Comment()
            {
                if (itemArtist != null)
                {
                    return this.itemArtist.SortItemArtist;
                }
                else
                {
                    return null;
                }
            }

            public string Kind()
            {
                // A non-zero IsCompilation value returns null even when an album artist is known.
                // Otherwise the album artist's name is used, or null if there is none.
                if (itemExtra != null && itemExtra.IsCompilation != 0)
                {
                    return null;
                }
                else if (albumArtist != null)
                {
                    return this.albumArtist.ArtistName;
                }
                else
                {
                    return null;
                }
            }

            public string Location()
            {
                // Same rule as Kind: the compilation flag wins over the album artist's sort value.
                if (itemExtra != null && itemExtra.IsCompilation != 0)
                {
                    return null;
                }
                else if (albumArtist != null)
                {
                    return this.albumArtist.SortAlbumArtist;
                }
                else
                {
                    return null;
                }
            }

            public string Description()
            {
                if (genre != null)
                {
                    return this.genre.GenreName;
                }
                else
                {
                    return null;
                }
            }

            public string Grouping()
            {
                if (composer != null)
                {
                    return this.composer.ComposerName;
                }
                else
                {
                    return null;
                }
            }

            public string Lyrics()
            {
                if (composer != null)
                {
                    return this.composer.SortComposer;
                }
                else
                {
                    return null;
                }
            }

            public Int32 Rating()
            {
                // When the extras row is missing or Year has no value, the result is 0.
                if (itemExtra != null && itemExtra.Year.HasValue)
                {
                    return (Int32)itemExtra.Year.Value;
                }
                else
                {
                    return 0;
                }
            }

            public Boolean IsProtected()
            {
                if (itemExtra != null)
                {
                    return itemExtra.IsCompilation != 0;
                }
                else
                {
                    return false;
                }
            }

            public TracksSectionType MediaKind()
            {
                TracksSectionType result;

                // Each item kind is matched to one section type. MusicVideo maps to AudioAndVideo
                // rather than to Video.
                switch (this.item.MediaKind)
                {
                    case Item.ItemType.Audiobook:
                        {
                            result = TracksSectionType.Audiobook;
                            break;
                        }

                    case Item.ItemType.Podcast:
                        {
                            result = TracksSectionType.Podcast;
                            break;
                        }

                    case Item.ItemType.VideoPodcast:
                        {
                            result = TracksSectionType.VideoPodcast;
                            break;
                        }
                    case Item.ItemType.Audio:
                        {
                            result = TracksSectionType.Audio;
                            break;
                        }
                    // All four of these kinds collapse into the single ItunesU section type.
                    case Item.ItemType.ItunesU:
                    case Item.ItemType.ItunesU2:
                    case Item.ItemType.ItunesUVideo2:
                    case Item.ItemType.ItunesUVideo:
                        {
                            result = TracksSectionType.ItunesU;
                            break;
                        }
                    case Item.ItemType.TVShow:
                        {
                            result = TracksSectionType.TVShow;
                            break;
                        }
                    case Item.ItemType.MusicVideo:
                        {
                            result = TracksSectionType.AudioAndVideo;
                            break;
                        }

                    case Item.ItemType.Video:
                        {
                            result = TracksSectionType.Video;
                            break;
                        }
                    // Any kind not listed above, including values outside the enum's named
                    // members, becomes Unknown.
                    default:
                        {
                            result = TracksSectionType.Unknown;
                            break;
                        }
                }

                return result;
            }

            public long Duration()
            {
                if (itemExtra != null)
                {
                    return this.itemExtra.FileSize;
                }
                else
                {
                    return 0L;
                }
            }

            public DateTime DateAdded()
            {
                DateTime dateTime;
                if (itemExtra != null)
                {
                    // The result is this fixed base date plus the stored DateModified seconds. For
                    // example, 3600 gives the base plus one hour. Without an extras row, the base
                    // date itself is returned. The value is built with no time zone kind set.
                    dateTime = new DateTime(2001, 1, 1);
                    dateTime = dateTime.AddSeconds((double)itemExtra.DateModified);
                }
                else
                {
                    dateTime = new DateTime(2001, 1, 1);
                }

                return dateTime;
            }

            public TrackInfo GetDetails()
            {
                // An item without an item_stats row has no details.
                if (itemStats == null)
                {
                    return null;
                }

                // A new TrackInfo is built on every call, with each property copied directly from
                // one stats field.
                return new TrackInfo
                {
                    Rating = itemStats.BookmarkTimeMs,
                    SkipCount = itemStats.DatePlayed,
                    SampleRate = itemStats.DateSkipped,
                    FilePath = itemStats.DownloadIdentifier,
                    PlayCount = itemStats.HasBeenPlayed,
                    Year = itemStats.Hidden,
                    FileSize = itemStats.IsDownloading,
                    BitRate = itemStats.PlayCountRecent,
                    LengthMs = itemStats.PlayCountUser,
                    TrackNumber = itemStats.SkipCountRecent,
                    Channels = itemStats.SkipCountUser,
                    DiscNumber = itemStats.UserRating
                };
            }

            #endregion
        }

        /// <summary>
        /// Carries the id being searched for into a one-argument method, so that MatchesId can
        /// serve as the Predicate passed to List.FindIndex.
        /// </summary>
        private sealed class IdMatcher
        {
            public long Id;

            internal Boolean MatchesId(EntityRevision revision)
            {
                if (revision.EntityPid == Id)
                {
                    // A matching EntityPid alone is not enough: only a revision marked deleted
                    // counts as a match.
                    return revision.Deleted != 0;
                }

                return false;
            }
        }
    }
}
