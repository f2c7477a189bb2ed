/*
 * Writes and reads a DSA private key as one ASN.1 SEQUENCE of six INTEGERs, the first a version 0.
 * Encoding adds the fields in order to an ASN.1 tree and saves it in one call. Decoding accepts
 * only a first top-level field that is a SEQUENCE of exactly six INTEGERs and never reads the
 * version field's value. It uses caller-sized buffers: each size goes in as the capacity and comes
 * out as the needed length, and the five values are copied only when every one fits.
 */
using System;
using System.Runtime.InteropServices;
using SBASN1Tree;

namespace SBDSA
{
	/// <summary>
	/// DSA private key in the OpenSSL form: SEQUENCE { version 0, p, q, g, y, x }.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class __Global
	{
		public static bool EncodePrivateKey(byte[] P, byte[] Q, byte[] G, byte[] Y, byte[] X, ref byte[] OutBuffer, ref int OutSize)
		{
			TElASN1ConstrainedTag MainTag = new TElASN1ConstrainedTag();
			MainTag.TagId = SBASN1Tree.__Global.SB_ASN1_SEQUENCE;
			TElASN1SimpleTag Tag = (TElASN1SimpleTag)MainTag.GetField(MainTag.AddField(false));
			Tag.TagId = SBASN1Tree.__Global.SB_ASN1_INTEGER;
			// The version is a single zero byte.
			Tag.Content = SBUtils.__Global.GetByteArrayFromByte(0);
			byte[][] Values = new byte[][] { P, Q, G, Y, X };
			for (int i = 0; i < Values.Length; i++)
			{
				Tag = (TElASN1SimpleTag)MainTag.GetField(MainTag.AddField(false));
				SBASN1Tree.__Global.asymWriteInteger(Tag, Values[i]);
			}
			bool result = MainTag.SaveToBuffer(ref OutBuffer, ref OutSize);
			return result;
		}

		public static bool DecodePrivateKey(byte[] Buffer, byte[] P, ref int PSize, ref byte[] Q, ref int QSize, ref byte[] G, ref int GSize, ref byte[] Y, ref int YSize, ref byte[] X, ref int XSize)
		{
			TElASN1ConstrainedTag MainTag = new TElASN1ConstrainedTag();
			TElASN1ConstrainedTag Tag;
			int i;
			bool result = false;
			// Only the first top-level field is examined; any after it are ignored.
			if (!MainTag.LoadFromBuffer(Buffer) || MainTag.Count < 1 || !MainTag.GetField(0).CheckType(SBASN1Tree.__Global.SB_ASN1_SEQUENCE, true))
			{
				return result;
			}
			Tag = (TElASN1ConstrainedTag)MainTag.GetField(0);
			if (Tag.Count != 6)
			{
				return result;
			}
			for (i = 0; i < 6; i++)
			{
				if (!Tag.GetField(i).CheckType(SBASN1Tree.__Global.SB_ASN1_INTEGER, false))
				{
					return result;
				}
			}
			byte[][] Contents = new byte[6][];
			for (i = 0; i < 6; i++)
			{
				Contents[i] = ((TElASN1SimpleTag)Tag.GetField(i)).FContent;
			}
			result = PSize >= Contents[1].Length && QSize >= Contents[2].Length && GSize >= Contents[3].Length &&
				YSize >= Contents[4].Length && XSize >= Contents[5].Length;
			// The sizes are set even when a buffer is too small, so a caller can read the needed
			// lengths from a failed call and retry.
			PSize = Contents[1].Length;
			QSize = Contents[2].Length;
			GSize = Contents[3].Length;
			YSize = Contents[4].Length;
			XSize = Contents[5].Length;
			if (result)
			{
				SBUtils.__Global.Move(Contents[1], 0, P, 0, PSize);
				SBUtils.__Global.Move(Contents[2], 0, Q, 0, QSize);
				SBUtils.__Global.Move(Contents[3], 0, G, 0, GSize);
				SBUtils.__Global.Move(Contents[4], 0, Y, 0, YSize);
				SBUtils.__Global.Move(Contents[5], 0, X, 0, XSize);
			}
			return result;
		}
	}
}
