/*
 * Declares an exception type derived from EElStreamCipherError whose three constructors pass the
 * message and inner exception unchanged to the base class.
 */
using System;
using System.Runtime.InteropServices;


namespace SBStreamCipher
{
	using SBUtils;

	// Exception class
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class EElStreamCipherInvalidParameterError : EElStreamCipherError
	{
		public EElStreamCipherInvalidParameterError()
		{
		}

		public EElStreamCipherInvalidParameterError(string message) : base(message)
		{
		}

		public EElStreamCipherInvalidParameterError(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
