/*
 * AlbumBase subtype whose GetDefaultName override supplies the fixed text Unknown Genre.
 */
namespace PhotoLibrary {
	public sealed class UnknownGenre:AlbumBase {
		public UnknownGenre() {
		}
		public UnknownGenre(string name):base(name) {
		}
		protected override string GetDefaultName() {
			return "Unknown Genre";
		}
	}
}
