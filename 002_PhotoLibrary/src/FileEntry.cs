/*
 * A sealed BookFile kind that passes false to the base constructor and always reports itself
 * locked.
 */
namespace PhotoLibrary {
    using System;
    
    
    public sealed class FileEntry : BookFile {
        
        /// <summary>
        /// Internal, so only this assembly creates entries.
        /// </summary>
        internal FileEntry(string name, string packageHash, string path, long size, Nullable<DateTime> modified, MediaItem mediaItem) : 
                base(name, packageHash, false, path, size, modified, mediaItem) {
        }
        
        public override bool IsLocked {
            get {
                return true;
            }
        }
    }
}
