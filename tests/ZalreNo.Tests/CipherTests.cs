/*
 * Checks ZalreNo's block and stream ciphers against known-answer vectors given in hex, decrypting
 * back where the API allows, and checks random data against System.Security.Cryptography
 * providers. Each cipher runs through a context struct passed by ref. An Initialize call sets the
 * key schedule and any chaining vector, and later Encrypt or Decrypt calls advance that state, so
 * a test re-initializes before starting a new chain. Several tests get plain single-block
 * encryption from a CFB set-up, which leaves the encrypted IV in the context's Vector. The Serpent
 * test finds internal methods by reflection.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using Xunit;

namespace ZalreNo.Tests
{
	// Block and stream ciphers of ZalreNo against their standards' vectors and Mono's own providers
	public class CipherTests
	{
		/// <summary>
		/// Parses hex into bytes after dropping spaces, two digits per byte. With an odd digit
		/// count the last digit is ignored, because Length / 2 rounds down, and a non-hex digit
		/// makes Convert.ToByte throw.
		/// </summary>
		internal static byte[] H(string Hex)
		{
			Hex = Hex.Replace(" ", "");
			return Enumerable.Range(0, Hex.Length / 2).Select(i => Convert.ToByte(Hex.Substring(i * 2, 2), 16)).ToArray();
		}

		/// <summary>
		/// Seeded System.Random output, so each test sees the same bytes on every run.
		/// </summary>
		static byte[] Random(int Size, int Seed)
		{
			byte[] Result = new byte[Size];
			new Random(Seed).NextBytes(Result);
			return Result;
		}

		/// <summary>
		/// Runs a platform SymmetricAlgorithm in CBC with no padding, so Data must be a whole
		/// number of blocks. It changes Mode and Padding on the instance passed in, and each call
		/// makes a new transform that starts from the IV given.
		/// </summary>
		static byte[] Mono(SymmetricAlgorithm Alg, byte[] Key, byte[] IV, byte[] Data, bool Encrypt)
		{
			Alg.Mode = CipherMode.CBC;
			Alg.Padding = PaddingMode.None;
			using (ICryptoTransform T = Encrypt ? Alg.CreateEncryptor(Key, IV) : Alg.CreateDecryptor(Key, IV))
				return T.TransformFinalBlock(Data, 0, Data.Length);
		}

		// FIPS-197 appendix C; the CFB set-up encrypts the IV with the expanded key
		[Theory]
		[InlineData("000102030405060708090a0b0c0d0e0f", "691f40f880bf48bf793a4bd923d220f5")]
		[InlineData("000102030405060708090a0b0c0d0e0f1011121314151617", "dd27950c3f53647dd30b3af6b202a354")]
		[InlineData("000102030405060708090a0b0c0d0e0f101112131415161718191a1b1c1d1e1f", "8e5643e4b6d455e6e406498aa8c135b1")]
		public void AesEncryptsFips197Block(string Key, string Cipher)
		{
			byte[] K = H(Key), P = H("00112233445566778899aabbccddeeff"), Out;
			// Any key length other than 16 or 24 bytes goes to the 256-bit context; the plaintext
			// P is passed as the IV, so Vector ends up holding its encryption.
			switch (K.Length)
			{
				case 16:
					var C128 = new SBAES.TAESContext128();
					SBAES.__Global.InitializeEncryptionCFB8128(ref C128, K, P);
					Out = C128.Vector;
					break;
				case 24:
					var C192 = new SBAES.TAESContext192();
					SBAES.__Global.InitializeEncryptionCFB8192(ref C192, K, P);
					Out = C192.Vector;
					break;
				default:
					var C256 = new SBAES.TAESContext256();
					SBAES.__Global.InitializeEncryptionCFB8256(ref C256, K, P);
					Out = C256.Vector;
					break;
			}
			Assert.Equal(H(Cipher), Out);
		}

		// FIPS 81 appendix C (CBC) and the same through Mono's DES
		[Fact]
		public void DesCbcMatchesFips81()
		{
			byte[] Key = H("0123456789abcdef"), IV = H("1234567890abcdef");
			byte[] Plain = System.Text.Encoding.ASCII.GetBytes("Now is the time for all ");
			byte[] Expected = H("e5c7cdde872bf27c43e934008c389c0f683788499a7c05f6");
			var C = new SBDES.TDESContext();
			SBDES.__Global.InitializeEncryptionCBC(ref C, Key, IV);
			byte[] Out = new byte[24];
			// 24 bytes is exactly three 8-byte DES blocks, so EncryptCBC must succeed and fill Out
			// completely.
			uint Size = 24;
			Assert.True(SBDES.__Global.EncryptCBC(ref C, Plain, ref Out, ref Size));
			Assert.Equal(Expected, Out);

			// A separate context for decryption, so it starts from the same IV instead of the
			// chaining state the encryption left behind.
			var D = new SBDES.TDESContext();
			SBDES.__Global.InitializeDecryptionCBC(ref D, Key, IV);
			byte[] Back = null;
			Size = 24;
			Assert.True(SBDES.__Global.DecryptCBC(ref D, Out, 24, ref Back, ref Size));
			Assert.Equal(Plain, Back);
		}

		[Fact]
		public void DesCbcRefusesPartialBlocks()
		{
			byte[] Out = null;
			uint OutSize = 7;
			var C = new SBDES.TDESContext();
			SBDES.__Global.InitializeEncryptionCBC(ref C, Random(8, 13), Random(8, 14));
			// Seven bytes is less than one 8-byte DES block, so EncryptCBC must refuse and return
			// false.
			Assert.False(SBDES.__Global.EncryptCBC(ref C, Random(7, 15), ref Out, ref OutSize));
		}

		// NIST SP 800-67 example (ECB, three keys): K1, K2, K3 one after another
		[Fact]
		public void TripleDesMatchesSp80067()
		{
			byte[] Key = H("0123456789abcdef23456789abcdef01456789abcdef0123");
			byte[] Plain = H("5468652071756663"), Cipher = H("a826fd8ce53b855f");
			var C = new SB3DES.T3DESContext();
			// With Plain as the IV, the CFB8 set-up leaves its encryption under all three keys in
			// Vector, which gives the one ECB block of the example.
			SB3DES.__Global.InitializeEncryptionCFB8(ref C, Key, Plain);
			Assert.Equal(Cipher, C.Vector);

			var D = new SB3DES.T3DESContext();
			// Only this context's ExpandedKeyEx schedule is used, so the zero IV plays no part;
			// running Encrypt with that schedule must turn the ciphertext back into Plain.
			SB3DES.__Global.InitializeDecryptionCBC(ref D, Key, new byte[8]);
			byte[] Back = null;
			SB3DES.__Global.Encrypt(Cipher, D.ExpandedKeyEx, ref Back);
			Assert.Equal(Plain, Back);
		}

		// SSH-1 3DES: DES-CBC with K1, then DES-CBC decryption with K2, then DES-CBC with K3, each with its own IV
		[Fact]
		public void Ssh3DesChainsThreeDesCbcAndKeepsItsInput()
		{
			byte[][] Keys = { Random(8, 1), Random(8, 2), Random(8, 3) };
			// Copy keeps the plaintext so the test can show that EncryptCBC leaves its input
			// unchanged.
			byte[] IV = new byte[8], Plain = Random(32, 4), Copy = (byte[])Plain.Clone();
			var C = new SBSSH3DES.TSSH3DESContext();
			C.Initialize();
			SBDES.__Global.InitializeEncryptionCBC(ref C.Context1, Keys[0], IV);
			// The middle stage is set up for decryption, to match the chain's encrypt, decrypt,
			// encrypt with K1, K2 and K3.
			SBDES.__Global.InitializeDecryptionCBC(ref C.Context2, Keys[1], IV);
			SBDES.__Global.InitializeEncryptionCBC(ref C.Context3, Keys[2], IV);
			byte[] Out = new byte[32];
			Assert.True(SBSSH3DES.__Global.EncryptCBC(ref C, Plain, Out, 32));
			Assert.Equal(Copy, Plain);

			var Des = new DESCryptoServiceProvider();
			// Built inside out: encrypt with K1, decrypt that result with K2, then encrypt with
			// K3. Each stage is a separate call that starts from the zero IV.
			byte[] Expected = Mono(Des, Keys[2], IV, Mono(Des, Keys[1], IV, Mono(Des, Keys[0], IV, Plain, true), false), true);
			Assert.Equal(Expected, Out);

			var D = new SBSSH3DES.TSSH3DESContext();
			D.Initialize();
			// The decrypting context flips each stage's direction: decryption with K1 and K3,
			// encryption with K2.
			SBDES.__Global.InitializeDecryptionCBC(ref D.Context1, Keys[0], IV);
			SBDES.__Global.InitializeEncryptionCBC(ref D.Context2, Keys[1], IV);
			SBDES.__Global.InitializeDecryptionCBC(ref D.Context3, Keys[2], IV);
			byte[] Back = null;
			uint Size = 32;
			Assert.True(SBSSH3DES.__Global.DecryptCBC(ref D, Out, 32, ref Back, ref Size));
			Assert.Equal(Plain, Back);
		}

		// Eric Young's Blowfish vectors (ECB) and his CBC vector
		[Theory]
		[InlineData("0000000000000000", "0000000000000000", "4ef997456198dd78")]
		public void BlowfishEcbMatchesReferenceVectors(string Key, string Plain, string Cipher)
		{
			// ECB keeps no chaining state, so one context serves both directions; Size is 8, one
			// Blowfish block.
			var C = new SBBlowfish.TSBBlowfishContext();
			SBBlowfish.__Global.Initialize(ref C, H(Key));
			byte[] Out = new byte[8], Back = new byte[8];
			uint Size = 8;
			Assert.True(SBBlowfish.__Global.EncryptECB(ref C, H(Plain), ref Out, ref Size));
			Assert.Equal(H(Cipher), Out);
			Assert.True(SBBlowfish.__Global.DecryptECB(ref C, Out, ref Back, ref Size));
			Assert.Equal(H(Plain), Back);
		}

		[Fact]
		public void BlowfishCbcAndSwappedCbc()
		{
			byte[] Key = H("0123456789abcdeff0e1d2c3b4a59687"), IV = H("fedcba9876543210");
			byte[] Plain = H("37363534333231204e6f77206973207468652074696d6520666f722000000000");
			var C = new SBBlowfish.TSBBlowfishContext();
			SBBlowfish.__Global.InitializeCBC(ref C, Key, IV);
			byte[] Out = new byte[32];
			uint Size = 0;
			SBBlowfish.__Global.EncryptCBC(ref C, Plain, 32, Out, ref Size);
			Assert.Equal(H("6b77b4d63006dee605b156e27403979358deb9e7154616d959f1652bd5ff92cc"), Out);

			// the swapped form reverses each 32-bit word before and after
			byte[] Swapped = new byte[32], SwappedOut = new byte[32];
			// i ^ 3 maps 0 to 3, 1 to 2, 4 to 7 and so on, reversing the bytes inside each 4-byte
			// word.
			for (int i = 0; i < 32; i++)
				Swapped[i] = Plain[i ^ 3];
			// Re-initializing restores the IV, because the first run advanced the chaining state.
			SBBlowfish.__Global.InitializeCBC(ref C, Key, IV);
			SBBlowfish.__Global.EncryptCBCSwap(ref C, Swapped, 32, SwappedOut, ref Size);
			// With the input and output both swapped, each word of the swapped output must equal
			// the plain CBC output with its bytes reversed.
			for (int i = 0; i < 32; i++)
				Assert.Equal(Out[i ^ 3], SwappedOut[i]);
		}

		// RFC 2144 appendix B.1, 128-bit key
		[Fact]
		public void Cast128MatchesRfc2144()
		{
			byte[] Key = H("0123456712345678234567893456789a"), Plain = H("0123456789abcdef"), Out = new byte[8], Back = new byte[8];
			var C = new SBCAST128.TCAST128Context();
			SBCAST128.__Global.InitializeEncryptionECB(ref C, Key);
			// Encrypt16 and Decrypt16 take the output buffer first, then the input, then the
			// expanded key.
			SBCAST128.__Global.Encrypt16(Out, Plain, ref C.ExpandedKey);
			Assert.Equal(H("238b4fe5847e44b2"), Out);
			SBCAST128.__Global.Decrypt16(Back, Out, ref C.ExpandedKey);
			Assert.Equal(Plain, Back);
		}

		// The IDEA paper's vector, through the CFB set-up and the decryption key schedule
		[Fact]
		public void IdeaMatchesReferenceVector()
		{
			byte[] Key = H("00010002000300040005000600070008"), Plain = H("0000000100020003"), Back;
			var C = new SBIDEA.TIDEAContext();
			// As with AES, the CFB set-up encrypts the IV, here the reference plaintext, into
			// Vector.
			SBIDEA.__Global.InitializeEncryptionCFB(ref C, Key, Plain);
			Assert.Equal(H("11fbed2b01986de5"), C.Vector);
			ushort[] Dk;
			// The decryption schedule is derived from the encryption one, and Encrypt with it must
			// undo the block encryption.
			SBIDEA.__Global.ExpandKeyForDecryption(C.ExpandedKey, out Dk);
			SBIDEA.__Global.Encrypt(C.Vector, Dk, out Back);
			Assert.Equal(Plain, Back);
		}

		// RFC 6229 key stream at offsets 0 and 16 (encrypting zeros), in two chunks
		[Theory]
		[InlineData("0102030405", "b239c024f7255d9d711e9f0e9db7f258bdcbe6b2684cca10e2803f05bd628b29")]
		public void Rc4MatchesRfc6229(string Key, string Stream)
		{
			var C = new SBRC4.TRC4Context();
			SBRC4.__Global.Initialize(ref C, H(Key));
			byte[] A = null, B = null;
			// Both calls use the same context, so the second 16 bytes continue the key stream
			// instead of restarting it. Encrypting zeros makes the output the key stream itself.
			SBRC4.__Global.Encrypt(ref C, new byte[16], ref A, 16);
			SBRC4.__Global.Encrypt(ref C, new byte[16], ref B, 16);
			Assert.Equal(H(Stream), A.Concat(B).ToArray());
		}

		// NESSIE set 1 vector 0 (key 80 00.., zero block; NESSIE byte order); the ECB functions are internal
		[Theory]
		[InlineData("80000000000000000000000000000000", "269d5c616d0aca88c38fbd3e40ea2f7c")]
		[InlineData("8000000000000000000000000000000000000000000000000000000000000000", "a2d95b581863c6be82c0ee9da2c90eb8")]
		public void SerpentMatchesNessieVectors(string Key, string Cipher)
		{
			// EncryptBlockECB and DecryptBlockECB are non-public, so they are looked up by name.
			// Renaming either makes GetMethod return null and the Invoke call throw.
			var T = typeof(SBSerpent.__Global);
			var Flags = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic;
			uint[,] Expanded = null;
			SBSerpent.__Global.ExpandKeyForEncryption(H(Key), ref Expanded);
			byte[] Out = new byte[16], Back = new byte[16];
			// The arguments are input, output and expanded key; the output array is filled in
			// place, so Out holds the result after Invoke.
			T.GetMethod("EncryptBlockECB", Flags).Invoke(null, new object[] { new byte[16], Out, Expanded });
			Assert.Equal(H(Cipher), Out);
			T.GetMethod("DecryptBlockECB", Flags).Invoke(null, new object[] { Out, Back, Expanded });
			Assert.Equal(new byte[16], Back);
		}

		// Twofish paper's vectors (zero block), ECB both ways, and CBC decryption
		[Theory]
		[InlineData("00000000000000000000000000000000", "9f2e13df9556236de116b17bd24fe328")]
		[InlineData("0123456789abcdeffedcba98765432100011223344556677", "cf521ea4a8479d5efebf4ce9333cf6a8")]
		[InlineData("0123456789abcdeffedcba987654321000112233445566778899aabbccddeeff", "37fa657e7e6f949f77c28e5e59badbe8")]
		public void TwofishMatchesReferenceVectors(string Key, string Cipher)
		{
			var C = new SBTwofish.TTwofishContext();
			// The CBC set-up with a zero IV only prepares the key here, since ECB uses no IV.
			SBTwofish.__Global.InitializeEncryptionCBC(ref C, H(Key), new byte[16]);
			byte[] Out = new byte[16], Back = new byte[16];
			uint Size = 16;
			Assert.True(SBTwofish.__Global.EncryptECB(ref C, new byte[16], ref Out, ref Size));
			Assert.Equal(H(Cipher), Out);
			Assert.True(SBTwofish.__Global.DecryptECB(ref C, Out, ref Back, ref Size));
			Assert.Equal(new byte[16], Back);

			byte[] IV = Random(16, 9), Plain = new byte[16];
			// CBC decryption of E(0) gives D(E(0)) XOR IV, which is 0 XOR IV, so the plaintext
			// must equal the random IV.
			SBTwofish.__Global.InitializeDecryptionCBC(ref C, H(Key), IV);
			SBTwofish.__Global.DecryptCBC(ref C, Out, 16, Plain, ref Size);
			Assert.Equal(IV, Plain);
		}

		// RFC 2268 section 6: RC2-CBC parameters, the version standing for the effective key bits
		[Theory]
		[InlineData(40, "300e020200a004080001020304050607")]
		[InlineData(64, "300d0201780408" + "0001020304050607")]
		[InlineData(128, "300d02013a0408" + "0001020304050607")]
		[InlineData(32, "300a0408" + "0001020304050607")]
		[InlineData(512, "300e0202020004080001020304050607")]
		public void Rc2ParametersRoundTrip(int KeyBits, string Der)
		{
			byte[] IV = H("0001020304050607"), Params = null, ReadIV = null;
			// WriteASN1Params must produce exactly the DER given, and ParseASN1Params must return
			// the same key bits and IV from it.
			SBRC2.__Global.WriteASN1Params(IV, KeyBits, ref Params);
			Assert.Equal(H(Der), Params);
			int ReadBits = 0;
			Assert.True(SBRC2.__Global.ParseASN1Params(Params, ref ReadIV, ref ReadBits));
			Assert.Equal(KeyBits, ReadBits);
			Assert.Equal(IV, ReadIV);
		}

		[Fact]
		public void Rc2ParametersRefuseUnknownVersion()
		{
			byte[] IV = null;
			int Bits = 0;
			// A version field that maps to no known key size must make the parser return false.
			Assert.False(SBRC2.__Global.ParseASN1Params(H("300d0201070408" + "0001020304050607"), ref IV, ref Bits));
		}

		// byte-wise CFB with full-block feedback: the first block is P xor E(IV), then each cipher block is fed back
		[Fact]
		public void BlowfishAndIdeaCfbFeedBackWholeBlocks()
		{
			// 21 bytes is two whole 8-byte blocks plus a five-byte tail, so the last key stream
			// block is only partly used.
			byte[] Key = H("0123456789abcdeff0e1d2c3b4a59687"), IV = H("fedcba9876543210"), Plain = Random(21, 8);
			var C = new SBBlowfish.TSBBlowfishContext();
			SBBlowfish.__Global.InitializeCFB8(ref C, Key, IV);
			byte[] Out = new byte[21], Back = new byte[21];
			uint Size = 21;
			Assert.True(SBBlowfish.__Global.EncryptCFB8(ref C, Plain, ref Out, ref Size));
			var E = new SBBlowfish.TSBBlowfishContext();
			SBBlowfish.__Global.Initialize(ref E, Key);
			// Replays the mode by hand. Each key stream block is the ECB encryption of the
			// previous cipher block, starting from the IV; at i = 0, 8 and 16 it covers bytes 0-7,
			// 8-15 and 16-20.
			byte[] Block = IV;
			for (int i = 0; i < 21; i += 8)
			{
				byte[] Ks = new byte[8];
				uint EcbSize = 8;
				SBBlowfish.__Global.EncryptECB(ref E, Block, ref Ks, ref EcbSize);
				for (int j = i; j < Math.Min(i + 8, 21); j++)
					Assert.Equal(Plain[j] ^ Ks[j - i], Out[j]);
				Block = Out.Skip(i).Take(8).ToArray();
			}
			// Re-initializing resets the feedback to the IV before decrypting.
			SBBlowfish.__Global.InitializeCFB8(ref C, Key, IV);
			Assert.True(SBBlowfish.__Global.DecryptCFB8(ref C, Out, ref Back, ref Size));
			Assert.Equal(Plain, Back);

			byte[] IdeaKey = H("00010002000300040005000600070008"), IdeaPlain = Random(16, 10), IdeaOut = new byte[16], Ks0, Ks1;
			var I = new SBIDEA.TIDEAContext();
			SBIDEA.__Global.InitializeEncryptionCFB(ref I, IdeaKey, IV);
			Size = 16;
			Assert.True(SBIDEA.__Global.EncryptCFB(ref I, IdeaPlain, ref IdeaOut, ref Size));
			ushort[] Ek;
			SBIDEA.__Global.ExpandKeyForEncryption(IdeaKey, out Ek);
			// Sixteen bytes need two IDEA key stream blocks: E(IV), then E of the first 8
			// ciphertext bytes. XOR with the plaintext must give the output.
			SBIDEA.__Global.Encrypt(IV, Ek, out Ks0);
			SBIDEA.__Global.Encrypt(IdeaOut.Take(8).ToArray(), Ek, out Ks1);
			Assert.Equal(Ks0.Concat(Ks1).Select((K, j) => (byte)(K ^ IdeaPlain[j])).ToArray(), IdeaOut);
		}
	}
}
