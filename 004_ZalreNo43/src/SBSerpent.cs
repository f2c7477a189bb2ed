using System.Runtime.InteropServices;


namespace SBSerpent
{
	/// <summary>
	/// Structure to represent encryption context
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet=System.Runtime.InteropServices.CharSet.Ansi)]
	public struct TSerpentContext
	{
		/// <summary>
		/// Expanded user key and IV
		/// </summary>
		public uint[,] ExpandedKey;
		/// <summary>
		/// Initial encryption block
		/// </summary>
		public byte[] IV;
	}
}
