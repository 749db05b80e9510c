/*
 * AlbumBase subtype whose GetDefaultName override supplies the fixed text Unknown Artist.
 */
namespace PhotoLibrary {
	public sealed class UnknownArtist:AlbumBase {
		public UnknownArtist() {
		}
		public UnknownArtist(string name):base(name) {
		}
		protected override string GetDefaultName() {
			return "Unknown Artist";
		}
	}
}
