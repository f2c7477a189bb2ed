/*
 * Holds MD2 hashing state; Initialize allocates the 16-byte checksum, buffer and state arrays but
 * leaves Size and BufSize as they are.
 */
namespace SBMD
{
    using System;

    public struct TMD2Context
    {
        public long Size;
        public byte[] Checksum;
        public byte[] Buffer;
        public int BufSize;
        public byte[] State;
        public void Initialize()
        {
            this.Checksum = new byte[0x10];
            this.Buffer = new byte[0x10];
            this.State = new byte[0x10];
        }
    }
}
