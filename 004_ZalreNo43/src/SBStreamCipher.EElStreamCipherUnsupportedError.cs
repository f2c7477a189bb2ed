/*
 * Exception subclass of EElStreamCipherError that adds no members; its default, message and
 * message-with-inner-exception constructors each forward unchanged to the base class.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using SBUtils;
using SBUtils.Unit;
using SBConstants;
namespace SBStreamCipher
{
	[StructLayout(LayoutKind.Auto,CharSet=CharSet.Auto)]
	public class EElStreamCipherUnsupportedError : EElStreamCipherError
	{
		public EElStreamCipherUnsupportedError() : base()
		{
		}
		
		public EElStreamCipherUnsupportedError(string message) : base(message)
		{
		}
		
		public EElStreamCipherUnsupportedError(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
