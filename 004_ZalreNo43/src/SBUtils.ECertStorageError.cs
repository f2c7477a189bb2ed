/*
 * Declares an exception type whose constructors pass a message, or a message with code and extra
 * integer, to EZalreNoError.
 */
using System.Runtime.InteropServices;


namespace SBUtils
{
	using SBUtils;

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class ECertStorageError : EZalreNoError
	{
		public ECertStorageError(string Message) : base(Message) { }

		public ECertStorageError(string Message, int Code, [DefaultParameterValue(0)] int Fake) : base(Message, Code, Fake) { }
	}
}
