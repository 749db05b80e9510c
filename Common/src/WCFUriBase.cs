namespace Common.Core.WCFHelpers
{
  using System;



  /// <summary>
  /// Base of the service endpoint addresses: a domain, a static base part, the user name, the
  /// service address and a suffix.
  /// </summary>
  public abstract class WCFUriBase
  {
    protected WCFUriBase()
    {
      Suffix = string.Empty;
    }   // WCFUriBase



    public abstract string Domain { get; set; }

    public abstract string BaseUriStaticPart { get; set; }

    public string UserName { get; set; }

    public string ServiceAddr { get; set; }

    public string Suffix { get; set; }
  }   // class WCFUriBase
}   // namespace Common.Core.WCFHelpers
