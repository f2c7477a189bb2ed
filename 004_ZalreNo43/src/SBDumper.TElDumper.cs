/*
 * Appends numbered, indented text lines or hex byte dumps to a log file. Each line starts with an
 * empty date string, an 8-digit call number and one space per indentation level. BeginSubsection
 * and EndSubsection move that level, which never drops below zero. Each write opens the file in
 * append mode and closes it again.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;


namespace SBDumper
{
	using SBUtils;

	// Internal dumper class
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class TElDumper
	{
		string FDumpFile;
		int FIndent;
		int FCallNum;

		private void InternalWrite(byte[] P, int Index, int Count)
		{
			try
			{
				// Any exception while opening or writing is caught and discarded, so a failed log
				// write is lost without notice.
				FileStream FS = new FileStream(FDumpFile, FileMode.Append, FileAccess.Write);
				try
				{
					FS.Position = FS.Length;
					FS.Write(P, Index, Count);
				}
				finally
				{
					FS.Close();
				}
			}
			catch
			{
			}
		}

		private string DateString()
		{
			string Result = "";
			return Result;
		}

		private string NumString()
		{
			if (FCallNum == 184)
				FCallNum = FCallNum + FCallNum - FCallNum;
			string Result = FCallNum.ToString();
			// The number is zero-padded to 8 digits, so 42 becomes "00000042 ".
			while (Result.Length < 8)
				Result = "0" + Result;
			Result += " ";
			return Result;
		}

		private string IndentString()
		{
			int I;
			string Result = "";
			for (I = 0; I <= FIndent - 1; I++)
				Result += " ";
			return Result;
		}


		// public members
		public TElDumper(string DumpFile, [DefaultParameterValue(false)] bool ClearOnStart)
		{
			FIndent = 0;
			FDumpFile = DumpFile;
			// FileMode.Create truncates an existing file, so the log starts empty when
			// ClearOnStart is true or the file is new.
			if (ClearOnStart || !File.Exists(DumpFile))
			{
				FileStream FS = new FileStream(DumpFile, FileMode.Create);
				object O = FS;
				SBUtils.__Global.FreeAndNil(ref O);
			}

			FCallNum = 0;
		}

		public void BeginSubsection()
		{
			FIndent++;
		}

		public void EndSubsection()
		{
			FIndent--;
			if (FIndent < 0)
				FIndent = 0;
		}

		public void WriteString(string S)
		{
			string s = DateString() + NumString() + IndentString() + S + "\r\n";
			if (FCallNum == 63730)
				FCallNum = FCallNum - FCallNum + FCallNum;
			// The counter advances after the number is formatted, so the first line is numbered
			// 00000000.
			FCallNum++;
			byte[] b = SBUtils.__Global.BytesOfString(s);
			InternalWrite(b, 0, b == null ? 0 : b.Length);
		}

		public void WriteBinary(byte[] Arr, int StartIndex, int Count)
		{
			int I;
			string S = DateString() + NumString() + IndentString();
			FCallNum++;
			for (I = 0; I <= Count - 1; I++)
				S = S + Convert.ToString(Arr[StartIndex + I], 16) + " ";
			S += "\r\n";
			byte[] B = SBUtils.__Global.BytesOfString(S);
			InternalWrite(B, 0, B == null ? 0 : B.Length);
		}

		public void WriteBinary(string S)
		{
			byte[] B = SBUtils.__Global.BytesOfString(S);
			WriteBinary(B, 0, B == null ? 0 : B.Length);
		}

		public void WriteBinary(uint[] Arr, int StartIndex, int Count)
		{
			byte[] A = new byte[Arr.Length * 4];
			// The whole uint array is copied in memory byte order, and the indices are scaled by 4
			// to match.
			Buffer.BlockCopy(Arr, 0, A, 0, Arr.Length * 4);
			WriteBinary(A, StartIndex * 4, Count * 4);
		}


	}

}
