/*
 * Computes MD2, MD5, SHA-1, SHA-224, SHA-256, SHA-384 or SHA-512 digests through one object chosen
 * by an integer algorithm id. The constructor checks the id, stores it and prepares the matching
 * context. Update feeds byte ranges, Finish finalizes and returns the digest bytes, and Reset
 * prepares the context again for a new message. Each private step switches on FAlgorithm, calls
 * that algorithm's routine, and throws EElHashFunctionUnsupportedError for any other id. SHA-224
 * and SHA-256 share FCtxSHA256, and SHA-384 and SHA-512 share FCtxSHA512, which works because
 * FAlgorithm never changes after construction.
 */
using System;
using System.Runtime.InteropServices;
using SBUtils;
using SBMD;
using SBSHA;
using SBSHA2;

namespace SBHashFunction 
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public partial class TElHashFunction 
	{
		/// <summary>
		/// Set once in the constructor; every switch below branches on it.
		/// </summary>
		private int FAlgorithm;
		private TMD2Context FCtxMD2;
		private TMD5Context FCtxMD5;
		private TSHA1Context FCtxSHA1;
		private TSHA256Context FCtxSHA256;
		private TSHA512Context FCtxSHA512;
		/// <summary>
		/// Result of the last finalization; null until Finish is first called.
		/// </summary>
		private byte[] FDigest;

		// private
		private void InitializeDigest()
		{
			switch (FAlgorithm) {
				case SBConstants.__Global.SB_ALGORITHM_DGST_MD2 :
					SBMD.__Global.InitializeMD2(ref FCtxMD2);
					break;
				case SBConstants.__Global.SB_ALGORITHM_DGST_MD5 :
					SBMD.__Global.InitializeMD5(ref FCtxMD5);
					break;
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA1 :
					SBSHA.__Global.InitializeSHA1(ref FCtxSHA1);
					break;
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA224 :
					SBSHA2.__Global.InitializeSHA224(ref FCtxSHA256);
					break;
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA256 :
					SBSHA2.__Global.InitializeSHA256(ref FCtxSHA256);
					break;
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA512 :
					SBSHA2.__Global.InitializeSHA512(ref FCtxSHA512);
					break;
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA384 :
					SBSHA2.__Global.InitializeSHA384(ref FCtxSHA512);
					break;
				default:
					throw new EElHashFunctionUnsupportedError("Unsupported algorithm: " + SBUtils.__Global.IntToStr(FAlgorithm));
			}
		}

		// private
		private void UpdateDigest(byte[] Buffer, int StartIndex, int Count)
		{
			byte[] lTemp;
			switch (FAlgorithm) {
				case SBConstants.__Global.SB_ALGORITHM_DGST_MD2 :
					SBMD.__Global.HashMD2(ref FCtxMD2, Buffer, StartIndex, Count);
					break;
				case SBConstants.__Global.SB_ALGORITHM_DGST_MD5 :
					// HashMD5 and HashSHA1 take no start index, so CloneBuffer first turns the
					// range starting at StartIndex into its own buffer, which is passed with
					// Count.
					lTemp = SBUtils.__Global.CloneBuffer(Buffer, StartIndex, Count);
					SBMD.__Global.HashMD5(ref FCtxMD5, lTemp, (uint)Count);
					break;
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA1 :
					lTemp = SBUtils.__Global.CloneBuffer(Buffer, StartIndex, Count);
					SBSHA.__Global.HashSHA1(ref FCtxSHA1, lTemp, (uint)Count);
					break;
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA224 :
					// SHA-224 runs on the same FCtxSHA256 field that SHA-256 would use.
					SBSHA2.__Global.HashSHA224(ref FCtxSHA256, Buffer, StartIndex, (uint)Count);
					break;
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA256 :
					SBSHA2.__Global.HashSHA256(ref FCtxSHA256, Buffer, StartIndex, (uint)Count);
					break;
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA512 :
					SBSHA2.__Global.HashSHA512(ref FCtxSHA512, Buffer, StartIndex, (uint)Count);
					break;
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA384 :
					SBSHA2.__Global.HashSHA384(ref FCtxSHA512, Buffer, StartIndex, (uint)Count);
					break;
				default:
					throw new EElHashFunctionUnsupportedError("Unsupported algorithm: " + SBUtils.__Global.IntToStr(FAlgorithm));
			}
		}

		// private
		private void FinalizeDigest()
		{
			TMessageDigest128 Digest128;
			TMessageDigest160 Digest160;
			TMessageDigest224 Digest224;
			TMessageDigest256 Digest256;
			TMessageDigest512 Digest512;
			TMessageDigest384 Digest384;
			
			switch (FAlgorithm) {
				case SBConstants.__Global.SB_ALGORITHM_DGST_MD2 :
					// MD2 and MD5 both finish as a 128-bit record before StructureToByteArray
					// turns the record into the bytes stored in FDigest.
					Digest128 = SBMD.__Global.FinalizeMD2(ref FCtxMD2);
					FDigest = SBUtils.__Global.StructureToByteArray(Digest128);
					break;
				case SBConstants.__Global.SB_ALGORITHM_DGST_MD5 :
					Digest128 = SBMD.__Global.FinalizeMD5(ref FCtxMD5);
					FDigest = SBUtils.__Global.StructureToByteArray(Digest128);
					break;
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA1 :
					Digest160 = SBSHA.__Global.FinalizeSHA1(ref FCtxSHA1);
					FDigest = SBUtils.__Global.StructureToByteArray(Digest160);
					break;
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA224 :
					Digest224 = SBSHA2.__Global.FinalizeSHA224(ref FCtxSHA256);
					FDigest = SBUtils.__Global.StructureToByteArray(Digest224);
					break;
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA256 :
					Digest256 = SBSHA2.__Global.FinalizeSHA256(ref FCtxSHA256);
					FDigest = SBUtils.__Global.StructureToByteArray(Digest256);
					break;
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA512 :
					Digest512 = SBSHA2.__Global.FinalizeSHA512(ref FCtxSHA512);
					FDigest = SBUtils.__Global.StructureToByteArray(Digest512);
					break;
				case SBConstants.__Global.SB_ALGORITHM_DGST_SHA384 :
					Digest384 = SBSHA2.__Global.FinalizeSHA384(ref FCtxSHA512);
					FDigest = SBUtils.__Global.StructureToByteArray(Digest384);
					break;
				default:
					throw new EElHashFunctionUnsupportedError("Unsupported algorithm: " + SBUtils.__Global.IntToStr(FAlgorithm));
			}
		}
		
		// public
		public TElHashFunction(int Algorithm)
		{
			// An id is accepted when its digest size is positive. An accepted id outside the seven
			// switch cases still throws, from InitializeDigest.
			if (IsAlgorithmSupported(Algorithm)) {
				FAlgorithm = Algorithm;
  			    InitializeDigest();
			}
			else
				throw new EElHashFunctionUnsupportedError("Unsupported algorithm: " + SBUtils.__Global.IntToStr(Algorithm));

		}

		// public
		public void Reset()
		{
  			// Starts a new message with the same algorithm. This is needed after Finish, which
  			// does not reinitialize the context.
  			InitializeDigest();
		}

		// public
		public void Update(byte[] Buffer, int StartIndex, int Count)
		{
			// Passes the range through unchanged; StartIndex and Count are not checked here.
			UpdateDigest(Buffer, StartIndex, Count);
		}

		// public 
		public byte[] Finish()
		{
			// Returns the FDigest field itself, which the next Finish reassigns. Update calls made
			// after Finish and before Reset go into the finalized context.
			FinalizeDigest();
			return FDigest;

		}

		// public class method
		public static bool IsAlgorithmSupported(int Algorithm)
		{
			// A size of zero or less counts as unsupported.
			bool result = (SBUtils.__Global.GetDigestSizeBits(Algorithm) > 0);
			return result;
		}

		// public class method
		public static bool IsAlgorithmSupported(byte[] OID)
		{
			// The OID is mapped to an id, which is then judged by its digest size like any other
			// id.
			int Alg = SBUtils.__Global.GetHashAlgorithmByOID(OID);
			bool result = IsAlgorithmSupported(Alg);
			return result;
		}

		// public class method
		public static int GetDigestSizeBits(int Algorithm)
		{
			int result = SBUtils.__Global.GetDigestSizeBits(Algorithm);
			// Only a negative size throws; a size of 0 passes through to the caller.
			if (result < 0) {
				throw new EElHashFunctionUnsupportedError("Unsupported algorithm: " + SBUtils.__Global.IntToStr(Algorithm));
			}
			return result;
		}

		// public class method
		public static int GetDigestSizeBits(byte[] OID)
		{
			int Alg = SBUtils.__Global.GetHashAlgorithmByOID(OID);
			// Unknown OIDs are caught here so that the error message shows the OID text instead of
			// the id.
			if (Alg != SBConstants.__Global.SB_ALGORITHM_UNKNOWN) {
				return GetDigestSizeBits(Alg);
			}
			else{
				throw new EElHashFunctionUnsupportedError("Unsupported algorithm: " + SBUtils.__Global.OIDToStr(OID));
			}
		}

		// public
		public int Algorithm
		{
  			// Read-only, so the id and the contexts that the switches pick stay consistent for the
  			// object's lifetime.
  			get { return FAlgorithm; }
		}
	}
}
