// SBMD.cs

namespace SBMD
{
  using System;
  using System.Text;
  using SBUtils;

  public partial class __Global 
  {
    
    #region /* --------------------- MD5 --------------------- */
    /// <summary>
    /// Resets a streaming MD5 context before the first HashMD5(ref Context, ...) call. The byte
    /// total and buffered count go to zero. A 64-byte block buffer that already exists is reused
    /// and zeroed; any other buffer is replaced. The four chaining words then get their starting
    /// values.
    /// </summary>
    static public void InitializeMD5(ref TMD5Context Context)
    {
      
      Context.Size = 0;
      if (Context.Buffer == null || Context.Buffer.Length != 64)
      {
        Context.Buffer = new byte[64];
      }
      else
      {
        SBUtils.__Global.ZeroMemory(Context.Buffer, 0, (Context.Buffer != null) ? (Context.Buffer.Length) : (0));
      }

      Context.BufSize = 0;
      // A comes from SBUtils.__Global.GetC1(), while B, C and D are literals; HashMD5(byte[],
      // uint) starts from the same four values, so the two must change together.
      Context.A = SBUtils.__Global.GetC1();
      Context.B = 0xefcdab89;
      Context.C = 0x98badcfe;
      Context.D = 0x10325476;
    }
    
    /// <summary>
    /// One-shot MD5 over the first Size bytes of Buffer. Whole 64-byte blocks are read straight
    /// from Buffer. The trailing partial block, the 0x80 marker, the zero fill and the bit length
    /// are put together in a 128-byte Padding area, which supplies one or two final blocks.
    /// </summary>
    static public TMessageDigest128 HashMD5(byte[] Buffer, uint Size)
    {
      TMessageDigest128 Result = default(TMessageDigest128);
      long AllSize;
      uint PaddingSize, i, Index;
      byte[] Padding;
      uint[] Chunk;

      Result.A = SBUtils.__Global.GetC1();
      Result.B = 0xefcdab89;
      Result.C = 0x98badcfe;
      Result.D = 0x10325476;

      // The bit count is computed in a long so that Size values of 512 MiB or more, whose bit
      // count needs more than 32 bits, do not wrap.
      AllSize = (long)Size * 8;

      Padding = new byte[128];
      SBUtils.__Global.ZeroMemory(Padding, 0, Padding.Length);

      // PaddingSize is the number of tail bytes after the last whole block, and i is the gap
      // (marker plus zeros) that makes tail + i + 8 end on a 64-byte boundary. 56 - PaddingSize is
      // unsigned, so a tail above 56 wraps and the int cast turns it negative. Size 10 gives i =
      // 46 and one final block (10 + 46 + 8 = 64); Size 60 gives i = 60 and two blocks (128); Size
      // 56 gives i = 64, also two.
      PaddingSize = (Size % 64); //рассчитываем остаток
      //натягиваем размер данных (с учетом остатка и мишуры) на 64
      if ((int)(56 - PaddingSize) <= 0)
        i = 120 - PaddingSize;
      else
        i = 56 - PaddingSize;

      // The marker byte sits directly after the tail that the next line copies in; the rest of
      // Padding is still zero from the ZeroMemory call.
      Padding[PaddingSize] = 0x80;
      SBUtils.__Global.Move(Buffer, (int)(Size - PaddingSize), Padding, 0, (int)PaddingSize);
      // BitConverter.GetBytes returns the bytes in the machine's byte order. The 8 length bytes
      // land right after the gap, at offset 56 or 120 of Padding.
      byte[] AS = BitConverter.GetBytes(AllSize);
      SBUtils.__Global.Move(AS, 0, Padding, (int)(i + PaddingSize), 8);

      Chunk = new uint[16];

      Index = 0;
      // Index moves through the padded message in 64-byte steps and stops exactly at Size + i + 8.
      // A block that lies wholly inside Buffer is read from Buffer, and the first block that runs
      // past Size takes Padding[0..63]. A block that starts beyond Size takes Padding[64..127].
      // For Size 70, block 0 comes from Buffer, block 64 from Padding offset 0, and Index 128 ends
      // the loop.
      do
      {
        if (Index + 64 <= Size)
          SBUtils.__Global.Move(Buffer, (int)(Index), Chunk, 0, 64);
        else
        {
          uint PaddingOffset;
          if (Index <= Size)
            PaddingOffset = 0;
          else
            PaddingOffset = 64;
          SBUtils.__Global.Move(Padding, (int)PaddingOffset, Chunk, 0, 64);
        }
        SBMD.__Global.InternalMD5(Chunk, ref Result.A, ref Result.B, ref Result.C, ref Result.D);
        Index += 64;
      }
      while (!(Index == Size + i + 8));

      return Result;
    }
    /// <summary>
    /// A null Buffer is passed on with Size 0.
    /// </summary>
    static public TMessageDigest128 HashMD5(Byte[] Buffer)
    {
      int bufferLength;
      bufferLength = Buffer != null ? Buffer.Length : 0;
      return HashMD5(Buffer, (uint)bufferLength);
    }
    
    
    /// <summary>
    /// Streaming update that feeds Size bytes of Chunk into a context prepared by InitializeMD5,
    /// whose Buffer must hold 64 bytes. Each completed 64-byte block is compressed at once. Fewer
    /// than 64 leftover bytes wait in Context.Buffer, with their count in BufSize, for the next
    /// call. Example: with BufSize 10 and Size 100, 54 bytes complete the buffered block, which is
    /// compressed, and the remaining 46 bytes are buffered.
    /// </summary>
    static public void HashMD5(ref TMD5Context Context, byte[] Chunk, uint Size)
    {
      uint F, I;
      uint[] WorkBuf = default(uint[]);
      uint Offset = 0;
      
      // Zero-length input returns before Context.Size changes.
      if (Size == 0)
        return;
      // Context.Size is an int running total of every byte fed in. It is updated before the early
      // return below, so bytes that are only buffered are counted too.
      Context.Size = Context.Size + (int)Size;
      
      //если в буфере уже есть сколько-то байтов, то докидываем их, чтобы получить полный блок
      if (Context.BufSize != 0)
      {
        // F is the room left in the buffered block. When F equals Size, the input exactly
        // completes the block, which is compressed, and Size drops to 0, so nothing is left to
        // buffer.
        F = 64 - Context.BufSize;
        //если собрали все равно меньше полного блока
        if (F > Size)
        {
          SBUtils.__Global.Move(Chunk, 0, Context.Buffer, (int)(Context.BufSize), (int)(Size));
          Context.BufSize = Context.BufSize + Size;
          return;
        }
        //если собрали больше одного блока
        SBUtils.__Global.Move(Chunk, 0, Context.Buffer, (int)(Context.BufSize), (int)F);
        // Offset marks where the unconsumed input starts in Chunk; the block loop and the leftover
        // copy both read from Offset + I.
        Offset = F;
        Size = Size - F;

        WorkBuf = new uint[16];

        SBUtils.__Global.Move(Context.Buffer, 0, WorkBuf, 0, 64);
        SBMD.__Global.InternalMD5(WorkBuf, ref Context.A, ref Context.B, ref Context.C, ref Context.D);
        Context.BufSize = 0;
      }
      
      I = 0;
      //если во входных данных есть еще хотя бы один блок, его тоже обработаем
      if (WorkBuf == null || WorkBuf.Length != 16)
        WorkBuf = new uint[16];

      while (Size >= 64)
      {
        SBUtils.__Global.Move(Chunk, (int)(Offset + I), WorkBuf, 0, 64);
        SBMD.__Global.InternalMD5(WorkBuf, ref Context.A, ref Context.B, ref Context.C, ref Context.D);
        I = I + 64;
        Size = Size - 64;
      }
      //если на этот момент остались "осколки" байтов - запоминаем их в Context, ждем поступления добивающих байтов
      if (Size != 0)
      {
        // BufSize is 0 at this point, either from the start or after the buffered block was
        // flushed, so the leftover bytes go to the start of Context.Buffer.
        SBUtils.__Global.Move(Chunk, (int)(Offset + I), Context.Buffer, 0, (int)(Size));
        Context.BufSize = Size;
      }

    }
    
