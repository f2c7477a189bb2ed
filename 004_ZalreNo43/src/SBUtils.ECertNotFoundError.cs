/*
 * Exception type derived from ECertStorageError. Its two constructors pass a message, or a
 * message, code and Fake value, straight to the base constructors.
 */
using System.Runtime.InteropServices;

namespace SBUtils
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)] public class ECertNotFoundError : ECertStorageError {
                public ECertNotFoundError(string Message) : base( Message ) {
                }

                public ECertNotFoundError(string Message, int Code, int Fake = 0) : base( Message, Code, Fake ) {
                }
	} // class ECertNotFoundError
}
