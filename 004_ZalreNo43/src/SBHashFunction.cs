/*
 * Declares the exceptions for hash-function failures and an internal key-material class holding a
 * raw byte key. The unsupported error derives from the general one, so catching
 * EElHashFunctionError also catches it. Each exception constructor only passes its message and
 * inner exception to the base class.
 */
using System;
using System.Security;
using SBUtils;
using SBCustomCrypto;

namespace SBHashFunction
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]public class EElHashFunctionError : Exception
	{
		public EElHashFunctionError()
		{
		}
		
		public EElHashFunctionError(string message) : base(message)
		{
		}
		
		public EElHashFunctionError(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
	
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]public class EElHashFunctionUnsupportedError : EElHashFunctionError
	{
		public EElHashFunctionUnsupportedError()
		{
		}
		
		public EElHashFunctionUnsupportedError(string message) : base(message)
		{
		}
		
		public EElHashFunctionUnsupportedError(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
	
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
	internal class TElHMACKeyMaterial : TElKeyMaterial
	{
		protected byte[] FKey;
		
		public TElHMACKeyMaterial()
		{
		}
		
		/// <summary>
		/// The getter returns the stored array itself and the setter keeps the given reference, so
		/// changes to that array change the key.
		/// </summary>
		public byte[] Key
		{
			get
			{
				return FKey;
			}
			set
			{
				FKey = value;
			}
		}
	}
}
