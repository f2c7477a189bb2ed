/*
 * Declares an internal exception type with three constructors, each passing its message and inner
 * exception straight to Exception.
 */
using System;
using System.Runtime.InteropServices;


namespace SBASN1
{
	using SBUtils;

	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	class EASN1StreamEnd : Exception
	{
		public EASN1StreamEnd() { }

		public EASN1StreamEnd(string message) : base(message) { }

		public EASN1StreamEnd(string message, Exception innerException) : base(message, innerException) { }
	}
}
