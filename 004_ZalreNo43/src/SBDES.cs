/*
 * Implements the core of a DES block cipher over two 32-bit halves. IPERM and FPERM rearrange bits
 * before and after the rounds. RawProcessBlock runs the rounds through the SpBox lookup tables
 * with an expanded key. The Initialize methods prepare a TDESContext for CBC use. The rotate
 * helpers underlie all of them.
 */
using System;
using System.Runtime.InteropServices;

namespace SBDES {
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)] public partial class __Global {
		public const int TDESBufferSize = 8;
		public const int TDESKeySize = 8;
		public const int TDESExpandedKeySize = 32 * 24;
		public const int T3DESBufferSize = 8;
		public const int T3DESKeySize = 24;
		public const int T3DESExpandedKeySize = 288 * 8;

		/// <summary>
		/// C# masks shift counts to five bits, so a y of 0 returns x unchanged instead of failing;
		/// callers here pass 1 to 20.
		/// </summary>
		internal static uint rotlFixed(uint x, ushort y ) {
			uint Result = ( x << y ) | ( x >> ( 32 - y ) );
			return Result;
		}

		internal static uint rotrFixed(uint x, ushort y ) {
			uint Result = ( x >> y ) | ( x << ( 32 - y ) );
			return Result;
		}

		/// <summary>
		/// Reverses byte order. For 0x11223344, rotating right 8 and masking gives 0x44002200, and
		/// rotating left 8 and masking gives 0x00330011. OR-ing the two yields 0x44332211.
		/// </summary>
		internal static uint byteReverse(uint value ) {
			uint Result = ( ( rotrFixed(value, 8) & 0xff00ff00 ) | ( rotlFixed(value, 8) & 0x00ff00ff ) );
			return Result;
		}

		/// <summary>
		/// RawProcessBlock indexes this as eight tables by the low six bits of a key-mixed byte, so
		/// it must hold eight tables of at least 64 entries each before that method runs.
		/// </summary>
		internal static readonly uint[][] SpBox;

        /// <summary>
        /// Performs five mask-and-swap steps between the halves, changing both halves in place. In
        /// each step a rotation lines bits up, and the bits selected by the mask are then exchanged
        /// between the halves.
        /// </summary>
        public static void IPERM(ref uint left, ref uint right) {
		    uint work;

		    right = rotlFixed( right, 4 );
		    work = left ^ right;
		    work &= 0xF0F0F0F0;
		    left ^= work;
		    right = rotrFixed( right ^ work, 20 );

		    work = left ^ right;
		    work &= 0xFFFF0000;
		    left ^= work;
		    right = rotrFixed( right ^ work, 18 );

		    work = left ^ right;
		    work &= 0x33333333;
		    left ^= work;
		    right = rotrFixed( right ^ work, 6 );

		    work = left ^ right;
		    work &= 0x00FF00FF;
		    left ^= work;
		    right = rotlFixed( right ^ work, 9 );

		    work = left ^ right;
		    work &= 0xAAAAAAAA;
		    left = rotlFixed( left ^ work, 1 );
		    right ^= work;
        }

        /// <summary>
        /// Uses the same masks as IPERM in reverse order, with the roles of left and right
        /// exchanged.
        /// </summary>
        public static void FPERM(ref uint left, ref uint right) {
		    uint work;

		    right = rotrFixed( right, 1 );
		    work = left ^ right;
		    work &= 0xAAAAAAAA;
		    right ^= work;
		    left = rotrFixed( left ^ work, 9 );

		    work = left ^ right;
		    work &= 0x00FF00FF;
		    right ^= work;
		    left = rotlFixed( left ^ work, 6 );

		    work = left ^ right;
		    work &= 0x33333333;
		    right ^= work;
		    left = rotlFixed( left ^ work, 18 );

		    work = left ^ right;
		    work &= 0xFFFF0000;
		    right ^= work;
		    left = rotlFixed( left ^ work, 20 );

		    work = left ^ right;
		    work &= 0xF0F0F0F0;
		    right ^= work;
		    left = rotrFixed( left ^ work, 4 );
        }

        /// <summary>
        /// Each loop pass is two Feistel rounds, so the eight passes give sixteen rounds. Pass n
        /// consumes ExpandedKey words 4n to 4n+3, 32 words in all. Within a round, the half rotated
        /// right by four feeds boxes 6, 4, 2 and 0 from the low six bits of each byte, and the
        /// unrotated half feeds boxes 7, 5, 3 and 1.
        /// </summary>
        public static void RawProcessBlock(ref uint l_, ref uint r_, uint[] ExpandedKey) {
            uint left =  l_;
		    uint right = r_;
		    uint work;

		    for ( int n = 0; n <= 7; ++n ) 
            {

			    work = rotrFixed( right, 4 ) ^ ExpandedKey[4*n+0];
			    left = left ^ SpBox[6][work & 0x3f] ^ SpBox[4][(work >> 8) & 0x3f] 
				    ^ SpBox[2][(work >> 16) & 0x3f] ^ SpBox[0][(work >> 24) & 0x3f];
			    work = right ^ ExpandedKey[4*n+1];
			    left = left ^ SpBox[7][work & 0x3f] ^ SpBox[5][(work >> 8) & 0x3f] 
				    ^ SpBox[3][(work >> 16) & 0x3f] ^ SpBox[1][(work >> 24) & 0x3f];

			    work = rotrFixed( left, 4 ) ^ ExpandedKey[4*n+2];
			    right = right ^ SpBox[6][work & 0x3f] ^ SpBox[4][(work >> 8) & 0x3f] 
				 ^ SpBox[2][(work >> 16) & 0x3f] ^ SpBox[0][(work >> 24) & 0x3f];
			    work = left ^ ExpandedKey[4*n+3];
			    right = right ^ SpBox[7][work & 0x3f] ^ SpBox[5][(work >> 8) & 0x3f] 
				    ^ SpBox[3][(work >> 16) & 0x3f] ^ SpBox[1][(work >> 24) & 0x3f];
		    }
            
		    // The results are written back only after all rounds finish, so the caller's halves
		    // stay untouched if an index throws midway.
		    l_ = left;
		    r_ = right;
        }

        public static void InitializeEncryptionCBC(ref TDESContext Context, byte[] Key, byte[] InitVector) {
            // Normalizes the context before its fields are overwritten. The key schedule is then
            // copied into ExpandedKeyEx, and the first eight bytes of InitVector become the
            // chaining vector, so a shorter vector makes BlockCopy throw. TailLen is cleared so no
            // partial block carries over.
            CorrectDESContext(ref Context);

            ExpandKeyForEncryption(Key, out Context.ExpandedKey);
            SBUtils.__Global.Move(Context.ExpandedKey, 0, Context.ExpandedKeyEx, 0, TDESExpandedKeySize);
		    Buffer.BlockCopy(InitVector, 0, Context.Vector, 0, 8);
            Context.TailLen = 0; 
        }

        public static void InitializeDecryptionCBC(ref TDESContext Context, byte[] Key, byte[] InitVector) {
  		    CorrectDESContext(ref Context);

		    // Same steps as the encryption setup, except that the decryption key schedule is
		    // built.
		    ExpandKeyForDecryption(Key, out Context.ExpandedKey);
		    SBUtils.__Global.Move(Context.ExpandedKey, 0, Context.ExpandedKeyEx, 0, TDESExpandedKeySize);
		    Buffer.BlockCopy(InitVector, 0, Context.Vector, 0, 8);
		    Context.TailLen = 0;
        }       
    }
}