    /// <summary>
    /// One MD5 compression of a 16-word block into the chaining words A, B, C and D. They are
    /// passed by ref, so the caller's state is updated in place. Chunk must hold at least 16 words.
    /// All sums run inside unchecked, so they wrap modulo 2^32 even in a checked build.
    /// </summary>
    static public void InternalMD5(uint[] Chunk, ref uint A, ref uint B, ref uint C, ref uint D)
    {
      uint iA, iB, iC, iD;

      iA = A; iB = B; iC = C; iD = D;
      unchecked
      {
        // Round 1 has sixteen steps using (x & y) | (~x & z), rotations 7, 12, 17 and 22, and
        // message words 0 to 15 in order. Each step updates one register, cycling A, D, C, B.
        A = A + ((B & C | ~B & D) + (uint)Chunk[0] + (uint)0xd76aa478); A = SBUtils.__Global.ROL(A, 7) + B;
        D = D + ((A & B | ~A & C) + (uint)Chunk[1] + (uint)0xe8c7b756); D = SBUtils.__Global.ROL(D, 12) + A;
        C = C + ((D & A | ~D & B) + (uint)Chunk[2] + (uint)0x242070db); C = SBUtils.__Global.ROL(C, 17) + D;
        B = B + ((C & D | ~C & A) + (uint)Chunk[3] + (uint)0xc1bdceee); B = SBUtils.__Global.ROL(B, 22) + C;
        A = A + ((B & C | ~B & D) + (uint)Chunk[4] + (uint)0xf57c0faf); A = SBUtils.__Global.ROL(A, 7) + B;
        D = D + ((A & B | ~A & C) + (uint)Chunk[5] + (uint)0x4787c62a); D = SBUtils.__Global.ROL(D, 12) + A;
        C = C + ((D & A | ~D & B) + (uint)Chunk[6] + (uint)0xa8304613); C = SBUtils.__Global.ROL(C, 17) + D;
        B = B + ((C & D | ~C & A) + (uint)Chunk[7] + (uint)0xfd469501); B = SBUtils.__Global.ROL(B, 22) + C;
        A = A + ((B & C | ~B & D) + (uint)Chunk[8] + (uint)0x698098d8); A = SBUtils.__Global.ROL(A, 7) + B;
        D = D + ((A & B | ~A & C) + (uint)Chunk[9] + (uint)0x8b44f7af); D = SBUtils.__Global.ROL(D, 12) + A;
        C = C + ((D & A | ~D & B) + (uint)Chunk[10] + (uint)0xffff5bb1); C = SBUtils.__Global.ROL(C, 17) + D;
        B = B + ((C & D | ~C & A) + (uint)Chunk[11] + (uint)0x895cd7be); B = SBUtils.__Global.ROL(B, 22) + C;
        A = A + ((B & C | ~B & D) + (uint)Chunk[12] + (uint)0x6b901122); A = SBUtils.__Global.ROL(A, 7) + B;
        D = D + ((A & B | ~A & C) + (uint)Chunk[13] + (uint)0xfd987193); D = SBUtils.__Global.ROL(D, 12) + A;
        C = C + ((D & A | ~D & B) + (uint)Chunk[14] + (uint)0xa679438e); C = SBUtils.__Global.ROL(C, 17) + D;
        B = B + ((C & D | ~C & A) + (uint)Chunk[15] + (uint)0x49b40821); B = SBUtils.__Global.ROL(B, 22) + C;

        // Round 2 uses (x & z) | (y & ~z), rotations 5, 9, 14 and 20, and word index (1 + 5k) mod
        // 16, giving 1, 6, 11, 0, 5 and so on.
        A = A + ((B & D | C & ~D) + (uint)Chunk[1] + (uint)0xf61e2562); A = SBUtils.__Global.ROL(A, 5) + B;
        D = D + ((A & C | B & ~C) + (uint)Chunk[6] + (uint)0xc040b340); D = SBUtils.__Global.ROL(D, 9) + A;
        C = C + ((D & B | A & ~B) + (uint)Chunk[11] + (uint)0x265e5a51); C = SBUtils.__Global.ROL(C, 14) + D;
        B = B + ((C & A | D & ~A) + (uint)Chunk[0] + (uint)0xe9b6c7aa); B = SBUtils.__Global.ROL(B, 20) + C;
        A = A + ((B & D | C & ~D) + (uint)Chunk[5] + (uint)0xd62f105d); A = SBUtils.__Global.ROL(A, 5) + B;
        D = D + ((A & C | B & ~C) + (uint)Chunk[10] + (uint)0x02441453); D = SBUtils.__Global.ROL(D, 9) + A;
        C = C + ((D & B | A & ~B) + (uint)Chunk[15] + (uint)0xd8a1e681); C = SBUtils.__Global.ROL(C, 14) + D;
        B = B + ((C & A | D & ~A) + (uint)Chunk[4] + (uint)0xe7d3fbc8); B = SBUtils.__Global.ROL(B, 20) + C;
        A = A + ((B & D | C & ~D) + (uint)Chunk[9] + (uint)0x21e1cde6); A = SBUtils.__Global.ROL(A, 5) + B;
        D = D + ((A & C | B & ~C) + (uint)Chunk[14] + (uint)0xc33707d6); D = SBUtils.__Global.ROL(D, 9) + A;
        C = C + ((D & B | A & ~B) + (uint)Chunk[3] + (uint)0xf4d50d87); C = SBUtils.__Global.ROL(C, 14) + D;
        B = B + ((C & A | D & ~A) + (uint)Chunk[8] + (uint)0x455a14ed); B = SBUtils.__Global.ROL(B, 20) + C;
        A = A + ((B & D | C & ~D) + (uint)Chunk[13] + (uint)0xa9e3e905); A = SBUtils.__Global.ROL(A, 5) + B;
        D = D + ((A & C | B & ~C) + (uint)Chunk[2] + (uint)0xfcefa3f8); D = SBUtils.__Global.ROL(D, 9) + A;
        C = C + ((D & B | A & ~B) + (uint)Chunk[7] + (uint)0x676f02d9); C = SBUtils.__Global.ROL(C, 14) + D;
        B = B + ((C & A | D & ~A) + (uint)Chunk[12] + (uint)0x8d2a4c8a); B = SBUtils.__Global.ROL(B, 20) + C;

        // Round 3 uses x ^ y ^ z, rotations 4, 11, 16 and 23, and word index (5 + 3k) mod 16,
        // giving 5, 8, 11, 14, 1 and so on.
        A = A + ((B ^ C ^ D) + (uint)Chunk[5] + (uint)0xfffa3942); A = B + SBUtils.__Global.ROL(A, 4);
        D = D + ((A ^ B ^ C) + (uint)Chunk[8] + (uint)0x8771f681); D = A + SBUtils.__Global.ROL(D, 11);
        C = C + ((D ^ A ^ B) + (uint)Chunk[11] + (uint)0x6d9d6122); C = D + SBUtils.__Global.ROL(C, 16);
        B = B + ((C ^ D ^ A) + (uint)Chunk[14] + (uint)0xfde5380c); B = C + SBUtils.__Global.ROL(B, 23);
        A = A + ((B ^ C ^ D) + (uint)Chunk[1] + (uint)0xa4beea44); A = B + SBUtils.__Global.ROL(A, 4);
        D = D + ((A ^ B ^ C) + (uint)Chunk[4] + (uint)0x4bdecfa9); D = A + SBUtils.__Global.ROL(D, 11);
        C = C + ((D ^ A ^ B) + (uint)Chunk[7] + (uint)0xf6bb4b60); C = D + SBUtils.__Global.ROL(C, 16);
        B = B + ((C ^ D ^ A) + (uint)Chunk[10] + (uint)0xbebfbc70); B = C + SBUtils.__Global.ROL(B, 23);
        A = A + ((B ^ C ^ D) + (uint)Chunk[13] + (uint)0x289b7ec6); A = B + SBUtils.__Global.ROL(A, 4);
        D = D + ((A ^ B ^ C) + (uint)Chunk[0] + (uint)0xeaa127fa); D = A + SBUtils.__Global.ROL(D, 11);
        C = C + ((D ^ A ^ B) + (uint)Chunk[3] + (uint)0xd4ef3085); C = D + SBUtils.__Global.ROL(C, 16);
        B = B + ((C ^ D ^ A) + (uint)Chunk[6] + (uint)0x04881d05); B = C + SBUtils.__Global.ROL(B, 23);
        A = A + ((B ^ C ^ D) + (uint)Chunk[9] + (uint)0xd9d4d039); A = B + SBUtils.__Global.ROL(A, 4);
        D = D + ((A ^ B ^ C) + (uint)Chunk[12] + (uint)0xe6db99e5); D = A + SBUtils.__Global.ROL(D, 11);
        C = C + ((D ^ A ^ B) + (uint)Chunk[15] + (uint)0x1fa27cf8); C = D + SBUtils.__Global.ROL(C, 16);
        B = B + ((C ^ D ^ A) + (uint)Chunk[2] + (uint)0xc4ac5665); B = C + SBUtils.__Global.ROL(B, 23);

        // Round 4 uses y ^ (x | ~z), rotations 6, 10, 15 and 21, and word index 7k mod 16, giving
        // 0, 7, 14, 5, 12 and so on.
        A = A + ((C ^ (B | ~D)) + (uint)Chunk[0] + (uint)0xf4292244); A = B + SBUtils.__Global.ROL(A, 6);
        D = D + ((B ^ (A | ~C)) + (uint)Chunk[7] + (uint)0x432aff97); D = A + SBUtils.__Global.ROL(D, 10);
        C = C + ((A ^ (D | ~B)) + (uint)Chunk[14] + (uint)0xab9423a7); C = D + SBUtils.__Global.ROL(C, 15);
        B = B + ((D ^ (C | ~A)) + (uint)Chunk[5] + (uint)0xfc93a039); B = C + SBUtils.__Global.ROL(B, 21);
        A = A + ((C ^ (B | ~D)) + (uint)Chunk[12] + (uint)0x655b59c3); A = B + SBUtils.__Global.ROL(A, 6);
        D = D + ((B ^ (A | ~C)) + (uint)Chunk[3] + (uint)0x8f0ccc92); D = A + SBUtils.__Global.ROL(D, 10);
        C = C + ((A ^ (D | ~B)) + (uint)Chunk[10] + (uint)0xffeff47d); C = D + SBUtils.__Global.ROL(C, 15);
        B = B + ((D ^ (C | ~A)) + (uint)Chunk[1] + (uint)0x85845dd1); B = C + SBUtils.__Global.ROL(B, 21);
        A = A + ((C ^ (B | ~D)) + (uint)Chunk[8] + (uint)0x6fa87e4f); A = B + SBUtils.__Global.ROL(A, 6);
        D = D + ((B ^ (A | ~C)) + (uint)Chunk[15] + (uint)0xfe2ce6e0); D = A + SBUtils.__Global.ROL(D, 10);
        C = C + ((A ^ (D | ~B)) + (uint)Chunk[6] + (uint)0xa3014314); C = D + SBUtils.__Global.ROL(C, 15);
        B = B + ((D ^ (C | ~A)) + (uint)Chunk[13] + (uint)0x4e0811a1); B = C + SBUtils.__Global.ROL(B, 21);
        A = A + ((C ^ (B | ~D)) + (uint)Chunk[4] + (uint)0xf7537e82); A = B + SBUtils.__Global.ROL(A, 6);
        D = D + ((B ^ (A | ~C)) + (uint)Chunk[11] + (uint)0xbd3af235); D = A + SBUtils.__Global.ROL(D, 10);
        C = C + ((A ^ (D | ~B)) + (uint)Chunk[2] + (uint)0x2ad7d2bb); C = D + SBUtils.__Global.ROL(C, 15);
        B = B + ((D ^ (C | ~A)) + (uint)Chunk[9] + (uint)0xeb86d391); B = C + SBUtils.__Global.ROL(B, 21);
        // Adding back the inputs saved in iA to iD makes the new state depend on both the previous
        // state and this block.
        A = iA + A;
        B = iB + B;
        C = iC + C;
        D = iD + D;
      }
    }
    #endregion /* --------------------- ------- ---------------*/

