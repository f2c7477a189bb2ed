/*
 * Sets up a deflate compression stream in zlib style. deflateInit_ calls deflateInit2_ with
 * Z_DEFLATED, MAX_WBITS, memory level 8 and strategy 0. deflateInit2_ checks the version and
 * parameters, fills in default allocators, and builds the internal state with its window, hash and
 * pending buffers. It then resets the stream counters and status. config_s holds per-level tuning
 * lengths and a compress function.
 */
using System.Windows.Forms;
using SBUtils;
using SBUtils.Unit;
using SBConstants;
using System.Runtime.InteropServices;
using SBZCommonUnit;
namespace SBZCompressUnit
{
	public struct config_s
	{
		public ushort good_length;
		public ushort max_lazy;
		public ushort nice_length;
		public ushort max_chain;
		public compress_func func;
	}

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class __Global
	{
		public const int MAX_MEM_LEVEL = 9;
		public const int MIN_MATCH = 3;
		public const int INIT_STATE = 42;
		public const int BUSY_STATE = 113;

		public static int deflateInit_(ref TZStreamRec strm, int level, byte[] version)
		{
			return deflateInit2_(ref strm, level, SBZCommonUnit.__Global.Z_DEFLATED, SBZCommonUnit.__Global.MAX_WBITS, 8, 0, version);
		}

		public static int deflateInit2_(ref TZStreamRec strm, int level, int method, int windowBits, int memLevel, int strategy, byte[] version)
		{
			int wrap = 1;
			// Only the first byte of version is compared with ZLIB_VERSION.
			if (version == null || version.Length == 0 || version[0] != SBZCommonUnit.__Global.ZLIB_VERSION[0])
				return SBZCommonUnit.__Global.Z_VERSION_ERROR;
			if (strm == null)
				return SBZCommonUnit.__Global.Z_STREAM_ERROR;
			strm.msg = null;
			if (strm.zalloc == null)
			{
				strm.zalloc = SBZCommonUnit.__Global.zlibAllocMem;
				strm.AppData = null;
			}
			if (strm.zfree == null)
				strm.zfree = SBZCommonUnit.__Global.zlibFreeMem;
			// -1 selects the default level 6.
			if (level == -1)
				level = 6;
			// A negative windowBits selects a raw stream with no wrapper, and its magnitude is
			// used: -15 gives wrap 0 and windowBits 15.
			if (windowBits < 0)
			{ /* suppress zlib wrapper */
				wrap = 0;
				windowBits = -windowBits;
			}
			if (memLevel < 1 || memLevel > MAX_MEM_LEVEL || method != SBZCommonUnit.__Global.Z_DEFLATED ||
				windowBits < 8 || windowBits > 15 || level < 0 || level > 9 || strategy < 0 || strategy > SBZCommonUnit.__Global.Z_FIXED)
				return SBZCommonUnit.__Global.Z_STREAM_ERROR;
			if (windowBits == 8)
				windowBits = 9; /* until 256-byte window bug fixed */

			internal_state_s s = new internal_state_s();
			strm.@internal = s;
			s.strm = strm;
			s.wrap = wrap;
			s.w_bits = windowBits;
			// With windowBits 15 and memLevel 8: w_size 32768 and w_mask 32767, hash_bits 15 and
			// hash_size 32768, hash_shift (15+2)/3 = 5, and lit_bufsize 16384.
			s.w_size = 1 << s.w_bits;
			s.w_mask = s.w_size - 1;
			s.hash_bits = memLevel + 7;
			s.hash_size = 1 << s.hash_bits;
			s.hash_mask = s.hash_size - 1;
			s.hash_shift = (s.hash_bits + MIN_MATCH - 1) / MIN_MATCH;
			s.window = strm.zalloc(strm.AppData, s.w_size, 2);
			s.prev = new ushort[s.w_size];
			s.head = new ushort[s.hash_size];
			s.lit_bufsize = 1 << (memLevel + 6); /* 16K elements by default */
			s.pending_buf = strm.zalloc(strm.AppData, s.lit_bufsize, 4);
			s.level = level;
			s.strategy = strategy;
			s.method = (byte)method;

			/* deflateReset */
			strm.total_in = strm.total_out = 0;
			strm.data_type = 2; /* Z_UNKNOWN */
			s.pending = 0;
			// Status starts at INIT_STATE only when a wrapper is used, and BUSY_STATE otherwise.
			s.status = s.wrap != 0 ? INIT_STATE : BUSY_STATE;
			strm.adler = 1;
			s.last_flush = SBZCommonUnit.__Global.Z_NO_FLUSH;
			return SBZCommonUnit.__Global.Z_OK;
		}
	}
}
