/*
 * Reads, edits and writes back a track database and its companion CDB database on a device reached
 * through AfcFileStream. Reads copy a device file into a MemoryStream, rewind it and parse it into
 * a header object, returning null on any failure; ReadSyncDatabase can also layer that parsed
 * database over a base library opened from a path. Edits work on the DatabaseHeader2 from
 * IRecordIndex.Snapshot: tracks are appended to or removed from the Tracks list block, playlist
 * entries are kept in step through the shared RowId and TrackId values, and results are re-read
 * through FindRecord. SaveLibraryDatabase serializes the snapshot with a hash keyed on bytes
 * parsed from the device's FirewireGuid and uploads it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using WelteVio.Media;
namespace PhotoLibrary
{
	/// <summary>
	/// Helper methods.
	/// </summary>
	public sealed class MediaLibraryHelper
	{
		#region Constants

		private const string MUSIC_PATH = "/Airlock/Media";
		/// <summary>
		/// Root folder for the names built by CreateTempFilePath.
		/// </summary>
		internal const string TempFolder = "/AirlockTemp";

		#endregion

		#region iTunesDB

		/// <summary>
		/// Reads a CDB database from the specified file.
		/// </summary>
		/// <param name="file">The file.</param>
		/// <returns></returns>
		internal static DatabaseHeader ReadCdbDatabase(AfcFileStream file)
		{
			// Returns null in three cases: a null file, an import that reports failure, or any
			// exception while importing or parsing.
			if (file != null)
			{
				try
				{
					using (MemoryStream ms = new MemoryStream())
					{
						// The whole device file is copied into memory first, so parsing never
						// reads from the device stream itself.
						if (file.ImportFrom(ms, 102400, false))
						{
							// Rewinds so the reader starts at the first byte that was copied in.
							ms.Position = 0;
							using (BinaryReader reader = new BinaryReader(ms))
							{
								// The parser is told whether the path ends with "CDB"; the
								// comparison is case-sensitive, so a path ending in "cdb" passes
								// false.
								return DatabaseHeader.Read(reader, file.Path.EndsWith("CDB"));
							}
						}
						else
							return null;
					}
				}
				catch
				{
					return null;
				}
			}
			else
				return null;
		}

		#endregion

		#region Media Database

		/// <summary>
		/// Reads the specified media database.
		/// </summary>
		/// <param name="file">The file.</param>
		/// <param name="baseDb">The base database.</param>
		/// <param name="mediaPath">The media path.</param>
		/// <returns></returns>
		internal static Library ReadSyncDatabase(AfcFileStream file, string baseDb, string mediaPath)
		{
			MediaLibrary baseMediaDb;
			// A base library that cannot be opened is treated like a missing one, so the method
			// still works from the device file alone.
			if (baseDb != null)
			{
				try
				{
					baseMediaDb = MediaLibrary.Open(baseDb);
				}
				catch (Exception)
				{
					baseMediaDb = null;
				}
			}
			else
				baseMediaDb = null;

			DatabaseHeader2 mediaDb;
			if (file != null)
			{
				try
				{
					// Same import, rewind and parse steps as ReadCdbDatabase, except the flag
					// checks for an "iTunesCDB" suffix.
					MemoryStream ms = new MemoryStream();
					if (file.ImportFrom(ms, 4096, false))
					{
						ms.Position = 0;
						using (BinaryReader reader = new BinaryReader(ms))
						{
							mediaDb = DatabaseHeader2.Read(reader, file.Path.EndsWith("iTunesCDB"));
						}
					}
					else
						mediaDb = null;
				}
				catch
				{
					mediaDb = null;
				}
			}
			else
				mediaDb = null;

			IRecordIndex index;
			// With both sources present, the composite lists the device database first and the
			// base library second. With one source, that source is used directly; with neither,
			// the method returns null rather than an empty Library.
			if (mediaDb != null && baseMediaDb != null)
				index = new CompositeResolver(new IRecordIndex[] { mediaDb, baseMediaDb });
			else if (mediaDb != null)
				index = mediaDb;
			else
				index = baseMediaDb;

			// The -1 passed here is the id that ReadSyncDatabaseById replaces with its caller's
			// value.
			if (index != null)
				return new Library(mediaPath, index, -1);
			else
				return null;
		}

		/// <summary>
		/// Reads the specified media database with the given identifier.
		/// </summary>
		/// <param name="file">The file.</param>
		/// <param name="baseDb">The base database.</param>
		/// <param name="mediaPath">The media path.</param>
		/// <param name="id">The identifier.</param>
		/// <returns></returns>
		internal static Library ReadSyncDatabaseById(AfcFileStream file, string baseDb, string mediaPath, int id)
		{
			DatabaseHeader2 mediaDb;
			if (file != null)
			{
				try
				{
					MemoryStream ms = new MemoryStream();
					if (file.ImportFrom(ms, 102400, false))
					{
						ms.Position = 0;
						using (BinaryReader reader = new BinaryReader(ms))
						{
							mediaDb = DatabaseHeader2.Read(reader, file.Path.EndsWith("iTunesCDB"));
						}
					}
					else
						mediaDb = null;
				}
				catch
				{
					mediaDb = null;
				}
			}
			else
				mediaDb = null;

			// Only the device file feeds the index here, so a failed read gives null even when a
			// base path is supplied.
			IRecordIndex index = mediaDb;
			if (index != null)
				return new Library(mediaPath, index, id);
			else
				return null;
		}

		#endregion

		#region Helper methods

		internal static string CreateTempFilePath(string inputPath, TracksSectionType type)
		{
			// The result depends only on the extension of inputPath and a new GUID, so each call
			// gives a fresh name; for "a/song.MP3" it is "/AirlockTemp/<guid>.MP3", keeping the
			// extension's case, and an input with no extension gives a name with no suffix.
			return TempFolder + "/" + Guid.NewGuid().ToString() + Path.GetExtension(inputPath);
		}

		/// <summary>
		/// Expects the extension with its leading dot and matches it ignoring case. A null or
		/// unlisted extension returns Unknown. Subtitle (.srt, .ass, .ssa) and .cue files are
		/// grouped with video and audio, and ".m4b" goes to Audiobook rather than Audio.
		/// </summary>
		public static TracksSectionType GetSectionTypeForExtension(string extension)
		{
			if (string.Equals(extension, ".mp3", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(extension, ".m4a", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(extension, ".aac", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(extension, ".wav", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(extension, ".flac", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(extension, ".aif", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(extension, ".aiff", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(extension, ".wma", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(extension, ".ogg", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(extension, ".oga", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(extension, ".dff", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(extension, ".tta", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(extension, ".tak", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(extension, ".wv", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(extension, ".dsf", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(extension, ".cue", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(extension, ".ape", StringComparison.OrdinalIgnoreCase)
				)
				return TracksSectionType.Audio;
			else if (string.Equals(extension, ".mp4", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(extension, ".m4v", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(extension, ".mov", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(extension, ".avi", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(extension, ".mkv", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(extension, ".wmv", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(extension, ".dv", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(extension, ".webm", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(extension, ".mpeg", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(extension, ".mpg", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(extension, ".flv", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(extension, ".3gp", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(extension, ".m2ts", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(extension, ".ts", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(extension, ".mpe", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(extension, ".mts", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(extension, ".rm", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(extension, ".rmvb", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(extension, ".vob", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(extension, ".srt", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(extension, ".ass", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(extension, ".ssa", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(extension, ".m2v", StringComparison.OrdinalIgnoreCase)
				)
				return TracksSectionType.Video;
			else if (string.Equals(extension, ".m4b", StringComparison.OrdinalIgnoreCase))
				return TracksSectionType.Audiobook;
			else if (string.Equals(extension, ".m4r", StringComparison.OrdinalIgnoreCase))
				return TracksSectionType.Ringtone;
			else if (string.Equals(extension, ".pdf", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(extension, ".epub", StringComparison.OrdinalIgnoreCase)
				)
				return TracksSectionType.Book;
			else
				return TracksSectionType.Unknown;
		}

		/// <summary>
		/// Covers fewer extensions than GetSectionTypeForExtension: ".flac" or ".mkv", for example,
		/// fall through to null, so callers must handle a missing description.
		/// </summary>
		internal static string GetFileTypeDescription(string extension)
		{
			if (string.Equals(extension, ".mp3", StringComparison.OrdinalIgnoreCase))
				return "MPEG audio file";
			else if (string.Equals(extension, ".m4a", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(extension, ".aac", StringComparison.OrdinalIgnoreCase)
				)
				return "AAC audio file";
			else if (string.Equals(extension, ".wav", StringComparison.OrdinalIgnoreCase))
				return "WAV audio file";
			else if (string.Equals(extension, ".mp4", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(extension, ".m4v", StringComparison.OrdinalIgnoreCase)
				)
				return "MPEG-4 video file";
			else if (string.Equals(extension, ".mov", StringComparison.OrdinalIgnoreCase))
				return "QuickTime movie file";
			else if (string.Equals(extension, ".m4b", StringComparison.OrdinalIgnoreCase))
				return "AAC audio file";
			else if (string.Equals(extension, ".m4r", StringComparison.OrdinalIgnoreCase))
				return "Ringtone";
			else if (string.Equals(extension, ".pdf", StringComparison.OrdinalIgnoreCase))
				return "PDF document";
			else if (string.Equals(extension, ".epub", StringComparison.OrdinalIgnoreCase))
				return "Book";
			else
				return null;
		}

		/// <summary>
		/// Builds a new TrackChunk from the item's metadata, appends it to the snapshot's Tracks
		/// list, and records it in the album playlist block when one exists. It then looks the
		/// track up again through db by row id. Returns null when there is no snapshot or the
		/// Tracks block content is not an ItemListing.
		/// </summary>
		internal static ITrackMetadata AddTrackToLibrary(IRecordIndex db, LibraryItem file)
		{
			long rowID = file.Id;
			TrackMetadata md = file.Metadata;
			string itemPath = file.PathInLibrary;
			bool hasArtwork = file.Artwork != null;
			bool hasVideo = file.Track.IsVideo;

			DatabaseHeader2 mediaDb = db.Snapshot();

			if (mediaDb != null)
			{
				// Picks the first child block whose type is Tracks; the snapshot must contain one,
				// because its Content is read straight away.
				ItemListing tracks = mediaDb.ChildBlocks.Find(delegate(DataSetChunk p) { return p.BlockType == DataSetChunk.ListBlockType.Tracks; }).Content as ItemListing;

				if (tracks != null)
				{
					TrackChunk track = new TrackChunk();
					track.Year = md.Year;
					track.TrackNumber = md.Track;
					track.TrackCount = md.TrackCount;
					track.DiscNumber = md.Disc;
					track.DiscCount = md.DiscCount;
					// Both casts truncate: a 3.7 s duration gives 3700 ms, and a fractional sample
					// rate loses its fraction.
					track.LengthMs = (uint)md.Duration.TotalMilliseconds;
					track.SampleRate = (uint)md.SampleRate;
					// A null IsVideo counts as not video, so the flag is 1 only for an explicit
					// true.
					track.Flag10 = md.IsVideo.HasValue ? md.IsVideo.Value ? (byte)1 : (byte)0 : (byte)0;
					track.ArtworkFlag = (ushort)(hasArtwork ? 1 : 0);
					// Unlike ArtworkFlag, this flag uses 2 rather than 0 to mark a track without
					// artwork.
					track.Flag5 = (byte)(hasArtwork ? 1 : 2);
					track.Flag8 = (byte)(md.MediaSection == TracksSectionType.Podcast || md.MediaSection == TracksSectionType.VideoPodcast ? 1 : 0);
					track.Flag3 = (byte)(hasVideo ? 1 : 0);
					// FileExtension must be non-empty and start with the dot that Substring(1)
					// drops; ".m4a" becomes "M4A".
					track.FourCc = md.FileExtension.Substring(1).ToUpper();
					track.FileSize = (uint)md.PlaybackPosition;
					// The row id is stored in the RowId field, and later lookups (FindRecord,
					// RemoveTrackById, UpdateTrackTitle) match tracks by this field, so it must
					// stay the row id.
					track.RowId = rowID;
					// The scan starts at 1, so the new id is at least 2: an empty list gives 2,
					// and existing ids 5 and 9 give 10.
					int maxTrackId = 1;
					for (int n = 0; n < tracks.Entries.Count; n++)
					{
						if (tracks.Entries[n].TrackId > maxTrackId)
							maxTrackId = tracks.Entries[n].TrackId;
					}
					track.TrackId = maxTrackId + 1;
					// The created timestamp starts at the date added as well.
					track.DateAdded = track.CreatedAt = md.DateAdded;
					// Book is split by extension (".pdf" gives PdfBook, anything else EpubBook),
					// ItunesU is split on IsVideo being true, and any section not listed,
					// including Unknown, is stored as Audio.
					switch (md.MediaSection)
					{
						case TracksSectionType.Audio:
							track.Kind = TrackChunk.TrackType.Audio;
							break;
						case TracksSectionType.Video:
							track.Kind = TrackChunk.TrackType.Video;
							break;
						case TracksSectionType.HomeVideos:
							track.Kind = TrackChunk.TrackType.HomeVideos;
							break;
						case TracksSectionType.AudioAndVideo:
							track.Kind = TrackChunk.TrackType.MusicVideo;
							break;
						case TracksSectionType.Podcast:
							track.Kind = TrackChunk.TrackType.Podcast;
							break;
						case TracksSectionType.VideoPodcast:
							track.Kind = TrackChunk.TrackType.VideoPodcast;
							break;
						case TracksSectionType.TVShow:
							track.Kind = TrackChunk.TrackType.TVShow;
							break;
						case TracksSectionType.Book:
							if (string.Equals(md.FileExtension, ".pdf", StringComparison.OrdinalIgnoreCase))
								track.Kind = TrackChunk.TrackType.PdfBook;
							else
								track.Kind = TrackChunk.TrackType.EpubBook;
							break;
						case TracksSectionType.Audiobook:
							track.Kind = TrackChunk.TrackType.Audiobook;
							break;
						case TracksSectionType.Ringtone:
							track.Kind = TrackChunk.TrackType.Ringtone;
							break;
						case TracksSectionType.ItunesU:
							if (md.IsVideo == true)
								track.Kind = TrackChunk.TrackType.ITunesUVideo;
							else
								track.Kind = TrackChunk.TrackType.ITunesU;
							break;
						case TracksSectionType.VoiceMemo:
							track.Kind = TrackChunk.TrackType.VoiceMemo;
							break;
						default:
							track.Kind = TrackChunk.TrackType.Audio;
							break;
					}

					// Null metadata strings add no entry. Each sort entry is written only when it
					// differs from its main value, so a sort name equal to the title is not stored
					// twice.
					AddDataObject(track.Entries, DataObject.DataObjectType.Title, md.Title);
						AddDataObject(track.Entries, DataObject.DataObjectType.TitleSort, md.TitleSort, md.Title);
						AddDataObject(track.Entries, DataObject.DataObjectType.Album, md.Album);
						AddDataObject(track.Entries, DataObject.DataObjectType.AlbumSort, md.AlbumSort, md.Album);
						AddDataObject(track.Entries, DataObject.DataObjectType.Artist, md.Performer);
						AddDataObject(track.Entries, DataObject.DataObjectType.ArtistSort, md.PerformerSort, md.Performer);
						AddDataObject(track.Entries, DataObject.DataObjectType.AlbumArtist, md.AlbumArtist);
						AddDataObject(track.Entries, DataObject.DataObjectType.AlbumArtistSort, md.AlbumArtistSort, md.AlbumArtist);
						AddDataObject(track.Entries, DataObject.DataObjectType.Composer, md.Composer);
						AddDataObject(track.Entries, DataObject.DataObjectType.ComposerSort, md.ComposerSort, md.Composer);
						AddDataObject(track.Entries, DataObject.DataObjectType.Genre, md.Genre);
						AddDataObject(track.Entries, DataObject.DataObjectType.Comment, md.Comment);
						// The library path is stored with colons as separators and a leading
						// colon; "/Music/F01/a.mp3" becomes "::Music:F01:a.mp3".
						AddDataObject(track.Entries, DataObject.DataObjectType.Location, ":" + itemPath.Replace('/', ':'));
						AddDataObject(track.Entries, DataObject.DataObjectType.Filetype, md.Category);

					PlaylistChunk playlist = mediaDb.FindAlbumBlock();
					if (playlist != null)
					{
						PlaylistItem playlistItem = new PlaylistItem();
						// GroupId and Offset carry the track's TrackId and RowId;
						// RemovePlaylistItem matches on these same two fields when the track is
						// later removed.
						playlistItem.GroupId = track.TrackId;
						playlistItem.Offset = track.RowId;
						playlistItem.Timestamp = track.DateAdded;
						// The new entry's position is one past the highest position found. With no
						// position entries the scan leaves 0, so the first entry gets position 1.
						// Entries without a position object, or with another value type, are
						// skipped.
						int maxPosition = 0;
						int n = 0;
						while (n < playlist.PlaylistItems.Count)
						{
							DataObject item = playlist.PlaylistItems[n].Items.Find(delegate(DataObject p) { return p.Type == DataObject.DataObjectType.PlaylistItemPosition; }); 
							if (item != null)
							{
								PlaylistPositionValue positionValue = item.Value as PlaylistPositionValue;
								if (positionValue != null)
									if (positionValue.Position > maxPosition)
										maxPosition = positionValue.Position;
							}
							n++;
						}
						AddDataObject(playlistItem.Items, maxPosition + 1);
						playlist.PlaylistItems.Add(playlistItem);
					}
					

					// The track is appended only after the playlist entry has been built from its
					// ids.
					tracks.Entries.Add(track);

					return db.FindRecord(track.RowId);
				}
				else
					return null;
			}
			else
				return null;
		}

		/// <summary>
		/// Null data adds nothing, so an absent tag leaves no empty string entry.
		/// </summary>
		private static void AddDataObject(List<DataObject> dataObjects, DataObject.DataObjectType type, string data)
		{
			if (data != null)
			{
				dataObjects.Add(new DataObject() { Type = type, Value = new StringValue() { Text = data } });
			}
		}

		/// <summary>
		/// Uses string value equality. Two nulls add nothing; a null sort name with a set title
		/// also adds nothing, because the inner overload skips null.
		/// </summary>
		private static void AddDataObject(List<DataObject> dataObjects, DataObject.DataObjectType type, string data, string compareTo)
		{
			if (data != compareTo)
				AddDataObject(dataObjects, type, data);
		}

		/// <summary>
		/// Adds the position entry that AddTrackToLibrary reads back when it looks for the highest
		/// existing position.
		/// </summary>
		private static void AddDataObject(List<DataObject> dataObjects, int position)
		{
			dataObjects.Add(new DataObject() { Type = DataObject.DataObjectType.PlaylistItemPosition, Value = new PlaylistPositionValue() { Position = position } });
		}

		private static void RemoveDataObject(List<DataObject> dataObjects, DataObject.DataObjectType type)
		{
			// Removes every entry of the given type, not just the first, so duplicates are cleared
			// as well.
			dataObjects.RemoveAll(delegate(DataObject p) { return p.Type == type; });
		}

		/// <summary>
		/// Reads the source into memory, lets the header patch its maximum artwork id into that
		/// copy, and writes the result to the target; returns false when any argument is null, the
		/// download or the upload fails (nothing is uploaded after a failed download), or any step
		/// throws.
		/// </summary>
		internal static bool SaveCdbDatabase(AfcFileStream source, AfcFileStream target, DatabaseHeader cdb)
		{
			bool success = false;

			if (source != null)
			{
				if (target != null && cdb != null)
				{
					try
					{
						MemoryStream ms = new MemoryStream();
						bool imported = source.ImportFrom(ms, 4096, false);
						using (BinaryWriter writer = new BinaryWriter(ms))
						{
							cdb.UpdateMaxArtworkId(writer);
							// The upload runs only when the download succeeded, and CanFlush is
							// called on the target in either case.
							bool exported = imported && target.ExportTo(ms, 4096, true);
							target.CanFlush();
							success = exported;
						}
					}
					catch (Exception)
					{
						success = false;
					}
				}
			}

			return success;
		}

		/// <summary>
		/// fileKeyError takes whatever WriteWithHash reports on the normal path, and is false
		/// whenever there is no snapshot or any step throws. The return value reflects only the
		/// upload result.
		/// </summary>
		internal static bool SaveLibraryDatabase(AfcFileStream file, IRecordIndex db, Common.Core.Func<byte[], byte[], byte[]> hashGenerator, out bool fileKeyError)
		{
			bool success;

			DatabaseHeader2 mediaDb = db.Snapshot();
			if (mediaDb != null)
			{
				try
				{
					// The GUID is read as pairs of hex digits: "0A1B" gives {0x0A, 0x1B}. An odd
					// trailing digit is dropped by the integer division, and a non-hex pair
					// throws, which the catch turns into a false result.
					string deviceKey = file.Device.Device.FirewireGuid;
					byte[] key = new byte[deviceKey.Length / 2];
					for (int n = 0; n < key.Length; n++)
					{
						key[n] = Convert.ToByte(deviceKey.Substring(2 * n, 2), 16);
					}
					MemoryStream ms = new MemoryStream();
					using (BinaryWriter writer = new BinaryWriter(ms))
					{
						// The snapshot is hashed and serialized into memory first; only the
						// finished bytes are sent to the device.
						mediaDb.WriteWithHash(writer, key, hashGenerator, out fileKeyError);
						success = file.ExportTo(ms, 4096, true);
					}
				}
				catch
				{
					success = false;
					fileKeyError = false;
				}
			}
			else
			{
				success = false;
				fileKeyError = false;
			}

			return success;
		}

		/// <summary>
		/// Returns true once the track is gone from the Tracks list, whether or not either playlist
		/// block exists. Returns false when there is no snapshot, no matching track, or the Tracks
		/// content is not an ItemListing.
		/// </summary>
		internal static bool RemoveTrackById(IRecordIndex db, long rowID)
		{
			DatabaseHeader2 mediaDb = db.Snapshot();
			if (mediaDb != null)
			{
				ItemListing tracks = mediaDb.ChildBlocks.Find(delegate(DataSetChunk p) { return p.BlockType == DataSetChunk.ListBlockType.Tracks; }).Content as ItemListing;
				if (tracks != null)
				{
					// Only the first track with this row id is removed.
					TrackChunk track = tracks.Entries.Find(delegate(TrackChunk p) { return p.RowId == rowID; });

					if (track != null)
					{
						tracks.Entries.Remove(track);
						// Both the Playlists and Playlists2 blocks are cleaned, so a track's
						// entries vanish from each set of playlists.
						RemovePlaylistItem(track, mediaDb.ChildBlocks.Find(delegate(DataSetChunk p) { return p.BlockType == DataSetChunk.ListBlockType.Playlists; }));
						RemovePlaylistItem(track, mediaDb.ChildBlocks.Find(delegate(DataSetChunk p) { return p.BlockType == DataSetChunk.ListBlockType.Playlists2; }));

						return true;
					}
					else
						return false;
				}
				else
					return false;
			}
			else
				return false;
		}

		/// <summary>
		/// A missing block, or one whose content is not a playlist list, is ignored.
		/// </summary>
		private static void RemovePlaylistItem(TrackChunk track, DataSetChunk block)
		{
			if (block != null)
			{
				PlaylistListChunk playlists;

				if ((playlists = block.Content as PlaylistListChunk) != null)
				{
					for (int n = 0; n < playlists.Entries.Count; n++)
					{
						PlaylistChunk playlist = playlists.Entries[n];
						// Walks backwards so RemoveAt does not shift entries that are still to be
						// checked.
						for (int i = playlist.PlaylistItems.Count - 1; i >= 0; i--)
						{
							PlaylistItem item = playlist.PlaylistItems[i];
							// Matches either id, so an entry pointing at this track through only
							// its row id or only its track id is still removed.
							if (item.Offset == track.RowId || item.GroupId == track.TrackId)
								playlist.PlaylistItems.RemoveAt(i);
						}
					}
				}
			}
		}

		/// <summary>
		/// Replaces only the title and title-sort entries of the track whose RowId equals file.Id,
		/// then re-reads it through db. Returns null on no snapshot, no Tracks listing, or no
		/// match.
		/// </summary>
		internal static ITrackMetadata UpdateTrackTitle(IRecordIndex db, LibraryItem file)
		{
			DatabaseHeader2 mediaDb = db.Snapshot();
			if (mediaDb != null)
			{
				ItemListing tracks = mediaDb.ChildBlocks.Find(delegate(DataSetChunk p) { return p.BlockType == DataSetChunk.ListBlockType.Tracks; }).Content as ItemListing;
				if (tracks != null)
				{
					// Looks up the track by row id, held in the RowId field as when it was
					// added.
					TrackChunk track = tracks.Entries.Find(delegate(TrackChunk p) { return p.RowId == file.Id; });
					if (track != null)
					{
						// Old entries are cleared first, so a title that is now null leaves no
						// Title entry, and a sort name now equal to the title leaves no TitleSort
						// entry.
						RemoveDataObject(track.Entries, DataObject.DataObjectType.Title);
						RemoveDataObject(track.Entries, DataObject.DataObjectType.TitleSort);
						AddDataObject(track.Entries, DataObject.DataObjectType.Title, file.Metadata.Title);
						AddDataObject(track.Entries, DataObject.DataObjectType.TitleSort, file.Metadata.TitleSort, file.Metadata.Title);

						return db.FindRecord(track.RowId);
					}
					else
						return null;
				}
				else
					return null;
			}
			else
				return null;
		}

		#endregion
	}
}
