/*
 * Implements the CAST-128 cipher on 64-bit blocks with 16 rounds, plus setup for ECB, CBC and
 * CFB-8 use. Each Initialize method passes the context through CorrectCAST128Context and fills
 * Context.ExpandedKey by ExpandKey. CBC and CFB-8 also copy the 8-byte IV into Context.Vector, and
 * CFB-8 then replaces it with the IV encrypted under the key. Encrypt16 and Decrypt16 read 8
 * big-endian bytes as two 32-bit halves, run 16 Feistel rounds through the three round functions,
 * and store the halves in swapped order. Expanded-key entries 0 to 15 serve as masking words and
 * 16 to 31 as rotation counts.
 */
using System.Runtime.InteropServices;

namespace SBCAST128
{
[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
public partial class __Global
{

/// <summary>
/// Block size in bytes: every block routine reads and writes exactly 8 bytes from its start index.
/// </summary>
public const int TCAST128BufferSize = 8;
/// <summary>
/// Count of uint entries the block routines index: Km at 0..15 plus Kr at 16..31.
/// </summary>
public const int TCAST128ExpandedKeyLength = 32;
/// <summary>
/// Byte size of those 32 entries, 32 * 4 = 128.
/// </summary>
public const int TCAST128ExpandedKeySize = 128;

// ECB Mode

public static void InitializeEncryptionECB(ref TCAST128Context Context, byte[] Key)
{
	// ECB needs only the expanded key, which Encrypt16 walks in forward order.
	CorrectCAST128Context(ref Context);
	ExpandKey(Key, out Context.ExpandedKey); 
}

public static void InitializeDecryptionECB(ref TCAST128Context Context, byte[] Key)
{
	// Same steps as the encryption setup, because Decrypt16 reads the same expanded key from
	// indices 15 and 31 downward rather than needing a separate schedule.
	CorrectCAST128Context(ref Context);
	ExpandKey(Key, out Context.ExpandedKey);
}

// CBC Mode

public static void InitializeEncryptionCBC(ref TCAST128Context Context, byte[] Key, byte[] IV)
{
	CorrectCAST128Context(ref Context);
	ExpandKey(Key, out Context.ExpandedKey);

	// IV must hold at least 8 bytes and Context.Vector must have room for 8; only the first 8 IV
	// bytes are copied.
	SBUtils.__Global.Move(IV, 0, Context.Vector, 0, 8);
}

public static void InitializeDecryptionCBC(ref TCAST128Context Context, byte[] Key, byte[] IV)
{
	CorrectCAST128Context(ref Context);
	ExpandKey(Key, out Context.ExpandedKey);
	// Decryption starts from the same IV as chaining vector as encryption does.
	SBUtils.__Global.Move(IV, 0, Context.Vector, 0, 8);
}

// CFB-8 Mode

public static bool InitializeEncryptionCFB8(ref TCAST128Context Context, byte[] Key, byte[] IV)
{
	byte[] Temp;
	bool Result = true;

	CorrectCAST128Context(ref Context);
	// This call repeats CorrectCAST128Context and copies the raw IV into Vector, which the steps
	// below then overwrite.
	InitializeEncryptionCBC(ref Context, Key, IV);
	Temp = new byte[8];
	// CFB-8 runs the block cipher forward in both directions, so the first keystream block is the
	// encrypted IV, built in a temporary buffer before it replaces Vector.
	Encrypt16(Temp, IV, ref Context.ExpandedKey);
	SBUtils.__Global.Move(Temp, 0, Context.Vector, 0, 8);
	// Sets BytesLeft to the full block size of 8.
	Context.BytesLeft = 8;
	
	return Result;
}

public static bool InitializeDecryptionCFB8(ref TCAST128Context Context, byte[] Key, byte[] IV)
{
	bool Result = true;

	CorrectCAST128Context(ref Context);
	InitializeDecryptionCBC(ref Context, Key, IV);
	// Encrypts the IV straight into Context.Vector. Encrypt16 loads both input halves before
	// writing any output byte, so this works even though Vector already holds a copy of the IV.
	Encrypt16(Context.Vector, IV, ref Context.ExpandedKey);
	Context.BytesLeft = 8;
	return Result;
}

public static bool FinalizeEncryptionCFB8(ref TCAST128Context Context)
{
	// No state is changed; the result is always true.
	bool Result = true;	
	return Result;
}

public static bool FinalizeDecryptionCFB8(ref TCAST128Context Context)
{
	// No state is changed; the result is always true.
	bool Result = true;
	return Result;
}

// Internal functions.

internal static void CAST128Type1(ref uint Rc, uint D, uint Km, uint Kr)
{
uint TR;
	// Type 1 round function: adds key word Km to the half D modulo 2^32, rotates left by Kr, then
	// mixes the four bytes through the S-boxes.
	TR = Km + D;
	// C# masks uint shift counts to five bits. With Kr = 0 the right shift by 32 acts as a shift
	// by 0, giving TR | TR = TR, a correct zero rotation. With Kr = 8, 0x11223344 becomes
	// 0x22334411.
	TR = TR << (int)Kr | TR >> (int)(32 - Kr);

	// The top byte indexes S1 without a mask because TR >> 24 already lies in 0..255. Shifts bind
	// tighter than &, and the parentheses force ((S1 ^ S2) - S3) + S4 with wrap-around.
	Rc = (S1[TR >> 24] ^ S2[TR >> 16 & 255]) - S3[TR >> 8 & 255] + S4[TR & 255];
}

internal static void CAST128Type2(ref uint Rc, uint D, uint Km, uint Kr)
{
uint TR;
	// Type 2 combines key word and half by XOR instead of addition.
	TR = Km ^ D;
	TR = TR << (int)Kr | TR >> (int)(32 - Kr);

	// Without parentheses, C# precedence gives ((S1 - S2) + S3) ^ S4, because + and - bind tighter
	// than ^.
	Rc = S1[TR >> 24] - S2[TR >> 16 & 255] + S3[TR >> 8 & 255] ^ S4[TR & 255];
}

internal static void CAST128Type3(ref uint Rc, uint D, uint Km, uint Kr)
{
uint TR;
	// Type 3 subtracts the half from the key word, Km - D, wrapping modulo 2^32.
	TR = Km - D;
	TR = TR << (int)Kr | TR >> (int)(32 - Kr);

	// Evaluates as ((S1 + S2) ^ S3) - S4.
	Rc = (S1[TR >> 24] + S2[TR >> 16 & 255] ^ S3[TR >> 8 & 255]) - S4[TR & 255];
}

/// <summary>
/// Encrypts one 8-byte block from index 0 of Input into index 0 of Output. Both arrays need at
/// least 8 bytes, and ExpandedKey needs at least 32 entries.
/// </summary>
public static void Encrypt16(byte[] Output, byte[] Input, ref uint[] ExpandedKey)
{
uint L, R, TR, FR = default;
int KmIndex = 0;
// Round i takes Km from ExpandedKey[i] and Kr from ExpandedKey[16 + i], and both indices step up
// once per round.
int KrIndex = 16;

	// Big-endian load: bytes 01 02 03 04 give L = 0x01020304.
	L = (uint)Input[0] << 24 | (uint)Input[1] << 16 | (uint)Input[2] << 8 | (uint)Input[3];
	R = (uint)Input[4] << 24 | (uint)Input[5] << 16 | (uint)Input[6] << 8 | (uint)Input[7];

	unchecked 
	{
		// Each round saves the old right half, sets R = L ^ f(R) and moves the old R into L, the
		// usual Feistel swap.
		TR = R;

		CAST128Type1(ref FR, R, ExpandedKey[KmIndex], ExpandedKey[KrIndex]);

		R = L ^ FR;
		L = TR;

		KmIndex++;
		KrIndex++;

		TR = R;

		// Round functions cycle 1, 2, 3, so round n uses type ((n - 1) mod 3) + 1; round 16 gives
		// (15 mod 3) + 1 = 1.
		CAST128Type2(ref FR, R, ExpandedKey[KmIndex], ExpandedKey[KrIndex]);

		R = L ^ FR;
		L = TR;

		KmIndex++;
		KrIndex++;

		TR = R;

		CAST128Type3(ref FR, R, ExpandedKey[KmIndex], ExpandedKey[KrIndex]);

		R = L ^ FR;
		L = TR;

		KmIndex++;
		KrIndex++;

		TR = R;

		CAST128Type1(ref FR, R, ExpandedKey[KmIndex], ExpandedKey[KrIndex]);

		R = L ^ FR;
		L = TR;

		KmIndex++;
		KrIndex++;

		TR = R;

		CAST128Type2(ref FR, R, ExpandedKey[KmIndex], ExpandedKey[KrIndex]);

		R = L ^ FR;
		L = TR;

		KmIndex++;
		KrIndex++;

		TR = R;

		CAST128Type3(ref FR, R, ExpandedKey[KmIndex], ExpandedKey[KrIndex]);

		R = L ^ FR;
		L = TR;

		KmIndex++;
		KrIndex++;

		TR = R;

		CAST128Type1(ref FR, R, ExpandedKey[KmIndex], ExpandedKey[KrIndex]);

		R = L ^ FR;
		L = TR;

		KmIndex++;
		KrIndex++;

		TR = R;

		CAST128Type2(ref FR, R, ExpandedKey[KmIndex], ExpandedKey[KrIndex]);

		R = L ^ FR;
		L = TR;

		KmIndex++;
		KrIndex++;

		TR = R;

		CAST128Type3(ref FR, R, ExpandedKey[KmIndex], ExpandedKey[KrIndex]);

		R = L ^ FR;
		L = TR;

		KmIndex++;
		KrIndex++;

		TR = R;

		CAST128Type1(ref FR, R, ExpandedKey[KmIndex], ExpandedKey[KrIndex]);

		R = L ^ FR;
		L = TR;

		KmIndex++;
		KrIndex++;

		TR = R;

		CAST128Type2(ref FR, R, ExpandedKey[KmIndex], ExpandedKey[KrIndex]);
		
		R = L ^ FR;
		L = TR;
		KmIndex++;
		KrIndex++;
		TR = R;

		CAST128Type3(ref FR, R, ExpandedKey[KmIndex], ExpandedKey[KrIndex]);

		R = L ^ FR;
		L = TR;
		KmIndex++;
		KrIndex++;
		TR = R;
		CAST128Type1(ref FR, R, ExpandedKey[KmIndex], ExpandedKey[KrIndex]);

		R = L ^ FR;
		L = TR;
		KmIndex++;
		KrIndex++;
		TR = R;
		CAST128Type2(ref FR, R, ExpandedKey[KmIndex], ExpandedKey[KrIndex]);

		R = L ^ FR;
		L = TR;
		KmIndex++;
		KrIndex++;
		TR = R;
		CAST128Type3(ref FR, R, ExpandedKey[KmIndex], ExpandedKey[KrIndex]);

		R = L ^ FR;
		L = TR;
		KmIndex++;
		KrIndex++;
		TR = R;
		// Sixteenth round, using Km index 15 and Kr index 31, the last entries read.
		CAST128Type1(ref FR, R, ExpandedKey[KmIndex], ExpandedKey[KrIndex]);

		R = L ^ FR;
		L = TR;

		// Storing R before L cancels the swap left by the last round.
		Output[0] = (byte)(R >> 24 & 255);
		Output[1] = (byte)(R >> 16 & 255);
		Output[2] = (byte)(R >> 8 & 255);
		Output[3] = (byte)(R & 255);
		Output[4] = (byte)(L >> 24 & 255);
		Output[5] = (byte)(L >> 16 & 255);
		Output[6] = (byte)(L >> 8 & 255);
		Output[7] = (byte)(L & 255);
	}
}

/// <summary>
/// Inverts Encrypt16 on one 8-byte block by running the same Feistel step with the round keys taken
/// from 15 and 31 downward.
/// </summary>
public static void Decrypt16(byte[] Output, byte[] Input, ref uint[] ExpandedKey)
	{
		uint L, R;
		uint TR = default;
		uint FR = default;
		// Starting at the last round's keys lets each step undo the matching encryption round,
		// last one first.
		int KmIndex = 15;
		int KrIndex = 31;
	
		L = (uint)Input[0] << 24 | (uint)Input[1] << 16 | (uint)Input[2] << 8 | (uint)Input[3];
		R = (uint)Input[4] << 24 | (uint)Input[5] << 16 | (uint)Input[6] << 8 | (uint)Input[7];
	
		unchecked
		{
			TR = R;
			CAST128Type1(ref FR, R, ExpandedKey[KmIndex], ExpandedKey[KrIndex]);

			R = L ^ FR;
			L = TR;

			KmIndex--;
			KrIndex--;
			TR = R;

			// Types run 1, 3, 2, which is the encryption sequence read backwards: round 16 used
			// type 1, round 15 type 3 and round 14 type 2.
			CAST128Type3(ref FR, R, ExpandedKey[KmIndex], ExpandedKey[KrIndex]);

			R = L ^ FR;
			L = TR;

			KmIndex--;
			KrIndex--;
			TR = R;

			CAST128Type2(ref FR, R, ExpandedKey[KmIndex], ExpandedKey[KrIndex]);

			R = L ^ FR;
			L = TR;

			KmIndex--;
			KrIndex--;
			TR = R;

			CAST128Type1(ref FR, R, ExpandedKey[KmIndex], ExpandedKey[KrIndex]);

			R = L ^ FR;
			L = TR;

			KmIndex--;
			KrIndex--;
			TR = R;

			CAST128Type3(ref FR, R, ExpandedKey[KmIndex], ExpandedKey[KrIndex]);

			R = L ^ FR;
			L = TR;

			KmIndex--;
			KrIndex--;
			TR = R;

			CAST128Type2(ref FR, R, ExpandedKey[KmIndex], ExpandedKey[KrIndex]);

			R = L ^ FR;
			L = TR;

			KmIndex--;
			KrIndex--;
			TR = R;

			CAST128Type1(ref FR, R, ExpandedKey[KmIndex], ExpandedKey[KrIndex]);

			R = L ^ FR;
			L = TR;

			KmIndex--;
			KrIndex--;
			TR = R;

			CAST128Type3(ref FR, R, ExpandedKey[KmIndex], ExpandedKey[KrIndex]);

			R = L ^ FR;
			L = TR;

			KmIndex--;
			KrIndex--;
			TR = R;

			CAST128Type2(ref FR, R, ExpandedKey[KmIndex], ExpandedKey[KrIndex]);

			R = L ^ FR;
			L = TR;

			KmIndex--;
			KrIndex--;
			TR = R;

			CAST128Type1(ref FR, R, ExpandedKey[KmIndex], ExpandedKey[KrIndex]);

			R = L ^ FR;
			L = TR;

			KmIndex--;
			KrIndex--;
			TR = R;

			CAST128Type3(ref FR, R, ExpandedKey[KmIndex], ExpandedKey[KrIndex]);

			R = L ^ FR;
			L = TR;

			KmIndex--;
			KrIndex--;
			TR = R;

			CAST128Type2(ref FR, R, ExpandedKey[KmIndex], ExpandedKey[KrIndex]);

			R = L ^ FR;
			L = TR;

			KmIndex--;
			KrIndex--;
			TR = R;

			CAST128Type1(ref FR, R, ExpandedKey[KmIndex], ExpandedKey[KrIndex]);

			R = L ^ FR;
			L = TR;

			KmIndex--;
			KrIndex--;
			TR = R;

			CAST128Type3(ref FR, R, ExpandedKey[KmIndex], ExpandedKey[KrIndex]);

			R = L ^ FR;
			L = TR;

			KmIndex--;
			KrIndex--;
			TR = R;

			CAST128Type2(ref FR, R, ExpandedKey[KmIndex], ExpandedKey[KrIndex]);

			R = L ^ FR;
			L = TR;

			KmIndex--;
			KrIndex--;
			TR = R;

			// The final step uses Km index 0 and Kr index 16, the keys of the first encryption
			// round.
			CAST128Type1(ref FR, R, ExpandedKey[KmIndex], ExpandedKey[KrIndex]);

			R = L ^ FR;
			L = TR;

			// Same R-then-L store as encryption, which puts the recovered halves back in plaintext
			// order.
			Output[0] = (byte)(R >> 24 & 255);
			Output[1] = (byte)(R >> 16 & 255);
			Output[2] = (byte)(R >> 8 & 255);
			Output[3] = (byte)(R & 255);
			Output[4] = (byte)(L >> 24 & 255);
			Output[5] = (byte)(L >> 16 & 255);
			Output[6] = (byte)(L >> 8 & 255);
			Output[7] = (byte)(L & 255);
		}  // unchecked
	}

/// <summary>
/// Same cipher as the other Encrypt16, but it reads 8 bytes from Input at InIndex and writes 8
/// bytes to Output at OutIndex, so blocks inside a larger buffer can be processed. Output is passed
/// by ref, yet only its elements are written.
/// </summary>
public static void Encrypt16(ref byte[] Output, int OutIndex, byte[] Input, int InIndex, ref uint[] ExpandedKey)
	{
		uint L, R, TR, FR = default;
		
		// The unsigned indices are cast to int for array access and stay within 0..31.
		uint KmIndex = 0;
		uint KrIndex = 16;

		// Both halves are loaded before any store, so Input and Output may be the same array at
		// the same index.
		L = (uint)Input[InIndex] << 24 | (uint)Input[InIndex + 1] << 16 | (uint)Input[InIndex + 2] << 8 | (uint)Input[InIndex + 3];
		R = (uint)Input[InIndex + 4] << 24 | (uint)Input[InIndex + 5] << 16 | (uint)Input[InIndex + 6] << 8 | (uint)Input[InIndex + 7];
	
		unchecked
		{
			TR = R;

			CAST128Type1(ref FR, R, ExpandedKey[(int)KmIndex], ExpandedKey[(int)KrIndex]);

			R = L ^ FR;
			L = TR;
			KmIndex++;
			KrIndex++;
			TR = R;

			CAST128Type2(ref FR, R, ExpandedKey[(int)KmIndex], ExpandedKey[(int)KrIndex]);

			R = L ^ FR;
			L = TR;
			KmIndex++;
			KrIndex++;
			TR = R;

			CAST128Type3(ref FR, R, ExpandedKey[(int)KmIndex], ExpandedKey[(int)KrIndex]);

			R = L ^ FR;
			L = TR;
			KmIndex++;
			KrIndex++;
			TR = R;

			CAST128Type1(ref FR, R, ExpandedKey[(int)KmIndex], ExpandedKey[(int)KrIndex]);

			R = L ^ FR;
			L = TR;
			KmIndex++;
			KrIndex++;
			TR = R;

			CAST128Type2(ref FR, R, ExpandedKey[(int)KmIndex], ExpandedKey[(int)KrIndex]);

			R = L ^ FR;
			L = TR;
			KmIndex++;
			KrIndex++;
			TR = R;

			CAST128Type3(ref FR, R, ExpandedKey[(int)KmIndex], ExpandedKey[(int)KrIndex]);

			R = L ^ FR;
			L = TR;
			KmIndex++;
			KrIndex++;
			TR = R;

			CAST128Type1(ref FR, R, ExpandedKey[(int)KmIndex], ExpandedKey[(int)KrIndex]);

			R = L ^ FR;
			L = TR;
			KmIndex++;
			KrIndex++;
			TR = R;

			CAST128Type2(ref FR, R, ExpandedKey[(int)KmIndex], ExpandedKey[(int)KrIndex]);

			R = L ^ FR;
			L = TR;
			KmIndex++;
			KrIndex++;
			TR = R;

			CAST128Type3(ref FR, R, ExpandedKey[(int)KmIndex], ExpandedKey[(int)KrIndex]);

			R = L ^ FR;
			L = TR;
			KmIndex++;
			KrIndex++;
			TR = R;

			CAST128Type1(ref FR, R, ExpandedKey[(int)KmIndex], ExpandedKey[(int)KrIndex]);

			R = L ^ FR;
			L = TR;
			KmIndex++;
			KrIndex++;
			TR = R;

			CAST128Type2(ref FR, R, ExpandedKey[(int)KmIndex], ExpandedKey[(int)KrIndex]);

			R = L ^ FR;
			L = TR;
			KmIndex++;
			KrIndex++;
			TR = R;

			CAST128Type3(ref FR, R, ExpandedKey[(int)KmIndex], ExpandedKey[(int)KrIndex]);

			R = L ^ FR;
			L = TR;
			KmIndex++;
			KrIndex++;
			TR = R;

			CAST128Type1(ref FR, R, ExpandedKey[(int)KmIndex], ExpandedKey[(int)KrIndex]);

			R = L ^ FR;
			L = TR;
			KmIndex++;
			KrIndex++;
			TR = R;

			CAST128Type2(ref FR, R, ExpandedKey[(int)KmIndex], ExpandedKey[(int)KrIndex]);

			R = L ^ FR;
			L = TR;
			KmIndex++;
			KrIndex++;
			TR = R;

			CAST128Type3(ref FR, R, ExpandedKey[(int)KmIndex], ExpandedKey[(int)KrIndex]);

			R = L ^ FR;
			L = TR;
			KmIndex++;
			KrIndex++;
			TR = R;

			CAST128Type1(ref FR, R, ExpandedKey[(int)KmIndex], ExpandedKey[(int)KrIndex]);

			R = L ^ FR;
			L = TR;

			// OutIndex + 7 must lie inside Output.
			Output[(int)OutIndex] = (byte)(R >> 24 & 255);
			Output[(int)OutIndex + 1] = (byte)(R >> 16 & 255);
			Output[(int)OutIndex + 2] = (byte)(R >> 8 & 255);
			Output[(int)OutIndex + 3] = (byte)(R & 255);
			Output[(int)OutIndex + 4] = (byte)(L >> 24 & 255);
			Output[(int)OutIndex + 5] = (byte)(L >> 16 & 255);
			Output[(int)OutIndex + 6] = (byte)(L >> 8 & 255);
			Output[(int)OutIndex + 7] = (byte)(L & 255);
		} // unchecked
	}

/// <summary>
/// Indexed form of Decrypt16, with the same downward key walk and round-type order.
/// </summary>
public static void Decrypt16(ref byte[] Output, int OutIndex, byte[] Input, int InIndex, ref uint[] ExpandedKey)
	{
		uint L, R;
		uint TR = default;
		uint FR = default;
		uint KmIndex = 15;
		// Fifteen decrements take KmIndex from 15 to 0 and KrIndex from 31 to 16. None follows the
		// last round, so the unsigned counters never go below zero.
		uint KrIndex = 31;
	
		// Loaded fully before the stores below, so decrypting a buffer in place works.
		L = (uint)Input[(int)InIndex] << 24 | (uint)Input[(int)InIndex + 1] << 16 | (uint)Input[(int)InIndex + 2] << 8 | (uint)Input[(int)InIndex + 3];
		R = (uint)Input[(int)InIndex + 4] << 24 | (uint)Input[(int)InIndex + 5] << 16 | (uint)Input[(int)InIndex + 6] << 8 | (uint)Input[(int)InIndex + 7];
	
		unchecked
		{
			TR = R;

			CAST128Type1(ref FR, R, ExpandedKey[(int)KmIndex], ExpandedKey[(int)KrIndex]);

			R = L ^ FR;
			L = TR;
			KmIndex--;
			KrIndex--;
			TR = R;

			CAST128Type3(ref FR, R, ExpandedKey[(int)KmIndex], ExpandedKey[(int)KrIndex]);

			R = L ^ FR;
			L = TR;
			KmIndex--;
			KrIndex--;
			TR = R;

			CAST128Type2(ref FR, R, ExpandedKey[(int)KmIndex], ExpandedKey[(int)KrIndex]);

			R = L ^ FR;
			L = TR;
			KmIndex--;
			KrIndex--;
			TR = R;

			CAST128Type1(ref FR, R, ExpandedKey[(int)KmIndex], ExpandedKey[(int)KrIndex]);

			R = L ^ FR;
			L = TR;
			KmIndex--;
			KrIndex--;
			TR = R;

			CAST128Type3(ref FR, R, ExpandedKey[(int)KmIndex], ExpandedKey[(int)KrIndex]);

			R = L ^ FR;
			L = TR;
			KmIndex--;
			KrIndex--;
			TR = R;

			CAST128Type2(ref FR, R, ExpandedKey[(int)KmIndex], ExpandedKey[(int)KrIndex]);

			R = L ^ FR;
			L = TR;
			KmIndex--;
			KrIndex--;
			TR = R;

			CAST128Type1(ref FR, R, ExpandedKey[(int)KmIndex], ExpandedKey[(int)KrIndex]);

			R = L ^ FR;
			L = TR;
			KmIndex--;
			KrIndex--;
			TR = R;

			CAST128Type3(ref FR, R, ExpandedKey[(int)KmIndex], ExpandedKey[(int)KrIndex]);

			R = L ^ FR;
			L = TR;
			KmIndex--;
			KrIndex--;
			TR = R;

			CAST128Type2(ref FR, R, ExpandedKey[(int)KmIndex], ExpandedKey[(int)KrIndex]);

			R = L ^ FR;
			L = TR;
			KmIndex--;
			KrIndex--;
			TR = R;

			CAST128Type1(ref FR, R, ExpandedKey[(int)KmIndex], ExpandedKey[(int)KrIndex]);

			R = L ^ FR;
			L = TR;
			KmIndex--;
			KrIndex--;
			TR = R;

			CAST128Type3(ref FR, R, ExpandedKey[(int)KmIndex], ExpandedKey[(int)KrIndex]);

			R = L ^ FR;
			L = TR;
			KmIndex--;
			KrIndex--;
			TR = R;

			CAST128Type2(ref FR, R, ExpandedKey[(int)KmIndex], ExpandedKey[(int)KrIndex]);

			R = L ^ FR;
			L = TR;
			KmIndex--;
			KrIndex--;
			TR = R;

			CAST128Type1(ref FR, R, ExpandedKey[(int)KmIndex], ExpandedKey[(int)KrIndex]);

			R = L ^ FR;
			L = TR;
			KmIndex--;
			KrIndex--;
			TR = R;

			CAST128Type3(ref FR, R, ExpandedKey[(int)KmIndex], ExpandedKey[(int)KrIndex]);

			R = L ^ FR;
			L = TR;
			KmIndex--;
			KrIndex--;
			TR = R;

			CAST128Type2(ref FR, R, ExpandedKey[(int)KmIndex], ExpandedKey[(int)KrIndex]);

			R = L ^ FR;
			L = TR;
			KmIndex--;
			KrIndex--;
			TR = R;

			CAST128Type1(ref FR, R, ExpandedKey[(int)KmIndex], ExpandedKey[(int)KrIndex]);

			R = L ^ FR;
			L = TR;

			// R is stored before L, mirroring the encryption output so the plaintext halves come
			// back in order.
			Output[(int)OutIndex + 0] = (byte)(R >> 24 & 255);
			Output[(int)OutIndex + 1] = (byte)(R >> 16 & 255);
			Output[(int)OutIndex + 2] = (byte)(R >> 8 & 255);
			Output[(int)OutIndex + 3] = (byte)(R & 255);
			Output[(int)OutIndex + 4] = (byte)(L >> 24 & 255);
			Output[(int)OutIndex + 5] = (byte)(L >> 16 & 255);
			Output[(int)OutIndex + 6] = (byte)(L >> 8 & 255);
			Output[(int)OutIndex + 7] = (byte)(L & 255);
		} // unchecked
	}
} // __Global

}
