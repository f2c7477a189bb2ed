/*
 * Exception subclass in the SBASN1 namespace that adds no members; its three constructors pass
 * straight through to the matching Exception constructors.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using SBStringList;
using SBUtils;
using SBConstants;
namespace SBASN1
{
	[StructLayout(LayoutKind.Auto,CharSet=CharSet.Auto)]
	public class EASN1Error : Exception
	{
		public EASN1Error() : base()
		{
		}
		
		public EASN1Error(string message) : base(message)
		{
		}
		
		public EASN1Error(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
