/*
 * Defines the exception raised for PEM errors. Both constructors pass their arguments unchanged to
 * EZalreNoError, and the second adds a code and an extra integer that defaults to 0.
 */
using System.Runtime.InteropServices;
using SBStrUtils;
using SBUtils;

namespace SBPEM
{
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	public class EPEMError : EZalreNoError
	{
        public EPEMError(string Message) : base(Message)
		{
		}

        public EPEMError(string Message, int Code, 
            [System.Runtime.InteropServices.DefaultParameterValueAttribute(0)]
         // Fake
            int Fake)
            : base(Message, Code, Fake)
        {
        }
	}
}
