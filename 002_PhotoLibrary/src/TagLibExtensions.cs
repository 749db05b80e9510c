namespace PhotoLibrary
{
    using TagLib;

    /// <summary>
    /// The two TagLib members that TrackMetadata reads and that TagLibSharp does not have.
    /// </summary>
    internal static class TagLibExtensions
    {
        extension(Tag tag)
        {
            /// <summary>
            /// The text encoding of the tag's strings: the encoding of the first text frame of an
            /// ID3v2 tag (its default encoding when it has none), Latin-1 for ID3v1 and UTF-8 for
            /// every other format. A combined tag answers for its first part that is not empty.
            /// </summary>
            public StringType StringsEncoding
            {
                get
                {
                    CombinedTag combined = tag as CombinedTag;
                    if (combined != null)
                    {
                        foreach (Tag part in combined.Tags)
                        {
                            if (part != null && !part.IsEmpty)
                            {
                                return part.StringsEncoding;
                            }
                        }
                        return StringType.UTF8;
                    }
                    TagLib.Id3v2.Tag id3v2 = tag as TagLib.Id3v2.Tag;
                    if (id3v2 != null)
                    {
                        foreach (TagLib.Id3v2.TextInformationFrame frame in id3v2.GetFrames<TagLib.Id3v2.TextInformationFrame>())
                        {
                            return frame.TextEncoding;
                        }
                        return TagLib.Id3v2.Tag.DefaultEncoding;
                    }
                    return tag is TagLib.Id3v1.Tag ? StringType.Latin1 : StringType.UTF8;
                }
            }
        }

        extension(ByteVector)
        {
            /// <summary>
            /// The share of letters and digits among the characters of the text, in percent; 0 for
            /// empty text. With asciiOnly only A-Z, a-z and 0-9 count, otherwise the letters and
            /// digits of every script do, so a title in Japanese is as alphanumeric as one in English.
            /// </summary>
            public static double GetAlphaNumericPercentage(string text, bool asciiOnly)
            {
                if (string.IsNullOrEmpty(text))
                {
                    return 0D;
                }
                int count = 0;
                foreach (char c in text)
                {
                    if (asciiOnly ? (c < 128 && char.IsLetterOrDigit(c)) : char.IsLetterOrDigit(c))
                    {
                        count++;
                    }
                }
                return count * 100D / text.Length;
            }
        }
    }
}
