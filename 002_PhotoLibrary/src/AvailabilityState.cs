namespace PhotoLibrary
{
    /// <summary>
    /// The format of a book file: Option0 none or unknown, Option1 PDF, Option2 EPUB.
    /// </summary>
    public enum AvailabilityState
    {
        Option0 = 0,
        Option1 = 1,
        Option2 = 2,
    }
}
