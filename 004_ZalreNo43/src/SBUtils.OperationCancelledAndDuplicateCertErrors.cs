using System.Runtime.InteropServices;
using SBSimpleSSH;
using SBStrUtils;

namespace SBUtils
{
    /// <summary>
    /// THis exception is thrown whenever an object attempts to perform an 
    /// operation which has been cancelled by a user.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class EOperationCancelledError : EZalreNoError
    {
        /// <summary>
        /// Builds a cancellation error that carries only a message.
        /// </summary>
        public EOperationCancelledError(string Message)
            : base(Message)
        {
        }

        /// <summary>
        /// Fake is only forwarded to the base constructor and defaults to 0.
        /// </summary>
        public EOperationCancelledError(string Message, int Code, [System.Runtime.InteropServices.DefaultParameterValueAttribute(0)] // Fake
        int Fake)
            : base(Message, Code, Fake)
        {
        }
    }

    /// <summary>
    /// This exception is thrown in all cases when a duplicate certificate
    /// is found within a certificate storage.
    /// </summary>
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class EDuplicateCertError : ECertStorageError
    {
        /// <summary>
        /// Raised for a duplicate certificate in a storage. Builds the error with a message only.
        /// </summary>
        public EDuplicateCertError(string Message)
            : base(Message)
        {
        }

        /// <summary>
        /// Fake is only forwarded to the base constructor and defaults to 0.
        /// </summary>
        public EDuplicateCertError(string Message, int Code, [System.Runtime.InteropServices.DefaultParameterValueAttribute(0)] // Fake
        int Fake)
            : base(Message, Code, Fake)
        {
        }
    }

}
