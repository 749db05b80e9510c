using System.Collections.Generic;
using Common.Core;

namespace PhotoLibrary
{
    /// <summary>
    /// Bookリスト
    /// </summary>
    public sealed class BookList : List<BookFile>
    {
        public BookList()
        {
        }
    }
}
