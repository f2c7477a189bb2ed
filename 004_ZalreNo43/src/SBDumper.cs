/*
 * Holds a shared dumper and a helper that appends a string plus CRLF, as ASCII, to a file,
 * creating the file when it does not exist yet.
 */
using System.IO;
using System.Text;
namespace SBDumper
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
	public class __Global
	{
		public static TElDumper Dumper = new TElDumper("SBBDebugDump", false);
		
		public static void  WriteStringToFile(string S, string Filename)
		{
			FileStream F;

			if (File.Exists(Filename))
			{
				F = new FileStream(Filename, FileMode.Open, FileAccess.Write, FileShare.Read);
				// Seeking to the end keeps the existing content, so each call adds one line after
				// it.
				F.Position = F.Length;
			}
			else
				F = new FileStream(Filename, FileMode.Create, FileAccess.Write, FileShare.Read);
			
			try
			{
				F.Write(System.Text.Encoding.ASCII.GetBytes(S), 0, (S == null)?0:S.Length);
				F.Write(System.Text.Encoding.ASCII.GetBytes("\r\n"), 0, 2);
			}
			finally
			{
				F.Close();
			}
		}
		
	}
}
