// SBMD.Padding.cs

namespace SBMD
{
  using System.Runtime.InteropServices;
  using SBUtils;

  [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
  public partial class __Global 
  {
    /// <summary>
    /// Jagged table of byte arrays; because it is readonly, it can be assigned only in a static
    /// initializer or static constructor.
    /// </summary>
    static internal readonly byte[][] Padding;
  }
}
