namespace PhotoLibrary {
    using System;
    
    
    public sealed class FileEntry : BookFile {
        
        /// <summary>
        /// Passes false as the base's third argument; every other value goes to BookFile unchanged.
        /// </summary>
        internal FileEntry(string path, string name, string kind, long size, Nullable<DateTime> modified, MediaItem mediaItem) : 
                base(path, name, false, kind, size, modified, mediaItem) {
        }
        
        /// <summary>
        /// Always true, so any instance reports itself locked.
        /// </summary>
        public override bool IsLocked {
            get {
                return true;
            }
        }
    }
}