    #region /* --------------------- MD2 --------------------- */
    /// <summary>
    /// Prepares an MD2 context: Size and BufSize go to zero, and Checksum, Buffer and State are
    /// each made 16 bytes long. Arrays that already have 16 bytes are refilled through FillChar
    /// with 0 instead of being reallocated.
    /// </summary>
    static internal void InitializeMD2(ref TMD2Context Context)
    {
      Context.Size = 0;
      if (Context.Checksum == null || Context.Checksum.Length != 16)
        Context.Checksum = new byte[16];
      else
        SBUtils.__Global.FillChar(Context.Checksum, 16, 0, 0);

      if (Context.Buffer == null || Context.Buffer.Length != 16)
        Context.Buffer = new byte[16];
      else
        SBUtils.__Global.FillChar(Context.Buffer, 16, 0, 0);

      if (Context.State == null || Context.State.Length != 16)
        Context.State = new byte[16];
      else
        SBUtils.__Global.FillChar(Context.State, 16, 0, 0);

      Context.BufSize = 0;
    }
    
    /// <summary>
    /// Adds Size bytes of Buffer, starting at StartIndex, to an MD2 context in 16-byte blocks.
    /// Buffered bytes are first topped up in Context.Buffer, and later whole blocks go to
    /// MD2ProcessBlock straight from Buffer. The remainder is buffered. With BufSize 14 and Size 5,
    /// 2 bytes complete the buffered block, which is processed, and 3 bytes are left buffered. With
    /// BufSize 0 and Size 40, 16 bytes go through the buffer, 16 are processed directly, and 8 are
    /// buffered.
    /// </summary>
    static internal void HashMD2(ref TMD2Context Context, byte[] Buffer, int StartIndex, int Size)
    {
      Context.Size = Context.Size + Size;
      // tmpCount is the room left in the buffer or the whole input, whichever is smaller.
      int tmpCount = (int)SBUtils.__Global.Min(16 - Context.BufSize, Size);
      SBUtils.__Global.Move(Buffer, StartIndex, Context.Buffer, Context.BufSize, tmpCount);
      Context.BufSize = Context.BufSize + tmpCount;
      if (Context.BufSize < 16)
        return; //если что-то накинули в buffer, но suma этого не составило, просто передвигаем счетчик и выходим из процедуры
       
      MD2ProcessBlock(ref Context, Context.Buffer, 0); // первый полный блок обрабатываем.
      Context.BufSize = 0;
      // StartIndex and Size move past the bytes used to fill the buffer, so the loop starts at the
      // first unconsumed byte.
      StartIndex = StartIndex + tmpCount;
      Size = Size - tmpCount;
      
      while (Size >= 16) // если на вход поступил пакет, не кратный 16, то обрабатываем полные блоки, а остаточек отложим в буфер
      {
        MD2ProcessBlock(ref Context, Buffer, StartIndex);
        StartIndex = StartIndex + 16;
        Size = Size - 16;
      }
      //то, что осталось (или, возможно, сам пакет, аля Size < 16) - запоминаем в буфер, объем буфера определяется размером остатка данных (Size).
      SBUtils.__Global.Move(Buffer, StartIndex, Context.Buffer, 0, Size);
      Context.BufSize = Size; //в Context.BufSize засовывается размер остатка.
    }
    #endregion /* --------------------- ------- ---------------*/
  }
}
