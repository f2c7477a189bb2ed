using System.Runtime.InteropServices;

// *****************************************
// The zlib compression library
// *****************************************
namespace SBZlib
{
	/// <summary>
	/// Implements methods of the ZLib compression algorithm
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class __Global
	{

		/// <summary>
		/// Initializes compression context
		/// </summary>
		/// <param name="Context">TZlibContext structure</param>
		/// <param name="CompressionLevel">Level of compression (1-fastest, 9-best)</param>
		public static void InitializeCompression(ref TZlibContext Context, int CompressionLevel)
		{
			if (Context.strm == null) 
				Context.strm = new SBZCommonUnit.TZStreamRec();
			// Out-of-range levels, including 0, fall back to 6, which is zlib's default.
			if ((CompressionLevel < 1) || (CompressionLevel > 9))
			    CompressionLevel = 6;

			SBZCompressUnit.__Global.deflateInit_(ref Context.strm, CompressionLevel, SBZCommonUnit.__Global.ZLIB_VERSION);
		}

		/// <summary>
		/// Initializes decompression context
		/// </summary>
		/// <param name="Context">TZlibContext structure</param>
		public static void InitializeDecompression(ref TZlibContext Context)
		{
			if (Context.strm == null)
				Context.strm = new SBZCommonUnit.TZStreamRec();
			// Positions are reset so a reused context reads and writes from the start of its
			// buffers.
			Context.strm.next_in_index = 0;
			Context.strm.next_out_index = 0;
			SBZUncompressUnit.__Global.inflateInit_(ref Context.strm, SBZCommonUnit.__Global.ZLIB_VERSION);
		}

		/// <summary>
		/// Initializes extended compression context
		/// </summary>
		/// <param name="Context">TZlibContext structure</param>
		/// <param name="Level">Compression level</param>
		public static void InitializeCompressionEx(ref TZlibContext Context, [Optional, DefaultParameterValue(9)] int Level)
		{
			if (Context.strm == null) 
				Context.strm = new SBZCommonUnit.TZStreamRec();
			// Window bits of -13 mean raw deflate with no zlib header or trailer, using an 8 KB
			// window. 8 is the memory level and 0 the default strategy. Level is not range-checked
			// here.
			SBZCompressUnit.__Global.deflateInit2_(ref Context.strm, Level, SBZCommonUnit.__Global.Z_DEFLATED, -13, 8, 0, SBZCommonUnit.__Global.ZLIB_VERSION);
		}

		/// <summary>
		/// Initializes extended decompression context
		/// </summary>
		/// <param name="Context">TZlibContext structure</param>
		/// <param name="UseZLib">Whether the data carries the zlib header</param>
		public static void InitializeDecompressionEx(ref TZlibContext Context, [Optional, DefaultParameterValue(false)] bool UseZLib)
		{
			if (Context.strm == null) 
				Context.strm = new SBZCommonUnit.TZStreamRec();

			Context.strm.next_in_index = 0;
			Context.strm.next_out_index = 0;
			// Positive window bits expect a zlib header and Adler-32 trailer. Negative bits expect
			// raw deflate.
			if (UseZLib)
				SBZUncompressUnit.__Global.inflateInit2_(ref Context.strm, SBZCommonUnit.__Global.MAX_WBITS, SBZCommonUnit.__Global.ZLIB_VERSION);
			else
				SBZUncompressUnit.__Global.inflateInit2_(ref Context.strm, -SBZCommonUnit.__Global.MAX_WBITS, SBZCommonUnit.__Global.ZLIB_VERSION);
		}

		/// <summary>
		/// Finalizes extended decompression context
		/// </summary>
		/// <param name="Context">TZlibContext structure</param>
		public static void FinalizeDecompressionEx(ref TZlibContext Context)
		{
			// This releases the inflate state. The context must be initialized again before reuse.
			SBZUncompressUnit.__Global.inflateEnd(ref Context.strm);
		}
	}
}
