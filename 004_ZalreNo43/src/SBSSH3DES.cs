/*
 * Runs triple DES in encrypt-decrypt-encrypt form on top of the single-DES CBC routines, each
 * stage using its own context from TSSH3DESContext, passed by reference. Encryption runs Context1
 * encrypt, Context2 decrypt, then Context3 encrypt. Decryption undoes this in reverse order:
 * Context3 decrypt, Context2 encrypt, then Context1 decrypt. Each pair of overloads differs only
 * in whether sizes come from the input array length or from an explicit InSize. A failing stage
 * returns false at once and leaves the output partly processed.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms;
using SBUtils;
using SBDES;

namespace SBSSH3DES
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public class __Global
	{

		/// <summary>
		/// Sizes come from InBuffer's length, with null counting as zero; InputData holds the
		/// middle stage's output.
		/// </summary>
		public static bool EncryptCBC(ref SBSSH3DES.TSSH3DESContext Context, byte[] InBuffer, byte[] OutBuffer, uint OutSize)
		{
			bool Result = true;
			OutSize = (InBuffer != null) ? (uint)InBuffer.Length : 0;
			byte[] InputData = new byte[OutSize];
			if (!SBDES.__Global.EncryptCBC(ref Context.Context1, InBuffer, ref OutBuffer, ref OutSize))
			{
				Result = false;
				return Result;
			}
			
			if (! SBDES.__Global.DecryptCBC(ref Context.Context2, OutBuffer, ref InputData, ref OutSize))
			{
				Result = false;
				return Result;
			}
			
			if (! SBDES.__Global.EncryptCBC(ref Context.Context3, InputData, ref OutBuffer, ref OutSize))
			{
				Result = false;
				return Result;
			}
			
			return Result;
		}
		
		/// <summary>
		/// OutSize is set to InSize before the stages run, so InputData has the same length as the
		/// input.
		/// </summary>
		public static bool EncryptCBC(ref SBSSH3DES.TSSH3DESContext Context, byte[] InBuffer, uint InSize, ref byte[] OutBuffer, ref uint OutSize)
		{
			byte[] InputData;
			
			bool Result = true;
			OutSize = InSize;
			
			InputData = new byte[OutSize];
			if (!SBDES.__Global.EncryptCBC(ref Context.Context1, InBuffer, InSize, ref OutBuffer, ref OutSize))
			{
				Result = false;
				return Result;
			}
			
			if (! SBDES.__Global.DecryptCBC(ref Context.Context2, OutBuffer, InSize, ref InputData, ref OutSize))
			{
				Result = false;
				return Result;
			}
			
			if (! SBDES.__Global.EncryptCBC(ref Context.Context3, InputData, InSize, ref OutBuffer, ref OutSize))
			{
				Result = false;
				return Result;
			}
			
			return Result;
		}
		
		public static bool DecryptCBC(ref SBSSH3DES.TSSH3DESContext Context, byte[] InBuffer, byte[] OutBuffer, uint OutSize)
		{
			bool Result = true;
			OutSize = (InBuffer != null) ? (uint)InBuffer.Length : 0;
			byte[] InputData = new byte[OutSize];
			if (!SBDES.__Global.DecryptCBC(ref Context.Context3, InBuffer, ref InputData, ref OutSize))
			{
				Result = false;
				return Result;
			}
			
			if (! SBDES.__Global.EncryptCBC(ref Context.Context2, InputData, ref OutBuffer, ref OutSize))
			{
				Result = false;
				return Result;
			}
			
			if (! SBDES.__Global.DecryptCBC(ref Context.Context1, OutBuffer, ref InputData, ref OutSize))
			{
				Result = false;
				return Result;
			}
			
			// The last stage writes into InputData, so its result is copied into OutBuffer.
			SBUtils.__Global.Move(InputData, 0, OutBuffer, 0, (int)OutSize);
			
			return Result;
		}
		
		/// <summary>
		/// Mirrors the explicit-size encryption: InSize bytes pass through each stage, and the
		/// final Context1 result is copied from InputData into OutBuffer.
		/// </summary>
		public static bool DecryptCBC(ref SBSSH3DES.TSSH3DESContext Context, byte[] InBuffer, uint InSize, ref byte[] OutBuffer, ref uint OutSize)
		{
			byte[] InputData;
			
			bool Result = true;
			OutSize = InSize;
			
			InputData = new byte[OutSize];
			if (!SBDES.__Global.DecryptCBC(ref Context.Context3, InBuffer, InSize, ref InputData, ref OutSize))
			{
				Result = false;
				return Result;
			}
			
			if (! SBDES.__Global.EncryptCBC(ref Context.Context2, InputData, InSize, ref OutBuffer, ref OutSize))
			{
				Result = false;
				return Result;
			}
			
			if (! SBDES.__Global.DecryptCBC(ref Context.Context1, OutBuffer, InSize, ref InputData, ref OutSize))
			{
				Result = false;
				return Result;
			}
			
			SBUtils.__Global.Move(InputData, 0, OutBuffer, 0, (int)OutSize);
			
			return Result;
		}
	}
}
