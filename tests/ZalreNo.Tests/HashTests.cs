/*
 * Compares ZalreNo's digests and HMACs with published vectors and with the platform's
 * System.Security.Cryptography classes, always as lowercase hex strings. Digests come back either
 * as structures or as byte arrays, and both go through the Hex overloads so they compare alike.
 * Besides one-shot hashing, the tests feed data in pieces through context structs or
 * TElHashFunction and expect the same digest, which exercises how partial blocks are buffered
 * between calls. Data lengths and key sizes sit around block edges, where padding and key handling
 * change.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using SBHashFunction;
using SBHMAC;
using SBUtils;
using Xunit;

namespace ZalreNo.Tests
{
	// Hashes and HMACs of issue 7 against the standards' vectors and Mono's own implementations.
	public class HashTests
	{
		/// <summary>
		/// Algorithm identifiers for TElHashFunction and GetDigestSizeBits; they are constants so
		/// that they can appear in InlineData and in switch cases.
		/// </summary>
		const int SHA1 = 28929, MD5 = 28930, MD2 = 28931, SHA256 = 28932, SHA384 = 28933, SHA512 = 28934, SHA224 = 28935;

		static string Hex(byte[] B)
		{
			return string.Concat(B.Select(X => X.ToString("x2")));
		}

		/// <summary>
		/// StructureToByteArray turns a digest structure into its bytes, so structure and array
		/// results become the same kind of hex string.
		/// </summary>
		static string Hex(object Digest)
		{
			return Hex(SBUtils.__Global.StructureToByteArray(Digest));
		}

		static byte[] Bytes(string S)
		{
			return Encoding.ASCII.GetBytes(S);
		}

		static byte[] Random(int Length, int Seed)
		{
			byte[] B = new byte[Length];
			new Random(Seed).NextBytes(B);
			return B;
		}

		[Theory]
		[InlineData("", "d41d8cd98f00b204e9800998ecf8427e", "832cd7f19b4cdf250d8afa1762198e11")]
		[InlineData("12345678901234567890123456789012345678901234567890123456789012345678901234567890",
			"57edf4a22be3c955ac49da2e2107b67a", "d5f659e07599b6b3284f30165b8db853")]
		public void MD5AndMD2MatchRFC1321And1319(string Text, string MD5Hex, string MD2Hex)
		{
			byte[] B = Bytes(Text);
			Assert.Equal(MD5Hex, Hex(SBMD.__Global.HashMD5(B)));
			// HashMD2 takes the length explicitly, while HashMD5 takes only the array.
			Assert.Equal(MD2Hex, Hex(SBMD.__Global.HashMD2(B, (uint)B.Length)));
		}

		[Theory]
		[InlineData("", "da39a3ee5e6b4b0d3255bfef95601890afd80709", "d1dc3ed5f1530ad89aa06a2c04209f7bf0e6bb755320e50f58352b4d")]
		[InlineData("abc", "a9993e364706816aba3e25717850c26c9cd0d89d", "235324c792efa172032a768b1460757474b12e22f8fd6aaf1ed3782b")]
		[InlineData("abcdbcdecdefdefgefghfghighijhijkijkljklmklmnlmnomnopnopq", "84983e441c3bd26ebaae4aa1f95129e5e54670f1",
			"7525b0f9b028ec2998a7f8f9e0ccc55a11c56d284496a089c02ea99b")]
		public void SHA1AndSHA224MatchFIPS180(string Text, string SHA1Hex, string SHA224Hex)
		{
			byte[] B = Bytes(Text);
			Assert.Equal(SHA1Hex, Hex(SBSHA.__Global.HashSHA1(B)));
			// This SHA-224 overload takes the text itself rather than its bytes.
			Assert.Equal(SHA224Hex, Hex(SBSHA2.__Global.HashSHA224(Text)));
		}

		[Theory]
		[InlineData(0)]
		[InlineData(55)]
		[InlineData(56)]
		[InlineData(64)]
		[InlineData(111)]
		[InlineData(112)]
		public void OneShotHashesMatchMono(int Length)
		{
			// 55 bytes is the longest message whose padding fits one 64-byte block (55 + 1 marker
			// byte + 8 length bytes = 64); 56 spills into a second block and 64 fills one exactly.
			// 111 and 112 are the same edge for the 128-byte SHA-384 and SHA-512 blocks with their
			// 16-byte length. Each length also seeds its own data.
			byte[] B = Random(Length, Length);
			Assert.Equal(Hex(new MD5CryptoServiceProvider().ComputeHash(B)), Hex(SBMD.__Global.HashMD5(B)));
			Assert.Equal(Hex(new SHA1Managed().ComputeHash(B)), Hex(SBSHA.__Global.HashSHA1(B)));
			Assert.Equal(Hex(new SHA256Managed().ComputeHash(B)), Hex(SBSHA2.__Global.HashSHA256(B, 0, (uint)Length)));
			Assert.Equal(Hex(new SHA384Managed().ComputeHash(B)), Hex(SBSHA2.__Global.HashSHA384(B, 0, (uint)Length)));
			Assert.Equal(Hex(new SHA512Managed().ComputeHash(B)), Hex(SBSHA2.__Global.HashSHA512(B, 0, (uint)Length)));
			Assert.Equal(Hex(new RIPEMD160Managed().ComputeHash(B)), Hex(SBRIPEMD.__Global.HashRMD160(B)));
		}

		[Fact]
		public void CRC32GivesTheStandardCheckValue()
		{
			// Offset 1 and length 9 skip the leading x, so the result also shows that the offset
			// is honored.
			Assert.Equal(0xCBF43926u, SBCRC.__Global.CRC32(Bytes("x123456789"), 1, 9));
		}

		// 256 MB of zeros (md5sum's digest) is 2^31 bits: the encoded length must not wrap or sign-extend
		[Fact]
		public void OneShotMD5EncodesTheBitLengthOf256MB()
		{
			Assert.Equal("1f5039e50bd66b290c56684d8550c6c2", Hex(SBMD.__Global.HashMD5(new byte[256 << 20])));
		}

		// Streaming in uneven pieces through TElHashFunction gives the one-shot digest of each algorithm
		[Theory]
		[InlineData(SHA384, 0)]
		[InlineData(SHA512, 0)]
		[InlineData(MD2, 300)]
		[InlineData(MD5, 300)]
		[InlineData(SHA1, 300)]
		[InlineData(SHA224, 300)]
		[InlineData(SHA256, 300)]
		[InlineData(SHA384, 300)]
		[InlineData(SHA512, 300)]
		public void HashFunctionStreamsLikeTheOneShotHash(int Algorithm, int Length)
		{
			// The algorithm id doubles as the seed, so each algorithm hashes different data.
			byte[] B = Random(Length, Algorithm);
			string Expected;
			// MD2 and SHA-224 take their expected digest from the library's own one-shot function;
			// the other algorithms take theirs from platform classes.
			switch (Algorithm)
			{
				case MD2: Expected = Hex(SBMD.__Global.HashMD2(B, (uint)Length)); break;
				case MD5: Expected = Hex(new MD5CryptoServiceProvider().ComputeHash(B)); break;
				case SHA1: Expected = Hex(new SHA1Managed().ComputeHash(B)); break;
				case SHA224: Expected = Hex(SBSHA2.__Global.HashSHA224(B, 0, (uint)Length)); break;
				case SHA256: Expected = Hex(new SHA256Managed().ComputeHash(B)); break;
				case SHA384: Expected = Hex(new SHA384Managed().ComputeHash(B)); break;
				default: Expected = Hex(new SHA512Managed().ComputeHash(B)); break;
			}
			TElHashFunction F = new TElHashFunction(Algorithm);
			// Input given before Reset must be discarded, or the final digest would differ.
			F.Update(Random(10, 1), 0, 10);
			F.Reset();
			// Piece sizes cycle. For 300 bytes they run 1 + 7 + 63 + 65 + 129 = 265, then 35,
			// reaching 300 exactly, with pieces smaller than, near and larger than 64- and
			// 128-byte blocks. At length 0 the loop never runs and Finish works on empty input.
			int[] Pieces = { 1, 7, 63, 65, 129, 35 };
			int Pos = 0;
			for (int I = 0; Pos < Length; I++)
			{
				int N = Math.Min(Pieces[I % Pieces.Length], Length - Pos);
				F.Update(B, Pos, N);
				Pos += N;
			}
			byte[] Digest = F.Finish();
			Assert.Equal(Expected, Hex(Digest));
			// The digest length in bits must match what GetDigestSizeBits reports for the same id.
			Assert.Equal(TElHashFunction.GetDigestSizeBits(Algorithm), Digest.Length * 8);
		}

		[Fact]
		public void HashFunctionRefusesAnUnknownAlgorithm()
		{
			// An unsupported id is refused three ways: IsAlgorithmSupported is false, the size
			// lookup gives -1 and the constructor throws.
			Assert.False(TElHashFunction.IsAlgorithmSupported(12345));
			Assert.Equal(-1, SBUtils.__Global.GetDigestSizeBits(12345));
			Assert.Throws<EElHashFunctionUnsupportedError>(() => new TElHashFunction(12345));
		}

		[Fact]
		public void StreamingMD5SHA1AndRIPEMDMatchOneShot()
		{
			byte[] B = Random(1000, 5);
			SBMD.TMD5Context M = default;
			SBSHA.TSHA1Context S = default;
			SBRIPEMD.TRMD160Context R = default;
			SBMD.__Global.InitializeMD5(ref M);
			SBSHA.__Global.InitializeSHA1(ref S);
			SBRIPEMD.__Global.InitializeRMD160(ref R);
			// Ten pieces of 100 bytes; 100 is not a multiple of 64, so each call leaves a partial
			// block for the next one.
			for (int Pos = 0; Pos < B.Length; Pos += 100)
			{
				byte[] Part = B.Skip(Pos).Take(100).ToArray();
				SBMD.__Global.HashMD5(ref M, Part, 100);
				SBSHA.__Global.HashSHA1(ref S, Part, 100);
				SBRIPEMD.__Global.HashRMD160(ref R, Part);
			}
			Assert.Equal(Hex(new MD5CryptoServiceProvider().ComputeHash(B)), Hex(SBMD.__Global.FinalizeMD5(ref M)));
			Assert.Equal(Hex(new SHA1Managed().ComputeHash(B)), Hex(SBSHA.__Global.FinalizeSHA1(ref S)));
			Assert.Equal(Hex(new RIPEMD160Managed().ComputeHash(B)), Hex(SBRIPEMD.__Global.FinalizeRMD160(ref R)));
		}

		// Keys shorter than, equal to and longer than the block, messages across block edges
		[Theory]
		[InlineData(20, 8)]
		[InlineData(64, 100)]
		[InlineData(131, 200)]
		public void HMACsMatchMono(int KeyLength, int Length)
		{
			// 20 bytes is shorter than every block here, 64 equals the MD5, SHA-1 and SHA-256
			// block, and 131 exceeds even the 128-byte SHA-384 and SHA-512 block. The key length
			// seeds the key and the message length seeds the message.
			byte[] Key = Random(KeyLength, KeyLength), B = Random(Length, Length);

			TMACMD5Context M = default;
			SBHMAC.__Global.InitializeMACMD5(ref M, Key);
			// Splitting at byte 5 checks that two Hash calls give the same result as one. Every
			// message length here is at least 8, so Length - 5 stays positive.
			SBHMAC.__Global.HashMACMD5(ref M, B, 0, 5);
			SBHMAC.__Global.HashMACMD5(ref M, B, 5, Length - 5);
			Assert.Equal(Hex(new HMACMD5(Key).ComputeHash(B)), Hex(SBHMAC.__Global.FinalizeMACMD5(ref M)));

			TMACSHA1Context S = default;
			SBHMAC.__Global.InitializeMACSHA1(ref S, Key);
			SBHMAC.__Global.HashMACSHA1(ref S, B, 0, 5);
			SBHMAC.__Global.HashMACSHA1(ref S, B, 5, Length - 5);
			Assert.Equal(Hex(new HMACSHA1(Key).ComputeHash(B)), Hex(SBHMAC.__Global.FinalizeMACSHA1(ref S)));

			TMACSHA256Context S256 = default;
			SBHMAC.__Global.InitializeMACSHA256(ref S256, Key);
			SBHMAC.__Global.HashMACSHA256(ref S256, B, 0, Length);
			Assert.Equal(Hex(new HMACSHA256(Key).ComputeHash(B)), Hex(SBHMAC.__Global.FinalizeMACSHA256(ref S256)));

			// SHA-384 uses the SHA-512 context type, just as HMAC-SHA-224 below uses the SHA-256
			// one.
			TMACSHA512Context S384 = default, S512 = default;
			SBHMAC.__Global.InitializeMACSHA384(ref S384, Key);
			SBHMAC.__Global.HashMACSHA384(ref S384, B, 0, Length);
			Assert.Equal(Hex(new HMACSHA384(Key).ComputeHash(B)), Hex(SBHMAC.__Global.FinalizeMACSHA384(ref S384)));
			SBHMAC.__Global.InitializeMACSHA512(ref S512, Key);
			SBHMAC.__Global.HashMACSHA512(ref S512, B, 0, Length);
			Assert.Equal(Hex(new HMACSHA512(Key).ComputeHash(B)), Hex(SBHMAC.__Global.FinalizeMACSHA512(ref S512)));
		}

		// RFC 4231 test cases 1 and 6 (key longer than the block)
		[Theory]
		[InlineData(20, 0x0b, "Hi There", "896fb1128abbdf196832107cd49df33f47b4b1169912ba4f53684b22")]
		[InlineData(131, 0xaa, "Test Using Larger Than Block-Size Key - Hash Key First", "95e9a0db962095adaebe9b2d6f0dbce2d499f112f2d2b7273fa6870e")]
		public void HMACSHA224MatchesRFC4231(int KeyLength, int KeyByte, string Text, string Expected)
		{
			TMACSHA256Context C = default;
			// The key is KeyByte repeated KeyLength times; 131 bytes exceeds the 64-byte SHA-224
			// block, so that key is reduced by hashing.
			SBHMAC.__Global.InitializeMACSHA224(ref C, Enumerable.Repeat((byte)KeyByte, KeyLength).ToArray());
			SBHMAC.__Global.HashMACSHA224(ref C, Bytes(Text), 0, Text.Length);
			Assert.Equal(Expected, Hex(SBHMAC.__Global.FinalizeMACSHA224(ref C)));
		}
	}
}
