/*
 * Defines the binary chunk types of a track database and how each one reads itself from a
 * BinaryReader and writes itself back to a BinaryWriter. List chunks read a count of child chunks
 * through DataChunk.ReadNext, and they write their children into a memory buffer before writing
 * their own header and body. A DataObject chunk reads a numeric type and hands its payload to
 * DataValue.Create, which picks a string or playlist-position value. Bytes the code does not
 * interpret are kept in fields and written back unchanged. FnvHash gives a 32-bit string hash, and
 * two interfaces describe lookups over track records.
 */
using System;
using System.Text;
using System.IO;
using System.Collections.Generic;
namespace PhotoLibrary {
 internal sealed class ItemListing : ListChunk {
  protected List<TrackChunk>
   items =
    new List<TrackChunk>();
  public ItemListing() {
  }
  public override string Tag {
   get {
    return "mhlt";
   }
  }
  public List<TrackChunk> Entries {
   get {
    return items;
   }
  }
  /// <summary>
  /// TotalLength is used here as the number of child chunks, not a byte size. A chunk that ReadNext
  /// does not return as a TrackChunk is dropped from items.
  /// </summary>
  protected override void ReadBody(BinaryReader
   reader) {
   base.ReadBody(reader);
   for(int i = 0; i < TotalLength; i++) {
    TrackChunk item =
     DataChunk.ReadNext(
      reader) as TrackChunk;
    if(item != null) {
     items.Add(item);
    }
   }
  }
  /// <summary>
  /// Children are serialized into a separate buffer first, so TotalLength can be set to the item
  /// count before the base class writes. The buffered bytes then follow.
  /// </summary>
  protected override void WriteBody(BinaryWriter
   writer) {
   using(BinaryWriter body = new BinaryWriter(new MemoryStream())) {
    for(int i = 0; i < items.Count; i++) {
     body.Write(DataChunk.ToBytes(
      items[i]));
    }
    if(HeaderLength <= 0) {
     HeaderLength = 92;
    }
    TotalLength = items.Count;
    base.WriteBody(writer);
    writer.Write(((MemoryStream)body.BaseStream).
     ToArray());
   }
  }
 }
 /// <summary>
 /// Keeps an unrecognised chunk as opaque bytes under its original tag, so it can be written back
 /// unchanged.
 /// </summary>
 internal sealed class RawChunk :
  DataChunk {
  private string tag;
  private byte[] data;
  public RawChunk(string
   tag) {
   this.tag = tag;
  }
  public override string Tag {
   get {
    return tag;
   }
  }
  public byte[] Data {
   get {
    return data;
   }
  }
  protected override void ReadBody(BinaryReader
   reader) {
   base.ReadBody(reader);
   // The body is whatever lies between the header and the end of the chunk. For example,
   // TotalLength 40 and HeaderLength 12 read 28 bytes.
   data = reader.ReadBytes(
    TotalLength -
    HeaderLength);
  }
  protected override void WriteBody(BinaryWriter
   writer) {
   if(data == null) {
    data = new byte[0];
   }
   // When no header length is set, the default is 12 plus the size of any base Payload. For
   // example, 10 data bytes with a null Payload give HeaderLength 12 and TotalLength 22.
   if(HeaderLength <= 0) {
    HeaderLength = Payload ==
     null ? 12 : Payload.Length + 12;
   }
   TotalLength = data.Length +
    HeaderLength;
   base.WriteBody(writer);
   writer.Write(data);
  }
 }
 /// <summary>
 /// A generic list chunk. Unlike ItemListing, it adds every chunk that ReadNext returns, whatever
 /// its type.
 /// </summary>
 internal sealed class ChunkContainer :
  ListChunk {
  private string tag;
  private List<DataChunk>
   children =
    new List<DataChunk>();
  public ChunkContainer(string
   tag) {
   this.tag = tag;
  }
  public override string Tag {
   get {
    return tag;
   }
  }
  public List<DataChunk>
   Children {
   get {
    return children;
   }
  }
  protected override void ReadBody(BinaryReader
   reader) {
   base.ReadBody(reader);
   for(int i = 0; i < TotalLength; i++) {
    children.Add(
     DataChunk.ReadNext(
     reader));
   }
  }
  protected override void WriteBody(BinaryWriter
   writer) {
   using(BinaryWriter body = new BinaryWriter(new MemoryStream())) {
    for(int i = 0; i < children.Count; i++) {
     body.Write(DataChunk.ToBytes(
      children[i]));
    }
    if(HeaderLength <= 0) {
     HeaderLength = Payload ==
      null ? 12 : Payload.Length + 12;
    }
    // As in ReadBody, TotalLength carries the child count.
    TotalLength = children.Count;
    base.WriteBody(writer);
    writer.Write(((MemoryStream)body.BaseStream).
     ToArray());
   }
  }
 }
 /// <summary>
 /// A 4-byte position followed by 16 padding bytes, 20 bytes in all. Padding that was read is
 /// written back as it was. A new instance writes zeros.
 /// </summary>
 internal sealed class PlaylistPositionValue :
  DataValue {
  private int position;
  private byte[] padding;
  public PlaylistPositionValue() {
  }
  public int Position {
   get {
    return position;
   }
   set {
    position = value;
   }
  }
  protected override void ReadPayload(BinaryReader
   reader) {
   position = reader.
    ReadInt32();
   padding = reader.
    ReadBytes(16);
  }
  protected override void WritePayload(BinaryWriter
   writer) {
   if(padding == null) {
    padding = new byte[16];
   }
   writer.Write(position);
   writer.Write(padding);
  }
 }
 internal sealed class DataObject
  : DataChunk {
  private int rawType;
  private DataObjectType type;
  private long reserved;
  private DataValue
   value;
  private byte[] trailer;
  public DataObject() {
  }
  public override string Tag {
   get {
    return "mhod";
   }
  }
  public DataObjectType Type {
   get {
    return type;
   }
   set {
    type = value;
   }
  }
  public DataValue
   Value {
   get {
    return this.value;
   }
   set {
    this.value = value;
   }
  }
  /// <summary>
  /// Relies on type already being set by ReadHeader. Whatever bytes of the chunk the value did not
  /// consume become the trailer. For example, with StartOffset 100, TotalLength 60 and the reader
  /// at 144 after the value, the trailer is 16 bytes.
  /// </summary>
  protected override void ReadBody(BinaryReader
   reader) {
   base.ReadBody(reader);
   value = DataValue.
    Create(type,
    reader);
   trailer = reader.
    ReadBytes(TotalLength - (int)
    (reader.BaseStream.Position -
    StartOffset));
  }
  protected override void ReadHeader(BinaryReader
   reader) {
   base.ReadHeader(reader);
   rawType = reader.
    ReadInt32();
   // The raw number is kept even when it is not a known enum value, so WriteHeader can write an
   // unrecognised type back unchanged.
   if(Enum.IsDefined(typeof(DataObjectType), rawType)) {
    type = (DataObjectType)
     rawType;
   }
   else {
    type = DataObjectType.Unknown;
   }
   reserved = reader.
    ReadInt64();
  }
  /// <summary>
  /// A null value, such as a type that Create does not handle, writes no payload. Its bytes then
  /// travel in the trailer. For a 20-byte payload, no trailer and an unset header, TotalLength is
  /// 20 + 0 + 24 = 44.
  /// </summary>
  protected override void WriteBody(BinaryWriter
   writer) {
   byte[] payload;
   if(value != null) {
    payload = DataValue.
     Serialize(value);
   }
   else {
    payload = new byte[0];
   }
   if(trailer == null) {
    trailer = new byte[0];
   }
   if(HeaderLength <= 0) {
    HeaderLength = 24;
   }
   TotalLength = payload.Length +
    trailer.Length +
    HeaderLength;
   base.WriteBody(writer);
   writer.Write(payload);
   writer.Write(trailer);
  }
  protected override void WriteHeader(BinaryWriter
   writer) {
   base.WriteHeader(writer);
   // Unknown keeps the number that was read instead of writing 0.
   if(type != DataObjectType.Unknown) {
    rawType = (int)
     type;
   }
   writer.Write(rawType);
   writer.Write(reserved);
  }
  public enum DataObjectType : int {
   Unknown = 0,
   Title = 1,
   Location = 2,
   Album = 3,
   Artist = 4,
   Genre = 5,
   Filetype = 6,
   EQSetting = 7,
   Comment = 8,
   Category = 9,
   Composer = 12,
   Grouping = 13,
   Description = 14,
   PodcastEnclosureURL = 15,
   PodcastRSSURL = 16,
   TVShow = 19,
   AlbumArtist = 22,
   ArtistSort = 23,
   TitleSort = 27,
   AlbumSort = 28,
   AlbumArtistSort = 29,
   ComposerSort = 30,
   TVShowSort = 31,
   PlaylistItemPosition = 100,
   AlbumInAlbumList = 200,
   ArtistInAlbumList = 201,
   ArtistSortInAlbumList = 202,
   PodcastURLInAlbumList = 203,
   TVShowInAlbumList = 204,
  }
 }
 internal abstract class DataValue {
  protected DataValue() {
  }
  protected abstract void ReadPayload(BinaryReader
   reader);
  protected abstract void WritePayload(BinaryWriter
   writer);
  /// <summary>
  /// Returns null for Unknown and for enum members not listed here, such as PodcastEnclosureURL or
  /// PodcastRSSURL. DataObject then keeps those bytes in its trailer.
  /// </summary>
  public static DataValue
   Create(
   DataObject.DataObjectType
   type, BinaryReader
   reader) {
   DataValue result;
   switch(type) {
    case DataObject.DataObjectType.Title: case
     DataObject.DataObjectType.Location: case
     DataObject.DataObjectType.Album: case
     DataObject.DataObjectType.Artist: case
     DataObject.DataObjectType.Genre: case
     DataObject.DataObjectType.Filetype: case
     DataObject.DataObjectType.EQSetting: case
     DataObject.DataObjectType.Comment: case
     DataObject.DataObjectType.Category: case
     DataObject.DataObjectType.Composer: case
     DataObject.DataObjectType.Grouping: case
     DataObject.DataObjectType.Description: case
     DataObject.DataObjectType.TVShow: case
     DataObject.DataObjectType.AlbumArtist: case
     DataObject.DataObjectType.ArtistSort: case
     DataObject.DataObjectType.TitleSort: case
     DataObject.DataObjectType.AlbumSort: case
     DataObject.DataObjectType.AlbumArtistSort: case
     DataObject.DataObjectType.ComposerSort: case
     DataObject.DataObjectType.TVShowSort: case
     DataObject.DataObjectType.AlbumInAlbumList: case
     DataObject.DataObjectType.ArtistInAlbumList: case
     DataObject.DataObjectType.ArtistSortInAlbumList: case
     DataObject.DataObjectType.TVShowInAlbumList: {
      result = new StringValue();
      result.ReadPayload(reader);
      break;
     }
    case DataObject.DataObjectType.PlaylistItemPosition: {
      result = new PlaylistPositionValue();
      result.ReadPayload(reader);
      break;
     }
    default: {
      result = null;
      break;
     }
   }
   return result;
  }
  /// <summary>
  /// Writes the value's payload to a memory buffer and returns the bytes. It dereferences value, so
  /// callers pass a non-null value, as DataObject.WriteBody does.
  /// </summary>
  internal static byte[]
   Serialize(DataValue
   value) {
   BinaryWriter writer = new BinaryWriter(new MemoryStream());
   try {
    value.WritePayload(writer);
    return ((MemoryStream)writer.BaseStream).ToArray();
   }
   finally {
    if(writer != null) {
     writer.Dispose();
    }
   }
  }
 }
 internal sealed class StringValue :
  DataValue {
  private int encoding;
  private int length;
  private long reserved;
  private string text;
  public StringValue() {
  }
  public string Text {
   get {
    return text;
   }
   set {
    text = value;
   }
  }
  /// <summary>
  /// The length field is a byte count of UTF-16 little-endian text, not a character count.
  /// </summary>
  protected override void ReadPayload(BinaryReader
   reader) {
   encoding = reader.
    ReadInt32();
   length = reader.
    ReadInt32();
   reserved = reader.
    ReadInt64();
   text = Encoding.Unicode.GetString(
    reader.ReadBytes(length));
  }
  /// <summary>
  /// Zero encoding or reserved fields, as in a new instance, default to 1. Values that were read
  /// are kept. For example, "Hi" encodes to 4 bytes, so the payload is 4 + 4 + 8 + 4 = 20 bytes.
  /// </summary>
  protected override void WritePayload(BinaryWriter
   writer) {
   if(encoding == 0) {
    encoding = 1;
   }
   byte[] bytes;
   if(text != null) {
    bytes = Encoding.Unicode.GetBytes(text);
   }
   else {
    bytes = new byte[0];
   }
   length = bytes.Length;
   if(reserved == 0) {
    reserved = 1;
   }
   writer.Write(encoding);
   writer.Write(length);
   writer.Write(reserved);
   writer.Write(bytes);
  }
 }
 /// <summary>
 /// Computes 32-bit FNV-1a over the string's UTF-16 code units. Each character is XORed into the
 /// hash before the hash is multiplied by the FNV prime.
 /// </summary>
 internal sealed class FnvHash {
  internal static uint
   ComputeHash(string
   text) {
   uint hash = default(uint);
   // A null string hashes to 0. An empty string returns the offset basis unchanged.
   if(text != null) {
    hash = 2166136261;
    for(int i = 0; i < text.Length; i++) {
     hash = ((uint)text[i] ^ hash) * 16777619U;
    }
   }
   return hash;
  }
 }
 public enum Variant : int {
  Default = 0,
  Alternate = 1,
  Extended = 2,
 }
 public enum Level : int {
  Zero = 0,
  One = 1,
  Two = 2,
  Three = 3,
  Four = 4,
 }
 /// <summary>
 /// Describes lookup of track metadata by 64-bit id, together with database-level identifiers and a
 /// header snapshot.
 /// </summary>
 internal interface IRecordIndex {
  Dictionary<long, ITrackMetadata>
   GetRecords();
  ITrackMetadata
   FindRecord(long id);
  bool ContainsRecord(long id);
  long DatabaseId {
   get;
  }
  long PrimaryContainerId {
   get;
  }
  long MaxArtworkCacheId {
   get;
  }
  DatabaseHeader2 Snapshot();
 }
 internal interface IRecordLookup {
  Dictionary<long, ITrackSummary>
    GetIndex();
 }
}
