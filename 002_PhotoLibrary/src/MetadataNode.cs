/*
 * Merges several ITrackMetadata sources into one, answering each query from the first source, in
 * constructor order, that holds a usable value. Each property method hands a selector to
 * SelectFirst, which walks the shared sources array and stops at the first value its predicate
 * accepts: non-empty strings, positive numbers, true booleans, non-default media kinds, or dates
 * after 2001.
 */
using WelteVio.Media;
using Common.Core;
using System;

namespace PhotoLibrary
{
	internal sealed class MetadataNode : ITrackMetadata
	{
		private long id;

		/// <summary>
		/// Starts empty so that a null constructor argument leaves zero sources rather than a null
		/// array for the loops.
		/// </summary>
		private ITrackMetadata[] sources = new ITrackMetadata[0];

		/// <summary>
		/// Array order sets priority: earlier sources win on every field.
		/// </summary>
		public MetadataNode(long id, params ITrackMetadata[] sources)
		{
			this.id = id;
			if (sources != null)
			{
				this.sources = sources;
			}
		}

		/// <summary>
		/// Returns the first non-null TrackInfo, and sources after it are not queried.
		/// </summary>
		public TrackInfo GetDetails()
		{
			TrackInfo result = null;
			if (this.sources == null)
			{
				return null;
			}
			ITrackMetadata[] array = this.sources;
			for (int i = 0; i < array.Length; i++)
			{
				result = array[i].GetDetails();
				if (result != null)
				{
					break;
				}
			}
			return result;
		}

		public long FileSize()
		{
			return this.id;
		}

		/// <summary>
		/// Returns defaultValue when no source passes the predicate, including when there are zero
		/// sources.
		/// </summary>
		private T SelectFirst<T>(Common.Core.Func<T, ITrackMetadata> selector, T defaultValue, Common.Core.Func<bool, T> predicate)
		{
			T result = defaultValue;
			for (int i = 0; i < this.sources.Length; i++)
			{
				T value = selector(this.sources[i]);
				if (predicate(value))
				{
					result = value;
					break;
				}
			}
			return result;
		}

		private string SelectFirst(Common.Core.Func<string, ITrackMetadata> selector)
		{
			// Null and empty strings both count as missing, so if the sources give "" and then
			// "Live", "Live" is returned.
			return this.SelectFirst<string>(selector, null, (string value) => !string.IsNullOrEmpty(value));
		}

		public string Title()
		{
			return this.SelectFirst((ITrackMetadata source) => source.Title());
		}

		public string Artist()
		{
			return this.SelectFirst((ITrackMetadata source) => source.Artist());
		}

		public string Album()
		{
			return this.SelectFirst((ITrackMetadata source) => source.Album());
		}

		public string Genre()
		{
			return this.SelectFirst((ITrackMetadata source) => source.Genre());
		}

		public string Composer()
		{
			return this.SelectFirst((ITrackMetadata source) => source.Composer());
		}

		public string Comment()
		{
			return this.SelectFirst((ITrackMetadata source) => source.Comment());
		}

		public string Kind()
		{
			return this.SelectFirst((ITrackMetadata source) => source.Kind());
		}

		public string Location()
		{
			return this.SelectFirst((ITrackMetadata source) => source.Location());
		}

		public string Description()
		{
			return this.SelectFirst((ITrackMetadata source) => source.Description());
		}

		public string Grouping()
		{
			return this.SelectFirst((ITrackMetadata source) => source.Grouping());
		}

		public string Lyrics()
		{
			return this.SelectFirst((ITrackMetadata source) => source.Lyrics());
		}

		public int Rating()
		{
			return this.SelectFirst((ITrackMetadata source) => source.Rating(), 0, (int value) => value > 0);
		}

		public bool IsProtected()
		{
			// True if any source reports protection, and false otherwise.
			return this.SelectFirst((ITrackMetadata source) => source.IsProtected(), false, (bool value) => value);
		}

		public TracksSectionType MediaKind()
		{
			return this.SelectFirst((ITrackMetadata source) => source.MediaKind(), TracksSectionType.Unknown, (TracksSectionType value) => value != default(TracksSectionType));
		}

		public string SortName()
		{
			return this.SelectFirst((ITrackMetadata source) => source.SortName());
		}

		public long Duration()
		{
			return this.SelectFirst((ITrackMetadata source) => source.Duration(), 0L, (long value) => value > 0L);
		}

		public DateTime DateAdded()
		{
			// Dates in or before 2001 are skipped: given 2001-06-01 then 2005-03-02, the 2005 date
			// is returned, and if none qualifies the result is 1 January 2001.
			return this.SelectFirst((ITrackMetadata source) => source.DateAdded(), new DateTime(2001, 1, 1), (DateTime value) => value.Year > 2001);
		}
	}
}
