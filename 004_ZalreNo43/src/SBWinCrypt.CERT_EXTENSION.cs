// SBWinCrypt.CERT_EXTENSION.cs

namespace SBWinCrypt
{
  using SBWinCrypt;

  /// <summary>
  /// <para> Contains a single certificate extension.</para>
  /// </summary>
  public struct CERT_EXTENSION
  {
    /// <summary>
    /// <para> An ASCII string that contains the object identifier of the extension.</para>
    /// </summary>
    public string pszObjId;
    /// <summary>
    /// <para> Specifies, when nonzero, that the extension is to be interpreted as critical. When zero, 
    /// the extension is not considered critical.</para> 
    /// </summary>
    public uint fCritical;
    /// <summary>
    /// <para> A CRYPTOAPI_BLOB structure that contains the ASN.1 encoded value of the extension.</para>
    /// </summary>
    public CRYPTOAPI_BLOB Value;
  }
}
