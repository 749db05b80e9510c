namespace Tests
{
  using PhotoLibrary;
  using Xunit;



  public class DeviceResolverTests
  {
    [Theory]
    [InlineData( "iPad2,1", "MC769", "white", LibraryField.Field2 )]    // the model number wins over product type and colour
    [InlineData( "iPad2,1", "MC769LL", "white", LibraryField.Field3 )]  // unknown model number: product type with colour
    [InlineData( "iPad9,9", "", "black", LibraryField.Field6 )]         // unlisted product type: family
    [InlineData( "Watch1,1", null, "black", LibraryField.Field0 )]
    public void ResolvesByModelNumberThenProductTypeThenFamily( string productType, string modelNumber, string color, LibraryField expected )
    {
      Assert.Equal( expected, DeviceResolver.ResolveModel( productType, modelNumber, color ) );
    }



    // White iPad 2, iPhone 3GS, white iPod touch 4G: the same model by model number as by product type and colour.
    [Theory]
    [InlineData( "MC979", "iPad2,1", "white", LibraryField.Field3 )]
    [InlineData( "MC555", "iPhone2,1", "black", LibraryField.Field31 )]
    [InlineData( "MD057", "iPod4,1", "white", LibraryField.Field68 )]
    public void ModelNumberAgreesWithProductTypeAndColour( string modelNumber, string productType, string color, LibraryField expected )
    {
      Assert.Equal( expected, DeviceResolver.ResolveModel( null, modelNumber, null ) );
      Assert.Equal( expected, DeviceResolver.ResolveModel( productType, null, color ) );
    }
  }   // class DeviceResolverTests
}   // namespace Tests
