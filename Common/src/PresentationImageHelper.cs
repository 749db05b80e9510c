namespace Common.WinInterop.Imaging
{
  using System;
  using System.Drawing;
  using System.Drawing.Imaging;
  using System.IO;



  public enum KnownPresentaionImageFormats
  {
    PNG,
  }   // enum KnownPresentaionImageFormats



  public static class PresentationImageHelper
  {
    /// <summary>
    /// Re-encodes an image in the given format; null when <paramref name="data"/> holds no image.
    /// </summary>
    public static MemoryStream Convert( byte[] data, KnownPresentaionImageFormats format )
    {
      try
      {
        using ( var source = new MemoryStream( data ) )
        using ( var image = Image.FromStream( source ) )
        {
          var result = new MemoryStream();
          image.Save( result, ImageFormat.Png );
          result.Position = 0;
          return result;
        }
      }
      catch ( Exception )
      {
        return null;
      }
    }   // Convert
  }   // class PresentationImageHelper
}   // namespace Common.WinInterop.Imaging
