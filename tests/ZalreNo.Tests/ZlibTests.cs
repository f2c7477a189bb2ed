/*
 * Compresses sample data with DeflateStream and feeds it, raw or inside a zlib wrapper, to the
 * library's inflate. The input and output steps are sized so a stream must pause and resume
 * mid-block. The tests compare the decoded bytes and counters, check uncompress on a whole stream,
 * and check the errors reported for damaged headers, blocks and checksums. The last test checks
 * the state that the compression set-up stores.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using SBZCommonUnit;
using Xunit;
using Z = SBZUncompressUnit.__Global;

namespace ZalreNo.Tests
{
	// Decompression by ZalreNo's inflate of what Mono's DeflateStream writes
	public class ZlibTests
	{
		static byte[] Sample(string Kind)
		{
			switch (Kind)
			{
				case "text":
					// Repeating lines give long matches, and the fixed seed below makes the random
					// case the same on every run.
					return Encoding.ASCII.GetBytes(string.Concat(Enumerable.Range(0, 3000).Select(i => "line " + (i * 7919 % 1000) + " of the sample text\n")));
				case "zeros":
					return new byte[70000];
				default:
					byte[] R = new byte[100000];
					new Random(3).NextBytes(R);
					return R;
			}
		}

		static byte[] Deflate(byte[] Data, CompressionLevel Level)
		{
			var Out = new MemoryStream();
			// leaveOpen keeps Out usable after disposal, and disposing flushes the final block.
			using (var D = new DeflateStream(Out, Level, true))
				D.Write(Data, 0, Data.Length);
			return Out.ToArray();
		}

		// zlib wrapper: header 78 9C, the deflate data, Adler-32 of the data big-endian
		static byte[] Wrap(byte[] Raw, byte[] Data)
		{
			// Adler-32 works modulo 65521, with A starting at 1 and B at 0. The header 78 9C is
			// valid because 0x789C is a multiple of 31.
			uint A = 1, B = 0;
			foreach (byte X in Data)
			{
				A = (A + X) % 65521;
				B = (B + A) % 65521;
			}
			uint Adler = B << 16 | A;
			return new byte[] { 0x78, 0x9c }.Concat(Raw).Concat(new[] { (byte)(Adler >> 24), (byte)(Adler >> 16), (byte)(Adler >> 8), (byte)Adler }).ToArray();
		}

		// feeds In by InStep bytes and takes output by OutStep bytes until the stream ends
		static int Inflate(ref SBZlib.TZlibContext Context, byte[] In, int InStep, int OutStep, MemoryStream Output)
		{
			int Ret = 0, Fed = 0;
			byte[] Buf = new byte[OutStep];
			TZStreamRec S = Context.strm;
			// next_in is set once, and each round only raises avail_in, so inflate's own position
			// tracks what it has consumed. Counters are set and read through S while inflate gets
			// Context.strm, so the two must be one record.
			S.next_in = In;
			while (true)
			{
				int Add = Math.Min(InStep, In.Length - Fed);
				S.avail_in += Add;
				Fed += Add;
				S.next_out = Buf;
				S.next_out_index = 0;
				S.avail_out = OutStep;
				// Z_FINISH is passed only once every byte has been made available.
				Ret = Z.inflate(ref Context.strm, Fed == In.Length ? SBZCommonUnit.__Global.Z_FINISH : SBZCommonUnit.__Global.Z_NO_FLUSH);
				Output.Write(Buf, 0, OutStep - S.avail_out);
				if (Ret != SBZCommonUnit.__Global.Z_OK && Ret != SBZCommonUnit.__Global.Z_BUF_ERROR)
					return Ret;
				// When all input is fed and output space is left, Z_BUF_ERROR means no further
				// progress is possible, so the loop stops.
				if (Ret == SBZCommonUnit.__Global.Z_BUF_ERROR && Fed == In.Length && S.avail_out != 0)
					return Ret;
			}
		}

		[Theory]
		[InlineData("text", CompressionLevel.Optimal, false, 1 << 20, 1 << 20)]
		[InlineData("zeros", CompressionLevel.Optimal, true, 7, 13)]
		[InlineData("random", CompressionLevel.NoCompression, false, 1000, 4096)]
		[InlineData("text", CompressionLevel.Optimal, true, 7, 13)]
		[InlineData("random", CompressionLevel.Optimal, true, 333, 65536)]
		public void InflateDecodesDeflateStreamOutput(string Kind, CompressionLevel Level, bool ZLib, int InStep, int OutStep)
		{
			byte[] Data = Sample(Kind), Raw = Deflate(Data, Level);
			var C = new SBZlib.TZlibContext();
			SBZlib.__Global.InitializeDecompressionEx(ref C, ZLib);
			var Out = new MemoryStream();
			Assert.Equal(SBZCommonUnit.__Global.Z_STREAM_END, Inflate(ref C, ZLib ? Wrap(Raw, Data) : Raw, InStep, OutStep, Out));
			Assert.Equal(Data, Out.ToArray());
			Assert.Equal(Data.Length, C.strm.total_out);
			SBZlib.__Global.FinalizeDecompressionEx(ref C);
		}

		[Fact]
		public void UncompressTakesAWholeZlibStream()
		{
			byte[] Data = Sample("text"), Z1 = Wrap(Deflate(Data, CompressionLevel.Optimal), Data);
			byte[] Dest = new byte[Data.Length + 10];
			uint DestLen = (uint)Dest.Length;
			// DestLen goes in as the buffer's capacity and comes back as the number of bytes
			// written.
			Assert.Equal(SBZCommonUnit.__Global.Z_OK, Z.uncompress(ref Dest, ref DestLen, Z1, (uint)Z1.Length));
			Assert.Equal((uint)Data.Length, DestLen);
			Assert.Equal(Data, Dest.Take(Data.Length).ToArray());

			// too small a buffer
			Dest = new byte[100];
			DestLen = 100;
			Assert.Equal(SBZCommonUnit.__Global.Z_BUF_ERROR, Z.uncompress(ref Dest, ref DestLen, Z1, (uint)Z1.Length));
		}

		// a wrong check value, a wrong header and a reserved block type are refused
		[Theory]
		[InlineData(-1, "incorrect data check")]
		[InlineData(0, "incorrect header check")]
		[InlineData(2, "invalid block type")]
		public void InflateRefusesDamagedStreams(int Index, string Message)
		{
			byte[] Data = Sample("text"), Z1 = Wrap(Deflate(Data, CompressionLevel.Optimal), Data);
			// -1 flips a bit of the Adler-32 checksum. 0 turns the flag byte into 9D, which is no
			// longer a multiple of 31. 2 sets the block-type bits of the first deflate byte to 11,
			// the reserved type.
			if (Index < 0)
				Z1[Z1.Length - 1] ^= 1;
			else if (Index == 0)
				Z1[1] ^= 1;
			else
				Z1[2] |= 6;
			var C = new SBZlib.TZlibContext();
			// This set-up expects the zlib wrapper, which is why a bad header is reported.
			SBZlib.__Global.InitializeDecompression(ref C);
			Assert.Equal(SBZCommonUnit.__Global.Z_DATA_ERROR, Inflate(ref C, Z1, 1 << 20, 1 << 20, new MemoryStream()));
			Assert.Equal(Message, C.strm.msg);
		}

		// the compression set-up: zlib wrapper with levels 1..9 (else 6), raw with a 2^13 window
		[Fact]
		public void CompressionSetUpKeepsLevelAndWrapper()
		{
			var C = new SBZlib.TZlibContext();
			// A level of 12 is outside 1..9, so it falls back to 6.
			SBZlib.__Global.InitializeCompression(ref C, 12);
			var S = (SBZCompressUnit.internal_state_s)C.strm.@internal;
			Assert.Equal(6, S.level);
			Assert.Equal(1, S.wrap);
			var R = new SBZlib.TZlibContext();
			SBZlib.__Global.InitializeCompressionEx(ref R, 9);
			S = (SBZCompressUnit.internal_state_s)R.strm.@internal;
			Assert.Equal(9, S.level);
			Assert.Equal(0, S.wrap);
			Assert.Equal(1 << 13, S.w_size);
		}
	}
}
