using System.Collections.Generic;
using Common.Core;

namespace PhotoLibrary
{
    /// <summary>
    /// Bookリスト
    /// </summary>
    public sealed class PageCache : List<BookFile>
    {
        public PageCache(string deviceUniqueId)
        {
            this.DeviceUniqueId = deviceUniqueId;
        }

        public string DeviceUniqueId { get; private set; }

        /// <summary>
        /// A book saved after it was added also rewrites the device's purchases list, as the last
        /// step of its save.
        /// </summary>
        public void AddItem(BookFile item)
        {
            item.Validating += this.SavePurchases;
            this.Add(item);
        }

        public BookFile FindItem(System.Predicate<BookFile> match)
        {
            return this.Find(match);
        }

        /// <summary>
        /// The list holds the plist entry of every book that has one; a deleted book has dropped
        /// its entry, and a library track's metadata is its MediaItem.
        /// </summary>
        private bool SavePurchases(BookFile item, HouseArrestClient client)
        {
            return PurchaseSync.SavePurchases(this.ConvertAll(book => book.Metadata).FindAll(metadata => metadata is Dictionary<object, object>).ToArray(), client);
        }
    }
}
