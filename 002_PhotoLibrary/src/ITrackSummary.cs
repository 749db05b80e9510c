using System;
using System.Collections.Generic;

namespace PhotoLibrary
{
    /// <summary>
    /// One record of a photo database as the photo library reads it (see the adapters of the
    /// readers for what each member holds).
    /// </summary>
    internal interface ITrackSummary
    {
        long FileSize();
        string SortName();
        string Title();
        long Duration();
        DateTime DateAdded();
        List<string> Tags();
    }
}
