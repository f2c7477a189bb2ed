/*
 * Pairs a 64-byte key buffer with a SHA-256 context; Initialize allocates the buffer and
 * initializes the inner context.
 */
namespace SBHMAC
{
    using SBSHA2;
    using System.Runtime.CompilerServices;

    public struct TMACSHA256Context
    {
        public byte[] oKey;
        public SBSHA2.TSHA256Context Ctx;
        public void Initialize()
        {
            this.oKey = new byte[0x40];
            this.Ctx.Initialize();
        }
    }
}
