/*
 * AlbumBase subtype whose GetDefaultName override supplies the fixed text Unknown Composer.
 */
namespace PhotoLibrary {
	public sealed class UnknownComposer:AlbumBase {
		public UnknownComposer() {
		}
		public UnknownComposer(string name):base(name) {
		}
		protected override string GetDefaultName() {
			return "Unknown Composer";
		}
	}
}
