/*
 * Decompresses zlib-wrapped or raw deflate data held in byte arrays, following the zlib inflate
 * design. Callers set up a TZStreamRec through inflateInit_ or inflateInit2_, which attach an
 * inflate_state_s and reset it. inflate then runs a mode-based state machine that reads next_in
 * from next_in_index and writes next_out from next_out_index, handing bulk literal/length decoding
 * to inflate_fast when enough input and output remain. Both share the bit buffer (hold, bits), the
 * table references and the sliding window in inflate_state_s, and inflate saves its cursor into
 * the stream before returning so the next call resumes where it stopped. updatewindow keeps recent
 * output for back-references across calls, inflateEnd releases the state, and uncompress chains
 * init, one finishing inflate call and end over a whole buffer.
 */
namespace SBZUncompressUnit
{
    using SBZCommonUnit;
    using System;
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    public partial class __Global
    {
        public const int MANY = 1440;
        /// <summary>
        /// Default window exponent used by inflateInit_; 15 gives a window of 1 &lt;&lt; 15 = 32768
        /// bytes.
        /// </summary>
        public const int DEF_WBITS = 15;
        public const int BMAX = 15;

        /// <summary>
        /// Returns a stream with attached state to the start of a new zlib stream without freeing
        /// anything. Counters and message are cleared, the mode goes back to HEAD so the next
        /// inflate reads a header, and the bit buffer and window bookkeeping are emptied so no bits
        /// or history carry over from the earlier stream. Z_STREAM_ERROR is returned when the
        /// stream or its state is null.
        /// </summary>
        public static int inflateReset(ref TZStreamRec z)
        {
            int Result = 0;

            if ((z == null) || (z.@internal == null))
            {
                Result = SBZCommonUnit.__Global.Z_STREAM_ERROR;
                return Result;
            }

            z.total_in = 0;
            z.total_out = 0;
            z.msg = null;
            // 1 is the starting value of an Adler-32 checksum over no data.
            z.adler = 1;
            // reset the state of the window 

            ((inflate_state_s)z.@internal).mode = inflate_mode.HEAD;
            ((inflate_state_s)z.@internal).last = 0;
            ((inflate_state_s)z.@internal).havedict = 0;
            ((inflate_state_s)z.@internal).dmax = 32768;
            ((inflate_state_s)z.@internal).wsize = 0;
            ((inflate_state_s)z.@internal).whave = 0;
            ((inflate_state_s)z.@internal).Write = 0;
            ((inflate_state_s)z.@internal).hold = 0;
            ((inflate_state_s)z.@internal).bits = 0;
            // Both table references point at the shared codes array until a block header selects
            // fixed or dynamic tables; a zero distcodeoffset and next mean nothing has been built
            // into codes yet.
            inflate_state_s State = (((inflate_state_s)(z.@internal)));
            State.lencode = ((inflate_state_s)(z.@internal)).codes;
            State.distcode = ((inflate_state_s)(z.@internal)).codes;
            State.distcodeoffset = 0;
            State.next = 0;

            Result = SBZCommonUnit.__Global.Z_OK;
            return Result;
        }

        /// <summary>
        /// Initializes with the default window exponent DEF_WBITS, so a zlib header is expected and
        /// a window of up to 32768 bytes is allowed.
        /// </summary>
        public static int inflateInit_(ref TZStreamRec z, byte[] version)
        {
            int Result = 0;

            Result = inflateInit2_(ref z, DEF_WBITS, version);
            return Result;
        }

        /// <summary>
        /// Prepares the stream for inflation: checks the version, fills in default allocators,
        /// attaches a fresh inflate_state_s with a 2049-entry codes array, and decodes w into the
        /// wrap flag and window exponent before resetting. A negative w selects raw deflate with no
        /// header or trailer: w = -15 gives wrap 0 and wbits 15, while w = 15 gives wrap (15
        /// &gt;&gt; 4) + 1 = 1. The window itself is not allocated here; updatewindow allocates it
        /// on first use.
        /// </summary>
        public static int inflateInit2_(ref TZStreamRec z, int w, byte[] version)
        {
            int Result = 0;

            if (z == null)
                z = new TZStreamRec();
            // Only the first element of the caller's version bytes is compared with ZLIB_VERSION;
            // an empty or null version gets the same Z_VERSION_ERROR.
            if ((version != null ? version.Length : 0) == 0 || (version)[0] != SBZCommonUnit.__Global.ZLIB_VERSION[0])
            {
                Result = SBZCommonUnit.__Global.Z_VERSION_ERROR;
                return Result;
            }

            if (z == null)
            {
                Result = SBZCommonUnit.__Global.Z_STREAM_ERROR;
                return Result;
            }

            z.msg = "";

            // When no allocator was supplied the defaults are installed and AppData is cleared,
            // since AppData is the context passed to the allocator.
            if (z.zalloc == null)
            {
                z.zalloc = SBZCommonUnit.__Global.zlibAllocMem;
                z.AppData = null;
            }

            if (z.zfree == null)
            {
                z.zfree = SBZCommonUnit.__Global.zlibFreeMem;
            }

            inflate_state_s _internalTemp = new inflate_state_s();
            // codes holds every table built for a dynamic block: first the code-length table,
            // later the literal/length table, and the distance table after it at distcodeoffset.
            _internalTemp.codes = new code[2049];
            z.@internal = _internalTemp;

            if ((z.@internal) == null)
            {
                Result = SBZCommonUnit.__Global.Z_MEM_ERROR;
                return Result;
            }

            // The sign of w carries the wrapper choice; its magnitude is the window exponent.
            if (w < 0)
            {
                w = -w;
                ((inflate_state_s)z.@internal).wrap = 0;
            }
            else
            {
                ((inflate_state_s)z.@internal).wrap = (w >> 4) + 1;
            }

            // After decoding, the exponent must be in 8..15; for example w = 31 gives wrap 2 but
            // fails this range check. On failure the state is dropped, so the stream is left with
            // no internal state.
            if (w < 8 || w > 15)
            {
                z.@internal = null;
                Result = SBZCommonUnit.__Global.Z_STREAM_ERROR;
                return Result;
            }


            ((inflate_state_s)z.@internal).wbits = (uint)w;
            ((inflate_state_s)z.@internal).window = null;
            // Reset finishes the setup: mode HEAD, an empty bit buffer and an empty, unsized
            // window.
            inflateReset(ref z);
            Result = SBZCommonUnit.__Global.Z_OK;
            return Result;
        }
        
        /// <summary>
        /// Convenience entry that passes this library's own ZLIB_VERSION, so the version check in
        /// inflateInit2_ passes.
        /// </summary>
        internal static int inflateInit(ref TZStreamRec strm)
        {
            int Result = 0;

            Result = inflateInit_(ref strm, SBZCommonUnit.__Global.ZLIB_VERSION);
            return Result;
        }
        
        /// <summary>
        /// Frees the window buffer when one was allocated and detaches the state, so the stream
        /// must be initialized again before more use. Returns Z_STREAM_ERROR when the stream, its
        /// state or its free routine is missing.
        /// </summary>
        public static int inflateEnd(ref TZStreamRec z)
        {
            int Result = 0;


            if ((z == null) || (z.@internal == null) || (z.zfree == null))
            {
                Result = SBZCommonUnit.__Global.Z_STREAM_ERROR;
                return Result;
            }

            if (((inflate_state_s)z.@internal).window != null)
            {
                // Freed with zlibFreeMem and AppData as context, matching the zlibAllocMem call
                // that created the window in updatewindow.
                SBZCommonUnit.__Global.zlibFreeMem(z.AppData, ((inflate_state_s)z.@internal).window);
            }

            z.@internal = null;

            Result = SBZCommonUnit.__Global.Z_OK;

            return Result;
        }

        /// <summary>
        /// Peeks at the low n bits of the bit buffer without consuming them; for example n = 4 and
        /// hold = 0xAB give mask 0xF and result 0xB. Bits are consumed separately with DROPBITS.
        /// </summary>
        internal static uint BITSS(uint n, ref uint hold)
        {
            uint Result = 0;
            uint mask = 0;

            mask = (uint)1 << (int)(n);
            mask = mask - 1;
            Result = mask & hold;
            return Result;
        }

        /// <summary>
        /// Appends one input byte above the bits already held, so the buffer fills least
        /// significant bit first: with bits = 3, a byte 0x5A is shifted left by 3 and bits becomes
        /// 11. When no input remains it clears res and leaves hold, bits and the cursor untouched;
        /// res is never set back to true here, so callers start with it true.
        /// </summary>
        internal static void PULLBYTE(ref uint bits, ref uint have, ref bool res, ref byte[] Next, ref int NextIndex, ref uint hold)
        {
            if (have == 0)
            {
                res = false;
                return;
            }
            have--;
            hold += (uint)(Next[NextIndex] << (int)bits);
            NextIndex++;
            bits += 8;
        }
        
        /// <summary>
        /// Pulls whole bytes until at least n bits are held, for example two bytes when bits = 0
        /// and n = 16, or one when bits = 9. It stops early with res false if input runs out,
        /// leaving the partial bits in hold for the next inflate call.
        /// </summary>
        internal static void NEEDBITS(uint n, ref uint bits, ref uint have, ref bool res, ref byte[] Next, ref int NextIndex, ref uint hold)
        {
               while (bits < n)
                   { PULLBYTE(ref bits, ref have, ref res, ref Next, ref NextIndex, ref hold); if (!res) return; }
        }

        /// <summary>
        /// Copies the output written during this inflate call into the circular window so later
        /// calls can resolve distances that reach back past next_out. out1 is avail_out at the
        /// start of the call, so out1 - avail_out is the number of bytes just written, which end at
        /// next_out_index. Returns 1 when the window cannot be allocated and 0 otherwise.
        /// </summary>
        internal static int updatewindow(TZStreamRec strm, uint out1)
        {
            int Result = 0;
            uint dist = 0;
            uint copy = 0;
            byte[] from = null;

            inflate_state_s state;
            // use the window 

            state = ((inflate_state_s)strm.@internal);
            from = ((inflate_state_s)strm.@internal).window;

            // The window is allocated lazily as 1 << wbits bytes (32768 for wbits 15) through
            // zlibAllocMem with AppData; an empty result counts as failure.
            if ((from != null ? from.Length : 0) == 0)
            {
                // if window not in use yet, initialize 
                state.window = SBZCommonUnit.__Global.zlibAllocMem(strm.AppData, 1 << (int)((inflate_state_s)strm.@internal).wbits, 1);
                from = ((inflate_state_s)strm.@internal).window;

                if ((from != null ? from.Length : 0) == 0)
                {
                    Result = 1;
                    return Result;
                }
            }

            // A wsize of zero marks a window that was never sized, so it is sized here and starts
            // empty.
            if (((inflate_state_s)strm.@internal).wsize == 0)
            {
                ((inflate_state_s)strm.@internal).wsize = (uint)1 << (int)((inflate_state_s)strm.@internal).wbits;
                ((inflate_state_s)strm.@internal).Write = 0;
                ((inflate_state_s)strm.@internal).whave = 0;
            }

            // copy state->wsize or less output bytes into the circular window 
            copy = (uint)((int)out1 - strm.avail_out);

            // When this call produced at least a full window of output, only its last wsize bytes
            // matter; they fill the window from the start, so Write goes to 0 and the window is
            // full.
            if (copy >= ((inflate_state_s)strm.@internal).wsize)
            {
                SBUtils.__Global.Move(strm.next_out, (int)(strm.next_out_index - ((inflate_state_s)strm.@internal).wsize), state.window, 0, (int)((inflate_state_s)strm.@internal).wsize);
                ((inflate_state_s)strm.@internal).Write = 0;
                ((inflate_state_s)strm.@internal).whave = ((inflate_state_s)strm.@internal).wsize;

            }
            else
            {
                // Otherwise the bytes go in at Write, first up to the end of the window and the
                // rest wrapped to the start. Example: wsize 32768, Write 32000 and copy 1000 put
                // 768 bytes at 32000..32767 and 232 at 0..231, leaving Write 232 and the window
                // full.
                dist = ((inflate_state_s)strm.@internal).wsize - ((inflate_state_s)strm.@internal).Write;

                if (dist > copy)
                {
                    dist = copy;
                }

                SBUtils.__Global.Move(strm.next_out, (int)(strm.next_out_index - copy), ((inflate_state_s)strm.@internal).window, (int)((inflate_state_s)strm.@internal).Write, (int)dist);
                copy -= dist;

                if (copy != 0)
                {
                    SBUtils.__Global.Move(strm.next_out, (int)(strm.next_out_index - copy), ((inflate_state_s)strm.@internal).window, 0, (int)copy);
                    ((inflate_state_s)strm.@internal).Write = copy;
                    ((inflate_state_s)strm.@internal).whave = ((inflate_state_s)strm.@internal).wsize;
                }
                else
                {
                    ((inflate_state_s)strm.@internal).Write += dist;

                    // Write wraps to 0 when it lands exactly on the end, so it stays below wsize.
                    if (((inflate_state_s)strm.@internal).Write == ((inflate_state_s)strm.@internal).wsize)
                    {
                        ((inflate_state_s)strm.@internal).Write = 0;
                    }

                    // whave counts valid history bytes; it grows until the window first fills and
                    // then stays at wsize.
                    if (((inflate_state_s)strm.@internal).whave < ((inflate_state_s)strm.@internal).wsize)
                    {
                        ((inflate_state_s)strm.@internal).whave += dist;
                    }
                }
            }
            
            Result = 0;
            return Result;
        }

        /// <summary>
        /// Returns the Adler-32 of len bytes of buf starting at Aindex, continued from check. The
        /// bytes are copied into a new array first because adler32 takes a whole array from index
        /// 0. check is read but not changed, so callers store the result themselves.
        /// </summary>
        internal static uint Update(TZStreamRec z, ref uint check, byte[] buf, int Aindex, ref uint len)
        {
            uint Result = 0;
            byte[] data = null;

            SBUtils.__Global.SetLength(ref data, (int)len);
            SBUtils.__Global.Move(buf, Aindex, data, 0, (int)len);
            Result = SBZCommonUnit.__Global.adler32(check, data, len);
            return Result;
        }

        /// <summary>
        /// Swaps the byte order of a 32-bit value, turning a big-endian field read least
        /// significant byte first into its numeric value; input bytes 01 02 03 04 give hold
        /// 0x04030201 and the result 0x01020304.
        /// </summary>
        internal static uint REVERSE(ref uint q)
        {
            uint Result = 0;

            Result = ((q >> 24) & 255) + ((q >> 8) & 65280) + ((q & 65280) << 8) + ((q & 255) << 24);
            return Result;
        }

        /// <summary>
        /// Empties the bit buffer; used after whole-byte fields so the next field starts on a fresh
        /// byte.
        /// </summary>
        internal static void INITBITS(ref uint bits, ref uint hold)
        {
            hold = 0;
            bits = 0;
        }

        /// <summary>
        /// Consumes the low n bits; hold 0b1011 with bits 4 and n 2 leaves hold 0b10 and bits 2.
        /// Callers must hold at least n bits first, or bits would wrap below zero.
        /// </summary>
        internal static void DROPBITS(uint n, ref uint bits, ref uint hold)
        {
            hold = hold >> (int)n;
            bits = bits - n;
        }

        /// <summary>
        /// Writes inflate's local cursor, remaining counts and bit buffer back into the stream and
        /// its state, so inflate_fast or the caller sees the progress so far; inflate reloads them
        /// after inflate_fast returns.
        /// </summary>
        internal static void RESTORE(ref TZStreamRec strm, ref uint bits, ref uint Left, ref uint have, ref int Next, ref int put, ref uint hold)
        {
            strm.next_out_index = (uint)put;
            strm.next_in_index = (uint)Next;
            strm.avail_out = (int)Left;
            strm.avail_in = (int)have;
            ((inflate_state_s)strm.@internal).hold = hold;
            ((inflate_state_s)strm.@internal).bits = bits;
        }

        /// <summary>
        /// Points decoding at the prebuilt tables lenfix and distfix, with 9 and 5 index bits, for
        /// type 1 blocks; no table is built.
        /// </summary>
        internal static void fixedtables(ref inflate_state_s state)
        {
            state.distcode = distfix;
            state.distcodeoffset = 0;
            state.distbits = 5;
            state.lencode = lenfix;
            state.lenbits = 9;
        }

        /// <summary>
        /// Drops bits down to a byte boundary; bits 13 loses 13 &amp; 7 = 5 bits and keeps 8.
        /// Stored blocks and the trailer need this because they start on a whole byte.
        /// </summary>
        internal static void BYTEBITS(ref uint bits, ref uint hold)
        {
            hold = hold >> ((int)bits & 7);
            bits = bits - (bits & 7);
        }
        
        /// <summary>
        /// Decodes as much input as it can into next_out, resuming from the mode saved in the
        /// state. Each pass of the loop handles the current mode and either moves on or leaves with
        /// leave set when input or output runs out; done, error and memory modes reach the final
        /// break instead. Afterwards the cursor is saved, the window updated, totals and the
        /// running Adler-32 advanced, and data_type set. Z_STREAM_END means the trailer matched,
        /// Z_DATA_ERROR a bad stream, Z_NEED_DICT a preset dictionary is wanted, and Z_BUF_ERROR no
        /// progress or an unfinished Z_FINISH.
        /// </summary>
        public static int inflate(ref TZStreamRec z, int flush)
        {
            int Result = 0;

            short[] lens = null;
            short[] work = null;
            inflate_state_s State;
            int NextIn = 0;
            int put = 0;
            int from = 0;
            byte[] from_ar = null;
            int ret = 0;
            uint bits = 0;
            uint have = 0;
            uint left = 0;
            uint _in = 0;
            uint _out = 0;
            uint cntcopy = 0;
            uint len = 0;
            uint windowBits = 0;
            uint blockType = 0;
            uint hold = 0;
            code here;
            code prev;
            bool inflateCond1 = false;
            bool leave = false;

            // Output must be present; input may be null only when avail_in is zero.
            if ((z == null) || (z.@internal == null) ||
                ((z.next_out == null) || (z.next_in == null && z.avail_in != 0)))
            {
                Result = SBZCommonUnit.__Global.Z_STREAM_ERROR;
                return Result;
            }

            State = (((inflate_state_s)(z.@internal)));
            
            if ((lens != null ? lens.Length : 0) == 0)
                SBUtils.__Global.SetLength(ref State.lens, 320);

            // State.work is allocated on first use with 288 entries and passed to each
            // inflate_table call.
            if (((inflate_state_s)(z.@internal)).work == null)
                SBUtils.__Global.SetLength(ref State.work, 288);


            // A Z_BLOCK stop at a block boundary leaves the mode TYPEB; moving to TYPEDO here
            // makes the resumed call read the next block header instead of stopping again at once.
            if (((inflate_state_s)(z.@internal)).mode == inflate_mode.TYPEB)
            {
                ((inflate_state_s)z.@internal).mode = inflate_mode.TYPEDO;    // skip check 
            }


            // The cursor and bit buffer are copied into locals for the loop and written back with
            // RESTORE; _in and _out keep the counts at entry so the amounts consumed and produced
            // in this call can be computed at the end.
            inflateCond1 = true;
            put = (int)z.next_out_index;
            NextIn = (int)z.next_in_index;
            left = (uint)z.avail_out;
            have = (uint)z.avail_in;
            hold = ((inflate_state_s)z.@internal).hold;
            bits = ((inflate_state_s)z.@internal).bits;
            _in = have;
            _out = left;
            ret = 0;

            while (true)
            {
                if (!inflateCond1)
                {
                    leave = true;
                    break;
                }

                if (((inflate_state_s)z.@internal).mode == inflate_mode.HEAD)
                {
                    // With wrap 0 (raw deflate) there is no header, so decoding starts straight at
                    // a block header.
                    if (((inflate_state_s)z.@internal).wrap == 0)
                    {
                        ((inflate_state_s)z.@internal).mode = inflate_mode.TYPEDO;
                    }
                    else
                    {
                        NEEDBITS(16, ref bits, ref have, ref inflateCond1, ref z.next_in, ref NextIn, ref hold);
                        if (!inflateCond1)
                        {
                            leave = true;
                            break;
                        }

                        // The two header bytes, first byte in the low 8 bits of hold, must form a
                        // 16-bit value divisible by 31 when read with the first byte high; bytes
                        // 0x78 0x9C give 0x789C = 30876 = 31 * 996, which passes. Then the low 4
                        // bits of the first byte must be 8, the deflate method.
                        if ((((BITSS(8, ref hold) << 8) + (hold >> 8))) % 31 != 0)
                        {
                            z.msg = "incorrect header check";
                            ((inflate_state_s)z.@internal).mode = inflate_mode.BAD;
                        }
                        else if (BITSS(4, ref hold) != 8)
                        {
                            z.msg = "unknown compression method";
                            ((inflate_state_s)z.@internal).mode = inflate_mode.BAD;
                        }
                        else
                        {
                            // After the method nibble is dropped, the next 4 bits give the window
                            // exponent minus 8; 0x78 gives 7 + 8 = 15. A stream needing a larger
                            // window than wbits allows is rejected.
                            DROPBITS(4, ref bits, ref hold);
                            windowBits = BITSS(4, ref hold) + 8;
                            if (windowBits > ((inflate_state_s)z.@internal).wbits)
                            {
                                z.msg = "invalid window size";
                                ((inflate_state_s)z.@internal).mode = inflate_mode.BAD;
                            }
                            else
                            {
                                ((inflate_state_s)z.@internal).dmax = (uint)1 << (int)windowBits;
                                // adler32 over no data gives the starting checksum, so both the
                                // stream's and the state's running check start fresh.
                                z.adler = SBZCommonUnit.__Global.adler32(0, SBZCommonUnit.__Global.Z_NULL, 0);
                                ((inflate_state_s)z.@internal).check = SBZCommonUnit.__Global.adler32(0, SBZCommonUnit.__Global.Z_NULL, 0);

                                // With the method nibble dropped, bit 0x200 of hold is bit 5 of
                                // the second header byte, the preset-dictionary flag; 0x9C has it
                                // clear, so decoding goes straight to the first block.
                                if ((hold & 0x200) != 0)
                                {
                                    ((inflate_state_s)z.@internal).mode = inflate_mode.DICTID;
                                }
                                else
                                {
                                    ((inflate_state_s)z.@internal).mode = inflate_mode.TYPEB;
                                }

                                // The header is exactly 16 bits, so the buffer is emptied rather
                                // than partly dropped.
                                INITBITS(ref bits, ref hold);
                            }
                        }
                    }
                    continue;
                }

                if (((inflate_state_s)z.@internal).mode == inflate_mode.DICTID)
                {
                    // The dictionary id is four bytes, most significant first, so REVERSE gives
                    // its value; it is stored in adler so the caller can tell which dictionary is
                    // wanted.
                    NEEDBITS(32, ref bits, ref have, ref inflateCond1, ref z.next_in, ref NextIn, ref hold);
                    if (!inflateCond1)
                    {
                        leave = true;
                        break;
                    }
                    z.adler = REVERSE(ref hold);
                    ((inflate_state_s)z.@internal).check = REVERSE(ref hold);

                    INITBITS(ref bits, ref hold);
                    ((inflate_state_s)z.@internal).mode = inflate_mode.DICT;
                }

                if (((inflate_state_s)z.@internal).mode == inflate_mode.DICT)
                {
                    // Without a dictionary loaded, inflate saves its cursor and returns
                    // Z_NEED_DICT with the mode still DICT, so each call returns here until
                    // havedict is nonzero.
                    if (((inflate_state_s)z.@internal).havedict == 0)
                    {
                        z.next_out_index = (uint)put;
                        z.next_in_index = (uint)NextIn;
                        z.avail_out = (int)left;
                        z.avail_in = (int)have;
                        ((inflate_state_s)z.@internal).hold = hold;
                        ((inflate_state_s)z.@internal).bits = bits;
                        Result = SBZCommonUnit.__Global.Z_NEED_DICT;
                        return Result;
                    }

                    // Once a dictionary is present the checksum restarts, since the trailer covers
                    // only the decompressed data.
                    z.adler = SBZCommonUnit.__Global.adler32(0, SBZCommonUnit.__Global.Z_NULL, 0);
                    ((inflate_state_s)z.@internal).check = SBZCommonUnit.__Global.adler32(0, SBZCommonUnit.__Global.Z_NULL, 0);

                    ((inflate_state_s)z.@internal).mode = inflate_mode.TYPEB;
                }

                if (((inflate_state_s)z.@internal).mode == inflate_mode.TYPEB)
                {
                    // Z_BLOCK asks inflate to stop at each block boundary; leaving here saves the
                    // cursor with mode TYPEB, which the entry code turns into TYPEDO on the next
                    // call.
                    if (flush == SBZCommonUnit.__Global.Z_BLOCK)
                    {
                        inflateCond1 = false;
                        leave = true;
                        break;
                    }
                    ((inflate_state_s)z.@internal).mode = inflate_mode.TYPEDO;
                }

                if (((inflate_state_s)z.@internal).mode == inflate_mode.TYPEDO)
                {
                    // After the final block the bit buffer is aligned to a byte because the
                    // trailer starts on a whole byte.
                    if (((inflate_state_s)z.@internal).last != 0)
                    {
                        BYTEBITS(ref bits, ref hold);
                        ((inflate_state_s)z.@internal).mode = inflate_mode.CHECK;
                    }
                    else
                    {
                        // A block header is three bits: a final-block flag, then two bits of block
                        // type, lowest bit first.
                        NEEDBITS(3, ref bits, ref have, ref inflateCond1, ref z.next_in, ref NextIn, ref hold);
                        if (!inflateCond1)
                        {
                            leave = true;
                            break;
                        }
                        ((inflate_state_s)z.@internal).last = (int)BITSS(1, ref hold);
                        DROPBITS(1, ref bits, ref hold);
                        // Type 0 is stored, 1 uses the fixed tables, 2 carries its own tables and
                        // 3 is invalid. Both type bits are dropped after the switch, whatever the
                        // type.
                        switch ((blockType = BITSS(2, ref hold)))
                        {
                            case 0:
                                ((inflate_state_s)z.@internal).mode = inflate_mode.STORED;
                                break;

                            case 1:
                                State = (((inflate_state_s)z.@internal));
                                fixedtables(ref State);
                                ((inflate_state_s)z.@internal).mode = inflate_mode.LEN;
                                break;

                            case 2:
                                ((inflate_state_s)z.@internal).mode = inflate_mode.TABLE;
                                break;

                            case 3:
                                z.msg = "invalid block type";
                                ((inflate_state_s)z.@internal).mode = inflate_mode.BAD;
                                break;
                            default:
                                break;
                        }
                        DROPBITS(2, ref bits, ref hold);
                    }
                    continue;
                }

                if (((inflate_state_s)z.@internal).mode == inflate_mode.STORED)
                {
                    // Stored block: the remaining bits of the header byte are discarded, then 32
                    // bits hold LEN in the low 16 and its one's complement NLEN in the high 16.
                    BYTEBITS(ref bits, ref hold);
                    NEEDBITS(32, ref bits, ref have, ref inflateCond1, ref z.next_in, ref NextIn, ref hold);
                    if (!inflateCond1)
                    {
                        leave = true;
                        break;
                    }

                    // LEN 5 is 0x0005 and NLEN must be 0xFFFA, since 0xFFFA ^ 0xFFFF = 5; any
                    // mismatch marks the stream bad.
                    if ((hold & 65535) != ((hold >> 16) ^ 65535))
                    {
                        z.msg = "invalid stored block lengths";
                        ((inflate_state_s)z.@internal).mode = inflate_mode.BAD;
                        continue;
                    }
                    ((inflate_state_s)z.@internal).Length = hold & 65535;
                    // The lengths were whole bytes, so the buffer is emptied and the next input
                    // byte is the first stored byte.
                    INITBITS(ref bits, ref hold);
                    ((inflate_state_s)z.@internal).mode = inflate_mode.COPY;
                }

                if (((inflate_state_s)z.@internal).mode == inflate_mode.COPY)
                {
                    // Copies stored bytes straight from input to output, as many as input, output
                    // and the remaining Length allow. When Length reaches 0 the next block header
                    // is read; when either buffer is exhausted the call leaves with Length keeping
                    // what is still owed.
                    cntcopy = ((inflate_state_s)z.@internal).Length;
                    if (cntcopy != 0)
                    {
                        if (cntcopy > have)
                        {
                            cntcopy = have;
                        }
                        if (cntcopy > left)
                        {
                            cntcopy = left;
                        }
                        if (cntcopy == 0)
                        {
                            leave = true;
                            break;
                        }
                        // Example: Length 1000, have 300 and left 500 copy 300 bytes now and leave
                        // Length 700 for later calls.
                        SBUtils.__Global.Move(z.next_in, NextIn, z.next_out, put, (int)cntcopy);
                        have -= cntcopy;
                        NextIn += (int)cntcopy;
                        left -= cntcopy;
                        put += (int)cntcopy;
                        ((inflate_state_s)z.@internal).Length = (((inflate_state_s)z.@internal).Length) - cntcopy;
                    }
                    else
                    {
                        ((inflate_state_s)z.@internal).mode = inflate_mode.TYPEB;
                    }
                    continue;
                }

                if (((inflate_state_s)z.@internal).mode == inflate_mode.TABLE)
                {
                    // A dynamic block header starts with 14 bits: 5 bits of literal/length count
                    // minus 257, 5 bits of distance count minus 1, and 4 bits of code-length count
                    // minus 4. Field values 29, 29 and 15 give 286, 30 and 19.
                    NEEDBITS(14, ref bits, ref have, ref inflateCond1, ref z.next_in, ref NextIn, ref hold);
                    if (!inflateCond1)
                    {
                        leave = true;
                        break;
                    }
                    ((inflate_state_s)z.@internal).nlen = BITSS(5, ref hold) + 257;
                    DROPBITS(5, ref bits, ref hold);
                    ((inflate_state_s)z.@internal).ndist = BITSS(5, ref hold) + 1;
                    DROPBITS(5, ref bits, ref hold);
                    ((inflate_state_s)z.@internal).ncode = BITSS(4, ref hold) + 4;
                    DROPBITS(4, ref bits, ref hold);
                    ((inflate_state_s)z.@internal).have = 0;
                    ((inflate_state_s)z.@internal).mode = inflate_mode.LENLENS;
                }

                // Reads ncode 3-bit code lengths for the code-length alphabet, storing each at the
                // slot the order table gives; have counts them, so a call that runs out of input
                // resumes with the next one.
                if (((inflate_state_s)z.@internal).mode == inflate_mode.LENLENS)
                {
                    while (((inflate_state_s)z.@internal).have < ((inflate_state_s)z.@internal).ncode)
                    {
                        NEEDBITS(3, ref bits, ref have, ref inflateCond1, ref z.next_in, ref NextIn, ref hold);
                        if (!inflateCond1)
                            break;
                        ((inflate_state_s)z.@internal).lens[order[(int)((inflate_state_s)z.@internal).have]] = (byte)BITSS(3, ref hold);
                        ((inflate_state_s)z.@internal).have++;
                        DROPBITS(3, ref bits, ref hold);
                    }
                    if (!inflateCond1)
                    {
                        leave = true;
                        break;
                    }

                    // Slots not sent in the header get length 0, so all 19 entries are defined
                    // before the table is built.
                    while (((inflate_state_s)z.@internal).have < 19)
                    {
                        ((inflate_state_s)z.@internal).lens[order[(int)((inflate_state_s)z.@internal).have]] = (short)0;
                        ((inflate_state_s)z.@internal).have++;
                    }

                    // The code-length table is built at the start of codes with 7 index bits; next
                    // and lenbits are passed by reference to inflate_table.
                    State = (((inflate_state_s)z.@internal));
                    State.next = 0;
                    State.lencode = ((inflate_state_s)z.@internal).codes;
                    State.lenbits = 7;
                    ret = inflate_table(codetype.CODES, State.lens, 19, ref State.codes, ref State.next, ref State.lenbits, ref State.work);
                    if (ret != 0)
                    {
                        z.msg = "invalid code lengths set";
                        ((inflate_state_s)z.@internal).mode = inflate_mode.BAD;
                        continue;
                    }
                    ((inflate_state_s)z.@internal).have = 0;
                    ((inflate_state_s)z.@internal).mode = inflate_mode.CODELENS;
                }

                // Decodes nlen + ndist code lengths with the code-length table. Each symbol is
                // looked up by peeking lenbits bits and pulling bytes until the entry's own bit
                // count is held, since the table index can be wider than the actual code.
                if (((inflate_state_s)z.@internal).mode == inflate_mode.CODELENS)
                {
                    while (((inflate_state_s)z.@internal).have < ((inflate_state_s)z.@internal).nlen + ((inflate_state_s)z.@internal).ndist)
                    {
                        while (true)
                        {
                            here = ((inflate_state_s)z.@internal).lencode[(int)BITSS(((inflate_state_s)z.@internal).lenbits, ref hold)];
                            if (!(here.bits > bits))
                                break;
                            PULLBYTE(ref bits, ref have, ref inflateCond1, ref z.next_in, ref NextIn, ref hold);
                            if (!inflateCond1)
                                break;
                        }
                        if (!inflateCond1)
                            break;

                        // Symbols 0..15 are code lengths and are stored as they are.
                        if (here.val < 16)
                        {
                            NEEDBITS(here.bits, ref bits, ref have, ref inflateCond1, ref z.next_in, ref NextIn, ref hold);
                            if (!inflateCond1)
                                break;
                            DROPBITS(here.bits, ref bits, ref hold);
                            ((inflate_state_s)z.@internal).lens[(int)((inflate_state_s)z.@internal).have] = (short)here.val;
                            ((inflate_state_s)z.@internal).have++;
                        }
                        else
                        {
                            // Symbol 16 repeats the previous length 3..6 times from 2 extra bits,
                            // so a previous length must exist; extra bits 3 give 6 copies.
                            if (here.val == 16)
                            {
                                NEEDBITS(here.bits + 2u, ref bits, ref have, ref inflateCond1, ref z.next_in, ref NextIn, ref hold);
                                if (!inflateCond1)
                                    break;
                                DROPBITS(here.bits, ref bits, ref hold);
                                if (((inflate_state_s)z.@internal).have == 0)
                                {
                                    z.msg = "invalid bit length repeat";
                                    ((inflate_state_s)z.@internal).mode = inflate_mode.BAD;
                                    continue;
                                }
                                len = (uint)((inflate_state_s)z.@internal).lens[(int)(((inflate_state_s)z.@internal).have - 1)];
                                cntcopy = 3 + BITSS(2, ref hold);
                                DROPBITS(2, ref bits, ref hold);
                            }
                            else if (here.val == 17)
                            {
                                // Symbol 17 writes 3..10 zeros from 3 extra bits.
                                NEEDBITS(here.bits + 3u, ref bits, ref have, ref inflateCond1, ref z.next_in, ref NextIn, ref hold);
                                if (!inflateCond1)
                                    break;
                                DROPBITS(here.bits, ref bits, ref hold);
                                len = 0;
                                cntcopy = 3 + BITSS(3, ref hold);
                                DROPBITS(3, ref bits, ref hold);
                            }
                            else
                            {
                                // Symbol 18 writes 11..138 zeros from 7 extra bits; extra bits 127
                                // give 11 + 127 = 138.
                                NEEDBITS(here.bits + 7u, ref bits, ref have, ref inflateCond1, ref z.next_in, ref NextIn, ref hold);
                                if (!inflateCond1)
                                    break;
                                DROPBITS(here.bits, ref bits, ref hold);
                                len = 0;
                                cntcopy = 11 + BITSS(7, ref hold);
                                DROPBITS(7, ref bits, ref hold);
                            }

                            // A repeat may not run past the nlen + ndist lengths the header
                            // declared.
                            if (((inflate_state_s)z.@internal).have + cntcopy > ((inflate_state_s)z.@internal).nlen + ((inflate_state_s)z.@internal).ndist)
                            {
                                z.msg = "invalid bit length repeat";
                                ((inflate_state_s)z.@internal).mode = inflate_mode.BAD;
                            }
                            else
                            {
                                while (cntcopy != 0)
                                {
                                    ((inflate_state_s)z.@internal).lens[(int)((inflate_state_s)z.@internal).have] = (short)len;
                                    ((inflate_state_s)z.@internal).have++;
                                    cntcopy--;
                                }
                            }
                        }
                    }
                    // Running out of input leaves mid-list; have keeps the count so decoding
                    // resumes at the next length.
                    if (!inflateCond1)
                    {
                        leave = true;
                        break;
                    }

                    if (((inflate_state_s)z.@internal).mode == inflate_mode.BAD)
                    {
                        leave = true;
                        break;
                    }

                    // The literal/length table is built into codes from index 0 with 9 root bits
                    // over the first nlen lengths, replacing the code-length table, which is no
                    // longer needed.
                    State = (((inflate_state_s)z.@internal));
                    State.next = 0;
                    State.lencode = State.codes;
                    State.lenbits = 9;

                    ret = inflate_table(codetype.LENS, State.lens, State.nlen, ref State.codes, ref State.next, ref State.lenbits, ref State.work);

                    if (ret != 0)
                    {
                        z.msg = "invalid literal/lengths set";
                        ((inflate_state_s)z.@internal).mode = inflate_mode.BAD;
                        continue;
                    }

                    // The distance table goes into the same codes array right after the
                    // literal/length table, so distcodeoffset takes next and every distance lookup
                    // adds it.
                    State = (((inflate_state_s)z.@internal));
                    State.distcode = State.codes;
                    State.distcodeoffset = (uint)State.next;
                    State.distbits = 6;

                    // The distance lengths follow the nlen literal/length lengths in lens; they
                    // are copied into a separate array starting at 0 for inflate_table and copied
                    // back afterwards.
                    SBUtils.__Global.SetLength(ref work, (State.lens != null ? State.lens.Length : 0) - (int)State.nlen);

                    int upper = (work != null ? work.Length : 0) - 1;
                    for (int index = 0; index <= upper; index++)
                    {
                        work[index] = State.lens[index + (int)State.nlen];
                    }

                    // Distance table with 6 root bits, built over ndist lengths.
                    ret = inflate_table(codetype.DISTS, work, State.ndist, ref State.codes, ref State.next, ref State.distbits, ref State.work);
                    SBUtils.__Global.Move(work, 0, State.lens, (int)State.nlen, (work != null ? work.Length : 0));

                    if (ret != 0)
                    {
                        z.msg = "invalid distances set";
                        ((inflate_state_s)z.@internal).mode = inflate_mode.BAD;
                        continue;
                    }

                    ((inflate_state_s)z.@internal).mode = inflate_mode.LEN;
                }

                if (((inflate_state_s)z.@internal).mode == inflate_mode.LEN)
                {
                    // With at least 6 input bytes and 258 output bytes, inflate_fast can decode
                    // whole codes without per-byte checks, so the cursor is handed over through
                    // the stream and reloaded afterwards. inflate_fast sets mode TYPEB or BAD when
                    // it stops at a block end or error, which the next pass picks up.
                    if (have >= 6 && left >= 258)
                    {
                        RESTORE(ref z, ref bits, ref left, ref have, ref NextIn, ref put, ref hold);
                        inflate_fast(ref z, (int)_out);
                        put = (int)z.next_out_index;
                        NextIn = (int)z.next_in_index;
                        left = (uint)z.avail_out;
                        have = (uint)z.avail_in;
                        hold = ((inflate_state_s)z.@internal).hold;
                        bits = ((inflate_state_s)z.@internal).bits;
                        continue;
                    }

                    // Slow path: peek lenbits bits into the literal/length table and pull bytes
                    // until the entry's code length is available.
                    while (true)
                    {
                        here = ((inflate_state_s)z.@internal).lencode[(int)BITSS(((inflate_state_s)z.@internal).lenbits, ref hold)];
                        if (!(here.bits > bits))
                            break;
                        PULLBYTE(ref bits, ref have, ref inflateCond1, ref z.next_in, ref NextIn, ref hold);
                        if (!inflateCond1)
                            break;
                    }
                    if (!inflateCond1)
                    {
                        leave = true;
                        break;
                    }

                    // An entry with nonzero op and a zero high nibble links to a second-level
                    // table: prev.val is its start and op its index bits, taken from the bits
                    // above the first-level code. The first-level bits are dropped only after the
                    // second-level entry is complete.
                    if (here.op != 0 && (here.op & 240) == 0)
                    {
                        prev = here;
                        while (true)
                        {
                            here = ((inflate_state_s)z.@internal).lencode[(int)(prev.val + (BITSS((uint)prev.bits + (uint)prev.op, ref hold) >> prev.bits))];
                            if (!((uint)(prev.bits + here.bits) > bits))
                                break;
                            PULLBYTE(ref bits, ref have, ref inflateCond1, ref z.next_in, ref NextIn, ref hold);
                            if (!inflateCond1)
                                break;
                        }
                        if (!inflateCond1)
                        {
                            leave = true;
                            break;
                        }
                        DROPBITS(prev.bits, ref bits, ref hold);
                    }

                    DROPBITS(here.bits, ref bits, ref hold);
                    ((inflate_state_s)z.@internal).Length = here.val;
                    // op 0 is a literal with the byte in val; bit 32 marks end of block; bit 64 an
                    // invalid code; otherwise val is a length base and op & 15 the count of extra
                    // bits.
                    if (here.op == 0)
                    {
                        ((inflate_state_s)z.@internal).mode = inflate_mode.LIT;
                        continue;
                    }

                    if ((here.op & 32) != 0)
                    {
                        ((inflate_state_s)z.@internal).mode = inflate_mode.TYPEB;
                        continue;
                    }

                    if ((here.op & 64) != 0)
                    {
                        z.msg = "invalid literal/length code";
                        ((inflate_state_s)z.@internal).mode = inflate_mode.BAD;
                        continue;
                    }

                    ((inflate_state_s)z.@internal).extra = (uint)(here.op & 15);
                    ((inflate_state_s)z.@internal).mode = inflate_mode.LENEXT;
                }

                if (((inflate_state_s)z.@internal).mode == inflate_mode.LENEXT)
                {
                    // Extra bits are added to the length base; base 11 with one extra bit of 1
                    // gives length 12.
                    if (((inflate_state_s)z.@internal).extra != 0)
                    {
                        NEEDBITS(((inflate_state_s)z.@internal).extra, ref bits, ref have, ref inflateCond1, ref z.next_in, ref NextIn, ref hold);
                        if (!inflateCond1)
                        {
                            leave = true;
                            break;
                        }
                        ((inflate_state_s)z.@internal).Length = (((inflate_state_s)z.@internal).Length) + BITSS(((inflate_state_s)z.@internal).extra, ref hold);
                        DROPBITS(((inflate_state_s)z.@internal).extra, ref bits, ref hold);
                    }
                    ((inflate_state_s)z.@internal).mode = inflate_mode.DIST;
                }

                if (((inflate_state_s)z.@internal).mode == inflate_mode.DIST)
                {
                    // Distance codes are looked up the same way, always offset by distcodeoffset
                    // since a dynamic distance table sits after the length table in codes; for
                    // fixed tables the offset is 0.
                    while (true)
                    {
                        here = ((inflate_state_s)z.@internal).distcode[(int)(BITSS(((inflate_state_s)z.@internal).distbits, ref hold) + ((inflate_state_s)z.@internal).distcodeoffset)];
                        if (!(here.bits > bits))
                            break;
                        PULLBYTE(ref bits, ref have, ref inflateCond1, ref z.next_in, ref NextIn, ref hold);
                        if (!inflateCond1)
                            break;
                    }
                    if (!inflateCond1)
                    {
                        leave = true;
                        break;
                    }

                    // A zero high nibble here means a link to a second-level distance table.
                    if ((here.op & 240) == 0)
                    {
                        prev = here;
                        while (true)
                        {
                            here = ((inflate_state_s)z.@internal).distcode[(int)(prev.val + (BITSS((uint)prev.bits + (uint)prev.op, ref hold) >> prev.bits) + ((inflate_state_s)z.@internal).distcodeoffset)];
                            if (!((uint)(prev.bits + here.bits) > bits))
                                break;
                            PULLBYTE(ref bits, ref have, ref inflateCond1, ref z.next_in, ref NextIn, ref hold);
                            if (!inflateCond1)
                                break;
                        }
                        if (!inflateCond1)
                        {
                            leave = true;
                            break;
                        }
                        DROPBITS(prev.bits, ref bits, ref hold);
                    }

                    DROPBITS(here.bits, ref bits, ref hold);
                    // Bit 64 marks an invalid distance code; otherwise val is the distance base
                    // and op & 15 the number of extra bits.
                    if ((here.op & 64) > 0)
                    {
                        z.msg = "invalid distance code";
                        ((inflate_state_s)z.@internal).mode = inflate_mode.BAD;
                        continue;
                    }
                    ((inflate_state_s)z.@internal).offset = here.val;
                    ((inflate_state_s)z.@internal).extra = (uint)(here.op & 15);
                    ((inflate_state_s)z.@internal).mode = inflate_mode.DISTEXT;
                }

                if (((inflate_state_s)z.@internal).mode == inflate_mode.DISTEXT)
                {
                    if (((inflate_state_s)z.@internal).extra != 0)
                    {
                        NEEDBITS(((inflate_state_s)z.@internal).extra, ref bits, ref have, ref inflateCond1, ref z.next_in, ref NextIn, ref hold);
                        if (!inflateCond1)
                        {
                            leave = true;
                            break;
                        }
                        ((inflate_state_s)z.@internal).offset = (((inflate_state_s)z.@internal).offset) + BITSS(((inflate_state_s)z.@internal).extra, ref hold);
                        DROPBITS(((inflate_state_s)z.@internal).extra, ref bits, ref hold);
                    }
                    // A distance may reach back only as far as output exists: window history plus
                    // the bytes written in this call (_out - left). With whave 0, _out 100 and
                    // left 40, distances up to 60 pass.
                    if (((inflate_state_s)z.@internal).offset > ((inflate_state_s)z.@internal).whave + _out - left)
                    {
                        z.msg = "invalid distance too far back";
                        ((inflate_state_s)z.@internal).mode = inflate_mode.BAD;
                        continue;
                    }
                    ((inflate_state_s)z.@internal).mode = inflate_mode.MATCH;
                }

                if (((inflate_state_s)z.@internal).mode == inflate_mode.MATCH)
                {
                    // A match is copied in pieces as output space allows; Length keeps the bytes
                    // still owed, so MATCH repeats until Length is 0 and then returns to LEN.
                    if (left == 0)
                    {
                        leave = true;
                        break;
                    }

                    // If the distance reaches past this call's output, the copy starts in the
                    // window. Example: wsize 32768, Write 100, 10 bytes written this call, offset
                    // 500: 490 bytes back exceeds Write, so 390 lie behind the wrap and the copy
                    // starts at 32768 - 390 = 32378.
                    cntcopy = _out - left;
                    if (((inflate_state_s)z.@internal).offset > cntcopy)
                    {
                        cntcopy = ((inflate_state_s)z.@internal).offset - cntcopy;
                        if (cntcopy > ((inflate_state_s)z.@internal).Write)
                        {
                            cntcopy -= ((inflate_state_s)z.@internal).Write;
                            from = (int)(((inflate_state_s)z.@internal).wsize - cntcopy);
                        }
                        else
                        {
                            from = (int)(((inflate_state_s)z.@internal).Write - cntcopy);
                        }
                        // A window copy is capped at the match length and may stop at the window
                        // end with Length left over; the next MATCH pass continues from where it
                        // stopped.
                        if (cntcopy > ((inflate_state_s)z.@internal).Length)
                        {
                            cntcopy = ((inflate_state_s)z.@internal).Length;
                        }
                        from_ar = ((inflate_state_s)z.@internal).window;
                    }
                    else
                    {
                        // Otherwise the source is in this call's output, offset bytes behind put;
                        // copying byte by byte lets source and destination overlap, so offset 1
                        // with length 5 repeats the last byte five times.
                        from = put - (int)((inflate_state_s)z.@internal).offset;
                        cntcopy = ((inflate_state_s)z.@internal).Length;
                        from_ar = z.next_out;
                    }

                    if (cntcopy > left)
                    {
                        cntcopy = left;
                    }
                    left -= cntcopy;
                    ((inflate_state_s)z.@internal).Length = (((inflate_state_s)z.@internal).Length) - cntcopy;
                    do
                    {
                        z.next_out[put] = from_ar[from];
                        put++;
                        from++;
                        cntcopy--;
                    }
                    while (cntcopy != 0);

                    if (((inflate_state_s)z.@internal).Length == 0)
                    {
                        ((inflate_state_s)z.@internal).mode = inflate_mode.LEN;
                    }
                }
                else if (((inflate_state_s)z.@internal).mode == inflate_mode.LIT)
                {
                    if (left == 0)
                    {
                        leave = true;
                        break;
                    }
                    // The LEN step stored the literal's byte value in Length.
                    z.next_out[put] = (byte)((inflate_state_s)z.@internal).Length;
                    put++;
                    left--;
                    ((inflate_state_s)z.@internal).mode = inflate_mode.LEN;
                }
                else if (((inflate_state_s)z.@internal).mode == inflate_mode.CHECK)
                {
                    // The zlib trailer is the big-endian Adler-32 of all decompressed data; raw
                    // deflate has none and finishes at once.
                    if (((inflate_state_s)z.@internal).wrap > 0)
                    {
                        NEEDBITS(32, ref bits, ref have, ref inflateCond1, ref z.next_in, ref NextIn, ref hold);
                        if (!inflateCond1)
                        {
                            leave = true;
                            break;
                        }
                        // Output of this call so far is added to the totals and folded into check
                        // before the comparison, and _out is then set to left so the end-of-call
                        // accounting counts only later output.
                        _out -= left;
                        z.total_out += (int)_out;
                        ((inflate_state_s)z.@internal).total = ((inflate_state_s)z.@internal).total + _out;
                        if (_out != 0)
                        {
                            State = (((inflate_state_s)z.@internal));
                            z.adler = Update(z, ref State.check, z.next_out, put - (int)_out, ref _out);
                            ((inflate_state_s)z.@internal).check = Update(z, ref State.check, z.next_out, put - (int)_out, ref _out);
                        }
                        _out = left;
                        // REVERSE turns the trailer bytes into the checksum value for comparison
                        // with check.
                        if (REVERSE(ref hold) != ((inflate_state_s)z.@internal).check)
                        {
                            z.msg = "incorrect data check";
                            ((inflate_state_s)z.@internal).mode = inflate_mode.BAD;
                            continue;
                        }
                        INITBITS(ref bits, ref hold);
                    }
                    ((inflate_state_s)z.@internal).mode = inflate_mode.DONE;
                    // Breaking with leave false maps DONE to Z_STREAM_END below.
                    break;
                }
                else
                {
                    // DONE, BAD, MEM and any other mode not handled above end the loop with leave
                    // false, so the code below turns the mode into a return code.
                    break;
                }
            }

            // leave is set when input or output ran out or Z_BLOCK stopped at a boundary; then ret
            // keeps the 0 it was given and is changed to Z_BUF_ERROR below if nothing moved or
            // Z_FINISH was asked for.
            if (!leave)
            {
                if (((inflate_state_s)z.@internal).mode == inflate_mode.DONE)
                {
                    ret = SBZCommonUnit.__Global.Z_STREAM_END;
                }
                else if (((inflate_state_s)z.@internal).mode == inflate_mode.BAD)
                {
                    ret = SBZCommonUnit.__Global.Z_DATA_ERROR;
                }
                else if (((inflate_state_s)z.@internal).mode == inflate_mode.MEM)
                {
                    Result = SBZCommonUnit.__Global.Z_MEM_ERROR;
                    return Result;
                }
                else
                {
                    Result = SBZCommonUnit.__Global.Z_STREAM_ERROR;
                    return Result;
                }
            }

            // The cursor is saved before the window update because updatewindow reads
            // next_out_index and avail_out from the stream.
            RESTORE(ref z, ref bits, ref left, ref have, ref NextIn, ref put, ref hold);

            // The window is updated when it is already in use, or when output was produced before
            // the stream reached its checksum, so history is kept when later calls may need it; an
            // allocation failure sets mode MEM.
            if (((((inflate_state_s)z.@internal).wsize != 0) ||
                ((((inflate_state_s)z.@internal).mode < inflate_mode.CHECK) && ((int)_out != z.avail_out))) &&
                (updatewindow(z, _out) != 0))
            {
                ((inflate_state_s)z.@internal).mode = inflate_mode.MEM;
                Result = SBZCommonUnit.__Global.Z_MEM_ERROR;
                return Result;
            }

            // _in and _out become the bytes consumed and produced by this call, from the counts
            // saved at entry.
            _in = (uint)((int)_in - z.avail_in);
            _out = (uint)((int)_out - z.avail_out);
            z.total_in += (int)_in;
            z.total_out += (int)(_out);
            ((inflate_state_s)z.@internal).total = ((inflate_state_s)z.@internal).total + _out;

            // The running check covers the bytes just written, which end at next_out_index; raw
            // streams keep no check.
            if (((inflate_state_s)z.@internal).wrap > 0 && _out != 0)
            {
                State = (((inflate_state_s)z.@internal));
                z.adler = Update(z, ref State.check, z.next_out, (int)(z.next_out_index - _out), ref _out);
                State.check = Update(z, ref State.check, z.next_out, (int)(z.next_out_index - _out), ref _out);
            }
            // data_type reports the bits left in the buffer, plus 64 once the final block header
            // was seen and plus 128 when stopped at a block boundary.
            z.data_type = (int)(((inflate_state_s)z.@internal).bits);

            if (((inflate_state_s)z.@internal).last != 0)
                z.data_type = z.data_type + 64;

            if (((inflate_state_s)z.@internal).mode == inflate_mode.TYPEB)
                z.data_type = z.data_type + 128;

            // A call that moves no data, or a Z_FINISH call that did not reach the end, reports
            // Z_BUF_ERROR rather than success.
            if (((_in == 0 && _out == 0) || flush == SBZCommonUnit.__Global.Z_FINISH) && (ret == SBZCommonUnit.__Global.Z_OK))
                ret = SBZCommonUnit.__Global.Z_BUF_ERROR;

            Result = ret;
            return Result;
        }

        /// <summary>
        /// Decodes literal/length and distance codes in a tight loop straight from the stream
        /// buffers, used by inflate when at least 6 input and 258 output bytes remain. start is
        /// avail_out at the start of the inflate call, so outPos - outBeg is the output already
        /// written in that call and tells whether a distance reaches into the window. It stops at a
        /// block end, an invalid code or near the bounds, then gives back unused whole bytes and
        /// stores the cursor in the stream and state.
        /// </summary>
        internal static void inflate_fast(ref TZStreamRec strm, int start)
        {
            inflate_state_s state = (inflate_state_s)strm.@internal;
            // Positions are kept one before the next byte to read or write, so each access
            // pre-increments; Off converts between these and the stream's indexes. next_in_index
            // 10 gives inPos 9, and the first read uses index 10.
            const int Off = 1;
            int inPos = (int)strm.next_in_index - Off;
            int outPos = (int)strm.next_out_index - Off;
            // inLast and outEnd leave 5 input and 257 output bytes of margin, the room one more
            // code may need, so reads and writes within a code are not checked against the buffer
            // ends.
            int inLast = inPos + (strm.avail_in - 5);
            // Example: start 1000, avail_out 600 and next_out_index 400 give outPos 399 and outBeg
            // -1, so outPos - outBeg = 400 bytes written in this inflate call.
            int outBeg = outPos - (start - strm.avail_out);
            int outEnd = outPos + (strm.avail_out - 257);
            uint wsize = state.wsize;
            uint whave = state.whave;
            uint write = state.Write;
            int windowBase = 0;
            uint hold = state.hold;
            uint bits = state.bits;
            code[] lcode = state.lencode;
            code[] dcode = state.distcode;
            uint dcodeOffset = state.distcodeoffset;
            // The masks select the root index bits; lenbits 9 gives lmask 511.
            uint lmask = (1u << (int)state.lenbits) - 1u;
            uint dmask = (1u << (int)state.distbits) - 1u;
            code here;
            uint op;
            uint len;
            uint dist;
            int from;
            byte[] fromArray;
            bool nextLen;
            bool nextDist;
            bool stop = false;

            while (inPos < inLast && outPos < outEnd)
            {
                // Two bytes are added when fewer than 15 bits are held, so a first-level lookup
                // has enough bits without a check per bit.
                if (bits < 15)
                {
                    hold += (uint)(strm.next_in[PreIncrement(ref inPos)] << (int)bits);
                    bits += 8;
                    hold += (uint)(strm.next_in[PreIncrement(ref inPos)] << (int)bits);
                    bits += 8;
                }
                here = lcode[(int)(hold & lmask)];
                do
                {
                    nextLen = false;
                    // The entry's code bits are dropped first, then op decides: 0 literal, bit 16
                    // length base, no bit 64 a link to a second-level table, bit 32 end of block,
                    // otherwise invalid.
                    op = here.bits;
                    hold = hold >> (int)op;
                    bits -= op;
                    op = here.op;
                    if (op == 0)
                    {
                        // literal
                        outPos++;
                        strm.next_out[outPos] = (byte)here.val;
                    }
                    else if ((op & 16) != 0)
                    {
                        // length base
                        len = here.val;
                        // The low 4 bits of op count the extra length bits added to val; val 11
                        // with one extra bit of 1 gives 12.
                        op &= 15;
                        if (op != 0)
                        {
                            if (bits < op)
                            {
                                hold += (uint)(strm.next_in[PreIncrement(ref inPos)] << (int)bits);
                                bits += 8;
                            }
                            len += (uint)((int)hold & ((1 << (int)op) - 1));
                            hold = hold >> (int)op;
                            bits -= op;
                        }
                        // The buffer is topped up again before the distance code is looked up.
                        if (bits < 15)
                        {
                            hold += (uint)(strm.next_in[PreIncrement(ref inPos)] << (int)bits);
                            bits += 8;
                            hold += (uint)(strm.next_in[PreIncrement(ref inPos)] << (int)bits);
                            bits += 8;
                        }
                        here = dcode[(int)((hold & dmask) + dcodeOffset)];
                        do
                        {
                            nextDist = false;
                            op = here.bits;
                            hold = hold >> (int)op;
                            bits -= op;
                            op = here.op;
                            if ((op & 16) != 0)
                            {
                                // distance base
                                dist = here.val;
                                // Distance extra bits can exceed one byte's worth, so up to two
                                // bytes are pulled.
                                op &= 15;
                                if (bits < op)
                                {
                                    hold += (uint)(strm.next_in[PreIncrement(ref inPos)] << (int)bits);
                                    bits += 8;
                                    if (bits < op)
                                    {
                                        hold += (uint)(strm.next_in[PreIncrement(ref inPos)] << (int)bits);
                                        bits += 8;
                                    }
                                }
                                dist += (uint)((int)hold & ((1 << (int)op) - 1));
                                hold = hold >> (int)op;
                                bits -= op;
                                // op now holds the bytes written in this inflate call; a distance
                                // beyond it reaches into the window.
                                op = (uint)(outPos - outBeg);
                                if (dist > op)
                                {
                                    // copy from the window
                                    op = dist - op;
                                    // op is how far back into the window the copy begins; it may
                                    // not exceed the history the window holds.
                                    if (op > whave)
                                    {
                                        strm.msg = "invalid distance too far back";
                                        state.mode = inflate_mode.BAD;
                                        stop = true;
                                        break;
                                    }
                                    // Window positions use the same one-before convention, hence
                                    // windowBase - Off.
                                    from = windowBase - Off;
                                    fromArray = state.window;
                                    // Write 0 means the newest history ends at the window end, so
                                    // the source starts op bytes before it; wsize 32768 and op 10
                                    // give from 32757, one before index 32758.
                                    if (write == 0)
                                    {
                                        from = from + (int)wsize - (int)op;
                                        // If the match is longer than the window part, that part
                                        // is copied and the rest comes from the output dist
                                        // behind, which by then includes the bytes just copied.
                                        if (op < len)
                                        {
                                            len -= op;
                                            do
                                            {
                                                CopyByte(ref outPos, ref from, ref strm.next_out, fromArray);
                                                op--;
                                            }
                                            while (op != 0);
                                            from = outPos - (int)dist;
                                            fromArray = strm.next_out;
                                        }
                                    }
                                    else if (write < op)
                                    {
                                        // wrap around the window
                                        from = from + (int)wsize + (int)write - (int)op;
                                        op -= write;
                                        if (op < len)
                                        {
                                            len -= op;
                                            do
                                            {
                                                CopyByte(ref outPos, ref from, ref strm.next_out, fromArray);
                                                op--;
                                            }
                                            while (op != 0);
                                            from = windowBase - Off;
                                            fromArray = state.window;
                                            if (write < len)
                                            {
                                                op = write;
                                                len -= op;
                                                do
                                                {
                                                    CopyByte(ref outPos, ref from, ref strm.next_out, fromArray);
                                                    op--;
                                                }
                                                while (op != 0);
                                                from = outPos - (int)dist;
                                                fromArray = strm.next_out;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // contiguous in the window
                                        from = from + (int)write - (int)op;
                                        if (op < len)
                                        {
                                            len -= op;
                                            do
                                            {
                                                CopyByte(ref outPos, ref from, ref strm.next_out, fromArray);
                                                op--;
                                            }
                                            while (op != 0);
                                            from = outPos - (int)dist;
                                            fromArray = strm.next_out;
                                        }
                                    }
                                    // Remaining bytes are copied three at a time, then the one or
                                    // two left over.
                                    while (len > 2)
                                    {
                                        CopyByte(ref outPos, ref from, ref strm.next_out, fromArray);
                                        CopyByte(ref outPos, ref from, ref strm.next_out, fromArray);
                                        CopyByte(ref outPos, ref from, ref strm.next_out, fromArray);
                                        len -= 3;
                                    }
                                    if (len != 0)
                                    {
                                        CopyByte(ref outPos, ref from, ref strm.next_out, fromArray);
                                        if (len > 1)
                                        {
                                            CopyByte(ref outPos, ref from, ref strm.next_out, fromArray);
                                        }
                                    }
                                }
                                else
                                {
                                    // copy direct from the output
                                    from = outPos - (int)dist;
                                    do
                                    {
                                        CopyByte(ref outPos, ref from, ref strm.next_out, strm.next_out);
                                        CopyByte(ref outPos, ref from, ref strm.next_out, strm.next_out);
                                        CopyByte(ref outPos, ref from, ref strm.next_out, strm.next_out);
                                        len -= 3;
                                    }
                                    while (len > 2);
                                    if (len != 0)
                                    {
                                        CopyByte(ref outPos, ref from, ref strm.next_out, strm.next_out);
                                        if (len > 1)
                                        {
                                            CopyByte(ref outPos, ref from, ref strm.next_out, strm.next_out);
                                        }
                                    }
                                }
                            }
                            else if ((op & 64) == 0)
                            {
                                // second level distance code
                                here = dcode[here.val + ((int)hold & ((1 << (int)op) - 1)) + (int)dcodeOffset];
                                nextDist = true;
                            }
                            else
                            {
                                strm.msg = "invalid distance code";
                                state.mode = inflate_mode.BAD;
                                stop = true;
                                break;
                            }
                        }
                        while (nextDist);
                        if (stop)
                            break;
                    }
                    else if ((op & 64) == 0)
                    {
                        // second level length code
                        here = lcode[here.val + ((int)hold & ((1 << (int)op) - 1))];
                        nextLen = true;
                    }
                    else
                    {
                        if ((op & 32) != 0)
                        {
                            // end of block
                            state.mode = inflate_mode.TYPEB;
                            stop = true;
                            break;
                        }
                        strm.msg = "invalid literal/length code";
                        state.mode = inflate_mode.BAD;
                        stop = true;
                        break;
                    }
                }
                while (nextLen);
                if (stop)
                    break;
            }

            // return unused bytes
            len = bits >> 3;
            inPos -= (int)len;
            bits -= len << 3;
            hold &= (1u << (int)bits) - 1u;

            strm.next_in_index = (uint)(inPos + Off);
            strm.next_out_index = (uint)(outPos + Off);
            // avail_in and avail_out are rebuilt from the distance to the margins; both branches
            // give 5 + (inLast - inPos) and 257 + (outEnd - outPos).
            if (inPos < inLast)
            {
                strm.avail_in = 5 + (inLast - inPos);
            }
            else
            {
                strm.avail_in = 5 - (inPos - inLast);
            }
            if (outPos < outEnd)
            {
                strm.avail_out = 257 + (outEnd - outPos);
            }
            else
            {
                strm.avail_out = 257 - (outPos - outEnd);
            }
            state.hold = hold;
            state.bits = bits;
        }

        /// <summary>
        /// Advances the position first and returns it, so a read at the returned index is the byte
        /// after the old position.
        /// </summary>
        private static int PreIncrement(ref int pos)
        {
            pos = pos + 1;
            return pos;
        }

        /// <summary>
        /// Advances both positions, then copies one byte; both are in inflate_fast's one-before
        /// convention.
        /// </summary>
        private static void CopyByte(ref int out1, ref int from, ref byte[] out1_ar, byte[] from_ar)
        {
            out1 = out1 + 1;
            from = from + 1;
            out1_ar[out1] = from_ar[from];
        }

        /// <summary>
        /// Decompresses a complete zlib stream in source into dest in one call. On success destLen
        /// becomes the number of bytes produced; otherwise the state is freed and the error
        /// returned, with Z_NEED_DICT reported as Z_BUF_ERROR since no dictionary can be supplied
        /// here.
        /// </summary>
        public static int uncompress(ref byte[] dest, ref uint destLen, byte[] source, uint sourceLen)
        {
            int Result = 0;

            TZStreamRec stream = new TZStreamRec();
            int ret = 0;

            stream.next_in = source;
            stream.avail_in = (int)sourceLen;

            if (!(stream.avail_in == (int)sourceLen))
            {
                Result = SBZCommonUnit.__Global.Z_BUF_ERROR;
                return Result;
            }

            stream.next_out = dest;
            stream.avail_out = (int)destLen;
            if (!(stream.avail_out == (int)destLen))
            {
                Result = SBZCommonUnit.__Global.Z_BUF_ERROR;
                return Result;
            }

            // Null allocators make inflateInit2_ install the defaults.
            stream.zalloc = null;
            stream.zfree = null;
            ret = inflateInit(ref stream);
            if (ret != SBZCommonUnit.__Global.Z_OK)
            {
                Result = ret;
                return Result;
            }

            // The whole input and output are given with Z_FINISH, so anything short of
            // Z_STREAM_END counts as failure here.
            ret = inflate(ref stream, SBZCommonUnit.__Global.Z_FINISH);
            if (ret != SBZCommonUnit.__Global.Z_STREAM_END)
            {
                inflateEnd(ref stream);

                if (ret == SBZCommonUnit.__Global.Z_NEED_DICT || (ret == SBZCommonUnit.__Global.Z_BUF_ERROR && stream.avail_in == 0))
                {
                    Result = SBZCommonUnit.__Global.Z_BUF_ERROR;
                }
                else
                {
                    Result = ret;
                }

                return Result;
            }


            // total_out counts the bytes produced, which is the decompressed size.
            destLen = (uint)stream.total_out;
            ret = inflateEnd(ref stream);

            Result = ret;

            return Result;

        }

    }
}
