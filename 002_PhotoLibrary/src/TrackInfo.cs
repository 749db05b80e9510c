/*
 * Carries one track's file and audio metadata as a record that code outside the assembly can read
 * but not change, since every setter is internal. No member computes or checks anything; values
 * are only stored and returned as assigned.
 */
using System.Data.SQLite;

namespace PhotoLibrary {
	public sealed class TrackInfo {
		public long FileSize {
			get;
			internal set;
		}

		public string FilePath {
			get;
			internal set;
		}

		/// <summary>
		/// The numeric fields start at zero rather than null, so an unset value reads as 0, and
		/// null appears only when assembly code assigns it.
		/// </summary>
		private long? playCount = 0;
		public long? PlayCount {
			get {
				return this.playCount;
			}

			internal set {
				this.playCount = value;
			}
		}

		private long? skipCount = 0;
		public long? SkipCount {
			get {
				return this.skipCount;
			}

			internal set {
				this.skipCount = value;
			}
		}

		private long? lengthMs = 0;
		public long? LengthMs {
			get {
				return this.lengthMs;
			}

			internal set {
				this.lengthMs = value;
			}
		}

		private long? bitRate = 0;
		public long? BitRate {
			get {
				return this.bitRate;
			}

			internal set {
				this.bitRate = value;
			}
		}

		private long? sampleRate = 0;
		public long? SampleRate {
			get {
				return this.sampleRate;
			}

			internal set {
				this.sampleRate = value;
			}
		}

		private long? channels = 0;
		public long? Channels {
			get {
				return this.channels;
			}

			internal set {
				this.channels = value;
			}
		}

		private long? trackNumber = 0L;
		public long? TrackNumber {
			get {
				return this.trackNumber;
			}

			internal set {
				this.trackNumber = value;
			}
		}

		/// <summary>
		/// Unlike the other nullable fields, rating has no initializer and so reads as null until
		/// set.
		/// </summary>
		private double? rating;
		public double? Rating {
			get {
				return this.rating;
			}

			internal set {
				this.rating = value;
			}
		}

		private long? discNumber = 0;
		public long? DiscNumber {
			get {
				return this.discNumber;
			}

			internal set {
				this.discNumber = value;
			}
		}

		private long? year = 0;
		public long? Year {
			get {
				return this.year;
			}

			internal set {
				this.year = value;
			}
		}
	}
}
