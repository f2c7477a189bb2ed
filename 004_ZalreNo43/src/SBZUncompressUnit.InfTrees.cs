namespace SBZUncompressUnit
{
    using System;

    // inftrees.c of zlib: Huffman code decoding tables for inflate
    public partial class __Global
    {
        /// <summary>
        /// lens entries must lie in 0..MAXBITS because they index count.
        /// </summary>
        public const int MAXBITS = 15;

        /* permutation of code lengths */
        internal static readonly ushort[] order = new ushort[] { 16, 17, 18, 0, 8, 7, 9, 6, 10, 5, 11, 4, 12, 3, 13, 2, 14, 1, 15 };

        /* Length codes 257..285 base and extra, distance codes 0..29 base and extra */
        private static readonly ushort[] lbase = new ushort[] { 3, 4, 5, 6, 7, 8, 9, 10, 11, 13, 15, 17, 19, 23, 27, 31,
            35, 43, 51, 59, 67, 83, 99, 115, 131, 163, 195, 227, 258, 0, 0 };
        /// <summary>
        /// Each op entry is 16 plus the number of extra bits read after the base. Entries with bit
        /// 64 set decode as invalid codes.
        /// </summary>
        private static readonly ushort[] lext = new ushort[] { 16, 16, 16, 16, 16, 16, 16, 16, 17, 17, 17, 17, 18, 18, 18, 18,
            19, 19, 19, 19, 20, 20, 20, 20, 21, 21, 21, 21, 16, 201, 196 };
        private static readonly ushort[] dbase = new ushort[] { 1, 2, 3, 4, 5, 7, 9, 13, 17, 25, 33, 49, 65, 97, 129, 193,
            257, 385, 513, 769, 1025, 1537, 2049, 3073, 4097, 6145, 8193, 12289, 16385, 24577, 0, 0 };
        private static readonly ushort[] dext = new ushort[] { 16, 16, 16, 16, 17, 17, 18, 18, 19, 19, 20, 20, 21, 21, 22, 22,
            23, 23, 24, 24, 25, 25, 26, 26, 27, 27, 28, 28, 29, 29, 64, 64 };

        /* fixed literal/length and distance tables, built as inflate_table builds them */
        internal static readonly code[] lenfix = FixedTable(codetype.LENS, 288, 9);
        /// <summary>
        /// Static initializers in this file run in textual order, so these must stay below lbase,
        /// lext, dbase and dext, which the table build reads.
        /// </summary>
        internal static readonly code[] distfix = FixedTable(codetype.DISTS, 32, 5);

        private static code[] FixedTable(codetype type, int codes, uint bits)
        {
            short[] lens = new short[320];
            short[] work = new short[288];
            code[] table = new code[1 << (int)bits];
            int next = 0;
            // Fixed lengths from DEFLATE: symbols 0-143 get 8 bits, 144-255 get 9, 256-279 get 7
            // and 280-287 get 8. Every distance gets 5.
            for (int sym = 0; sym < codes; sym++)
            {
                if (type == codetype.DISTS)
                    lens[sym] = 5;
                else
                    lens[sym] = (short)(sym < 144 ? 8 : sym < 256 ? 9 : sym < 280 ? 7 : 8);
            }
            // Root bits equal to the longest length mean no sub-tables are built, so lenfix fills
            // 512 entries and distfix 32.
            inflate_table(type, lens, (uint)codes, ref table, ref next, ref bits, ref work);
            return table;
        }

        /* backwards increment of the len-bit code huff */
        private static uint NextCode(uint huff, uint len)
        {
            // Adds one to a code kept bit-reversed. With len 3, huff 011 becomes 111, and 111
            // wraps to 0, meaning every code is used.
            uint incr = 1U << (int)(len - 1);
            while ((huff & incr) != 0)
                incr >>= 1;
            return incr != 0 ? (huff & (incr - 1)) + incr : 0;
        }

        /// <summary>
        /// Builds the decoding tables for a canonical Huffman code given by its code lengths
        /// into table[next..]; advances next past the tables built; returns 0 on success,
        /// -1 for an invalid code, 1 when the table space is not enough
        /// </summary>
        internal static int inflate_table(codetype type, short[] lens, uint codes, ref code[] table, ref int next, ref uint bits, ref short[] work)
        {
            uint len, sym, min, max, root, curr, drop, used, huff, incr, fill, low, mask;
            int left, end;
            code here;
            int tableBase = next; /* start of this table in table[] */
            int nextIdx = next;   /* start of the current sub-table */
            ushort[] Base = null;
            ushort[] extra = null;
            int baseOffset = 0;
            ushort[] count = new ushort[MAXBITS + 1];
            ushort[] offs = new ushort[MAXBITS + 1];

            for (sym = 0; sym < codes; sym++)
                count[lens[sym]]++;

            root = bits;
            for (max = MAXBITS; max >= 1; max--)
                if (count[max] != 0)
                    break;
            if (root > max)
                root = max;
            // With no codes at all, two invalid entries and bits 1 still give the decoder a table
            // it can index.
            if (max == 0)
            {                     /* no symbols to code at all */
                here = new code(64, 1, 0); /* invalid code marker */
                table[next++] = here;
                table[next++] = here;
                bits = 1;
                return 0;
            }
            for (min = 1; min < max; min++)
                if (count[min] != 0)
                    break;
            if (root < min)
                root = min;

            /* check for an over-subscribed or incomplete set of lengths */
            left = 1;
            // left counts the codes still free at each length. Three codes of length 1 leave 2 - 3
            // = -1, which is an over-subscribed set.
            for (len = 1; len <= MAXBITS; len++)
            {
                left <<= 1;
                left -= count[len];
                if (left < 0)
                    return -1;
            }
            // An incomplete set is accepted only for a single one-bit length or distance code.
            if (left > 0 && (type == codetype.CODES || max != 1))
                return -1;

            /* offsets in table for each length, then sort symbols by length, by symbol order within each length */
            offs[1] = 0;
            for (len = 1; len < MAXBITS; len++)
                offs[len + 1] = (ushort)(offs[len] + count[len]);
            for (sym = 0; sym < codes; sym++)
                if (lens[sym] != 0)
                    work[offs[lens[sym]]++] = (short)sym;

            // Symbols below end become literal values, end itself becomes end of block, and larger
            // symbols use the base and extra tables at w - baseOffset. DISTS uses end -1, so every
            // distance takes the table path.
            switch (type)
            {
                case codetype.CODES:
                    end = 19;
                    break;
                case codetype.LENS:
                    Base = lbase;
                    extra = lext;
                    baseOffset = 257;
                    end = 256;
                    break;
                default:
                    Base = dbase;
                    extra = dext;
                    end = -1;
                    break;
            }

            huff = 0;
            sym = 0;
            len = min;
            curr = root;
            drop = 0;
            // huff & mask can never equal uint.MaxValue, so the first code longer than root always
            // opens a sub-table.
            low = uint.MaxValue;
            used = 1U << (int)root;
            mask = used - 1;

            if (type == codetype.LENS && used >= SBZCommonUnit.__Global.ENOUGH - SBZCommonUnit.__Global.MAXD)
                return 1;

            /* process all codes and make table entries */
            while (true)
            {
                int w = work[sym];
                if (w < end)
                    here = new code(0, (byte)(len - drop), (ushort)w);
                else if (w > end)
                    here = new code((byte)extra[w - baseOffset], (byte)(len - drop), Base[w - baseOffset]);
                else
                    here = new code(32 + 64, (byte)(len - drop), 0); /* end of block */

                /* replicate for those indices with low len bits equal to huff */
                incr = 1U << (int)(len - drop);
                // A code fills every 2^(len - drop)-th slot of the current table. With root 9, a
                // 7-bit code fills 4 slots.
                fill = 1U << (int)curr;
                // min now holds the current table size, which the next sub-table start skips past.
                min = fill;
                do
                {
                    fill -= incr;
                    table[nextIdx + (int)((huff >> (int)drop) + fill)] = here;
                }
                while (fill != 0);

                huff = NextCode(huff, len);

                sym++;
                if (--count[len] == 0)
                {
                    if (len == max)
                        break;
                    len = (uint)lens[work[sym]];
                }

                /* create new sub-table if needed */
                if (len > root && (huff & mask) != low)
                {
                    if (drop == 0)
                        drop = root;
                    nextIdx += (int)min;

                    /* determine length of next table */
                    curr = len - drop;
                    left = 1 << (int)curr;
                    // Grows the sub-table by a bit while the codes of the lengths reached so far
                    // leave slots unused.
                    while (curr + drop < max)
                    {
                        left -= count[curr + drop];
                        if (left <= 0)
                            break;
                        curr++;
                        left <<= 1;
                    }

                    used += 1U << (int)curr;
                    if (type == codetype.LENS && used >= SBZCommonUnit.__Global.ENOUGH - SBZCommonUnit.__Global.MAXD)
                        return 1;

                    /* point entry in root table to sub-table */
                    low = huff & mask;
                    // The root entry points to the sub-table, with op giving its index bits and
                    // val its offset from tableBase.
                    table[tableBase + (int)low] = new code((byte)curr, (byte)root, (ushort)(nextIdx - tableBase));
                }
            }

            /* fill in the rest of the table for incomplete codes */
            here = new code(64, (byte)(len - drop), 0);
            // Slots no code reached get the invalid entry. Leaving a sub-table switches back to
            // root-sized entries in the root table.
            while (huff != 0)
            {
                if (drop != 0 && (huff & mask) != low)
                {
                    drop = 0;
                    len = root;
                    nextIdx = tableBase;
                    here.bits = (byte)len;
                }
                table[nextIdx + (int)(huff >> (int)drop)] = here;
                huff = NextCode(huff, len);
            }

            // next moves past the root table and all its sub-tables, so the next table can be
            // built directly after.
            next = tableBase + (int)used;
            bits = root;
            return 0;
        }
    }
}
