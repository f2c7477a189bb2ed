/*
 * Gathers small declarations: a pair of unsigned 32-bit values, a class of SBMath.TLInt and
 * integer fields, a Twofish key-schedule struct, a stream-cipher exception and an ASN.1 tag tree.
 * In the tree, TElASN1ConstrainedTag.LoadFromBuffer copies its input and runs a TElASN1Parser
 * whose read, header and tag events go to the handlers here. Each reported tag becomes a child
 * field. A definite-length constructed child parses its own content by recursion, while an
 * indefinite-length one is pushed on a stack until its end-of-contents marker. SaveToBuffer walks
 * the children twice, first to total their sizes and then to copy their encodings behind a new
 * header.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace SBUtils
{
    /// <summary>
    /// Plain value type with two unsigned 32-bit fields; assigning it copies both fields.
    /// </summary>
    public struct TSBLongwordPair 
    {public uint A; public uint B;
    }
}

namespace SBSSHMath
{
    /// \cond
    
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    class TSBModExpContextMont 
    {
        public SBMath.TLInt N;
        public SBMath.TLInt Ni;
        public uint N0;
        public SBMath.TLInt RR;
        public int Ri;
    }
    
    /// \endcond
}

namespace SBASN1Tree
{
    /// \cond
    
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElASN1CustomTag 
    {
        /// <summary>
        /// Whole identifier byte: bits 7-6 hold the class taken from TagType, bit 5 the constructed
        /// flag and the low five bits the tag number, as assembled in HandleASN1Tag.
        /// </summary>
        protected byte FTagId;
        protected bool FWriteHeader;
        /// <summary>
        /// Set by HandleASN1Tag to the constrained tag that owns this field; stays null for a tag
        /// created directly rather than by parsing.
        /// </summary>
        protected internal TElASN1CustomTag Parent;
        /// <summary>
        /// True when the tag was read with an indefinite length (header ending in 0x80);
        /// SaveToBuffer then writes the 0x80 form ending in two zero bytes.
        /// </summary>
        protected internal bool FUndefSize;
        /// <summary>
        /// Start of this tag's header. It is computed from the parse position and shifted by the
        /// owner's offset plus its header size.
        /// </summary>
        protected internal int FTagOffset;
        /// <summary>
        /// Header length plus content length, in bytes.
        /// </summary>
        protected internal int FTagSize;
        /// <summary>
        /// Header length of a constructed tag; its children add it to their offsets so they are
        /// placed past this header.
        /// </summary>
        protected internal int FTagHeaderSize;
        /// <summary>
        /// The base tag is primitive; TElASN1ConstrainedTag overrides this to return true, and both
        /// IsConstrained and CheckType read it.
        /// </summary>
        protected virtual bool GetConstrained()
        {
            bool Result = false;
            
            return Result;
        }
        
        /// <summary>
        /// Keeps only the low five bits of the identifier, e.g. 0x30 gives 0x10 and 0xA1 gives
        /// 0x01.
        /// </summary>
        protected byte GetTagNum()
        {
            byte Result = (byte)(FTagId & 0x1F);
            
            return Result;
        }
        
        /// <summary>
        /// A new tag starts with a definite length, writes its header and has no owner.
        /// </summary>
        public TElASN1CustomTag() { FUndefSize = false; FWriteHeader = true; Parent = null; }
        
        /// <summary>
        /// Base tag loads nothing and reports failure; subclasses override this overload.
        /// </summary>
        public virtual bool LoadFromBuffer(byte[] Buffer)
        {
            bool Result = false;
            
            return Result;
        }
        
        /// <summary>
        /// Copies Count bytes from StartIndex into a new array and hands it to the one-argument
        /// overload, so a constrained tag parses only that slice and its offsets count from the
        /// slice start.
        /// </summary>
        public virtual bool LoadFromBuffer(byte[] Buffer, int StartIndex, int Count)
        {
            byte[] Part = new byte[Count];
            SBUtils.__Global.Move(Buffer, StartIndex, Part, 0, Count);
            bool Result = LoadFromBuffer(Part);
            
            return Result;
        }
        
        /// <summary>
        /// Shared contract of the overrides: Size comes in as the caller's capacity; if that is too
        /// small they return false and set Size to the bytes needed, otherwise Size becomes the
        /// bytes written.
        /// </summary>
        public virtual bool SaveToBuffer(ref byte[] Buffer, ref int Size)
        {
            bool Result = false;
            
            return Result;
        }
        
        /// <summary>
        /// Matches only if the whole identifier byte and the constructed flag both agree, e.g.
        /// TagId 0x30 with Constrained true matches a constrained tag whose id is 0x30.
        /// </summary>
        public bool CheckType(byte TagId, bool Constrained)
        {
            bool Result = (FTagId == TagId) && (Constrained == IsConstrained);
            return Result;
        }
        
        /// <summary>
        /// Specifies the tag numeric identifier.
        /// </summary>
        public byte TagId { get { byte Result = FTagId; return Result; } set { FTagId = value; } }
        
        /// <summary>
        /// Specifies whether the tag length is defined or not.
        /// </summary>
        public bool UndefSize { get { bool Result = FUndefSize; return Result; } set { FUndefSize = value; } }
        
        /// <summary>
        /// Specifies whether the tag header should be written.
        /// </summary>
        public bool WriteHeader { get { bool Result = FWriteHeader; return Result; } set { FWriteHeader = value; } }
        
        /// <summary>
        /// Shows whether the tag is constrained or not (that is contains a list of other tag rather than bytes).
        /// </summary>
        public bool IsConstrained { get { bool Result = GetConstrained(); return Result; } }
        
        /// <summary>
        /// Specifies the tag numeric identifier.
        /// </summary>
        public byte TagNum { get { byte Result = GetTagNum(); return Result; } }
        
        /// <summary>
        /// Shows the offset of the tag within the tree.
        /// </summary>
        public int TagOffset { get { int Result = FTagOffset; return Result; } }
        
        /// <summary>
        /// Shows the size of the tag.
        /// </summary>
        public int TagSize { get { int Result = FTagSize; return Result; } }
    }
    /// \endcond
    /// \cond
    
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class TElASN1ConstrainedTag : TElASN1CustomTag 
    {
        /// <summary>
        /// Child tags in the order they were added or parsed; the index returned by AddField
        /// addresses them here.
        /// </summary>
        protected ArrayList FList;
        /// <summary>
        /// Indefinite-length constructed children that are still open during parsing; the last
        /// entry owns each newly reported tag, and an end-of-contents marker removes it.
        /// </summary>
        protected ArrayList FStack;
        /// <summary>
        /// Private copy of the input, read by HandleASN1Read and inspected by HandleASN1Tag;
        /// replaced by an empty buffer once parsing ends.
        /// </summary>
        protected byte[] FBuffer;
        /// <summary>
        /// Count of bytes handed to the parser so far; offsets of new children are derived from it,
        /// and LoadFromBufferSingle returns it.
        /// </summary>
        protected int FCurrBufferIndex;
        /// <summary>
        /// Set only by LoadFromBufferSingle, so reading stops once the first top-level element is
        /// finished.
        /// </summary>
        protected bool FSingleLoad;
        /// <summary>
        /// In single mode, becomes true when the first top-level element has been fully recognised.
        /// </summary>
        protected bool FDataProcessed;
        /// <summary>
        /// Content bytes of that first top-level element that the parser has yet to read;
        /// HandleASN1Read decrements it and reports end of input once it reaches zero.
        /// </summary>
        protected int FSizeLeft;
        /// <summary>
        /// Header length from the latest OnTagHeader event, used by HandleASN1Tag for the next
        /// tag's offset and size.
        /// </summary>
        protected int FLastHeaderLen;
        protected bool FLastUndefLen;
        /// <summary>
        /// Empties only the children; Clear also empties the parse stack.
        /// </summary>
        protected void ClearList()
        {
            FList.Clear();
        }
        
        /// <summary>
        /// Parser read callback: Size comes in as the requested count and goes out as the count
        /// copied from FBuffer at FCurrBufferIndex. E.g. buffer length 10, index 6, request 8 gives
        /// Size 4 and index 10; a later call then gets Size 0.
        /// </summary>
        protected void HandleASN1Read(object Sender, byte[] Buffer, ref int Size)
        { int BufferLen;
          
            // In single mode, once the first top-level element is done and its remaining content
            // has been read, reporting zero bytes ends the input and leaves any trailing bytes
            // unread.
            if ((FSingleLoad && FDataProcessed) && FSizeLeft <= 0) 
            {
                Size = 0;
                return;
            }

            int RequestedSize = Size;
            if (FBuffer != null) 
            {
                BufferLen = FBuffer.Length; 
            }
            else {
                BufferLen = 0; 
            }
            // When the request fits, exactly Size bytes are copied; otherwise, including an exact
            // fit, everything left is copied and Size is reduced to that count.
            if (RequestedSize < BufferLen - FCurrBufferIndex) 
            {
                SBUtils.__Global.Move(FBuffer, FCurrBufferIndex, Buffer, 0, Size);
                FCurrBufferIndex += Size;
            }
            else {
                if (FBuffer != null) 
                {
                    BufferLen = FBuffer.Length; 
                }
                else {
                    BufferLen = 0; 
                }
                Size = BufferLen - FCurrBufferIndex;
                SBUtils.__Global.Move(FBuffer, FCurrBufferIndex, Buffer, 0, Size);
                FCurrBufferIndex += Size;
            }

            // Counts down the first element's remaining content so the check at the top can end
            // the input.
            if ((FSingleLoad && FDataProcessed) && FSizeLeft > 0) 
            {
                FSizeLeft -= Size;
            }
        }
        
        /// <summary>
        /// Parser tag callback that turns each reported tag into a child of the current owner;
        /// constructed tags recurse or open a stack level, and primitive tags get their content
        /// copied.
        /// </summary>
        protected void HandleASN1Tag(object Sender, short TagType, bool TagConstrained, byte[] Tag, int TagSize, int Size, byte[] Data, int BitRest, ref bool Valid)
        { int i;
          TElASN1ConstrainedTag Owner;
          
            // An end-of-contents marker closes the innermost open indefinite-length tag; in single
            // mode, closing the outermost one finishes the first element with no content left.
            if (TagType == SBASN1.__Global.asn1tEOC) 
            {
                if (FStack.Count > 0) 
                {
                    FStack.RemoveAt(FStack.Count - 1);
                    if (FStack.Count == 0 && FSingleLoad) 
                    {
                        FDataProcessed = true;
                        FSizeLeft = 0;
                    }
                }
                return;
            }

            // New tags go into the innermost open indefinite-length tag, or into this tag when
            // none is open.
            if (FStack.Count > 0) 
            {
                Owner = FStack[FStack.Count - 1] as TElASN1ConstrainedTag; 
            }
            else {
                Owner = this; 
            }
            if (TagConstrained) 
            {
                TElASN1CustomTag Field = Owner.GetField(Owner.AddField(true));
                // E.g. TagType 0, constructed, Tag[0] 0x10 gives 0x30; TagType 2, constructed,
                // Tag[0] 0x01 gives 0xA1.
                Field.TagId = (byte)((TagType - 0) << 6 | ((TagConstrained) ? 1 : 0) << 5 | Tag[0]);
                Field.Parent = Owner;
                // For a constructed tag the position is just past its header, so subtracting the
                // header length gives the header start. E.g. a 2-byte header read at index 2 of a
                // root gives offset 0 and size content plus 2.
                Field.FTagOffset = FCurrBufferIndex - FLastHeaderLen;
                Field.FTagSize = Size + FLastHeaderLen;
                Field.FTagHeaderSize = FLastHeaderLen;
                if (Owner != null) 
                {
                    Field.FTagOffset = Field.FTagOffset + (Owner.FTagOffset + Owner.FTagHeaderSize);
                }
                // Zero size with a last header byte of 0x80 means indefinite length: the field is
                // pushed so following tags become its children until the end-of-contents marker.
                if (Size == 0 && FBuffer[FCurrBufferIndex - 1] == 0x80) 
                {
                    Field.FUndefSize = true;
                    FStack.Add(Field);
                }
                else {
                    // A definite-length constructed child parses its own content copy by
                    // recursion, so its children's offsets start from the content start and are
                    // shifted by its own offset and header size.
                    byte[] SomeData = new byte[Size];
                    SBUtils.__Global.Move(FBuffer, FCurrBufferIndex, SomeData, 0, Size);
                    Field.LoadFromBuffer(SomeData);
                    SBUtils.__Global.Move(SomeData, 0, FBuffer, FCurrBufferIndex, Size);
                    // A definite-length top-level element in single mode is finished once parsed,
                    // leaving Size content bytes for the parser to read before input ends.
                    if (FSingleLoad && FStack.Count == 0) 
                    {
                        FDataProcessed = true;
                        FSizeLeft = Size;
                    }
                }
                // Valid is set to false once the constructed child has parsed its content or been
                // pushed on the stack.
                Valid = false;
            }
            else {
                TElASN1CustomTag Field = Owner.GetField(Owner.AddField(false));
                Field.Parent = Owner;
                // For a primitive tag the parser has already read the content, so both the content
                // size and the header length are subtracted. E.g. header 2, content 3, index 5
                // gives offset 0 and size 5.
                Field.FTagOffset = FCurrBufferIndex - FLastHeaderLen - Size;
                Field.FTagSize = Size + FLastHeaderLen;
                // For a bit string the span is widened by one byte, matching the leading zero byte
                // added to the content below.
                if (Tag[0] == SBASN1.__Global.asn1BitStr) 
                {
                    Field.FTagOffset = Field.FTagOffset - 1;
                    Field.FTagSize = Field.FTagSize + 1;
                }
                if (Owner != null) 
                {
                    Field.FTagOffset = Field.FTagOffset + (Owner.FTagOffset + Owner.FTagHeaderSize);
                }
                Field.TagId = (byte)((TagType - 0) << 6 | ((TagConstrained) ? 1 : 0) << 5 | Tag[0]);
                // AddField(false) always creates a TElASN1SimpleTag, so this cast yields a
                // non-null field.
                TElASN1SimpleTag SimpleField = Field as TElASN1SimpleTag;
                SimpleField.FContent = new byte[Size];
                // Only the exact identifier byte of INTEGER is stored in reverse order: Data {01,
                // 02, 03} becomes FContent {03, 02, 01}.
                if (Field.TagId != __Global.SB_ASN1_INTEGER) 
                {
                    SBUtils.__Global.Move(Data, 0, SimpleField.FContent, 0, Size);
                }
                else {
                    int LastIndex;
                    for (i = 0, LastIndex = Size - 1; i <= LastIndex; i++) SimpleField.FContent[i] = Data[Size - 1 - i];
                }
                if (Tag[0] == SBASN1.__Global.asn1BitStr) 
                {
                    byte[] Content = SimpleField.FContent;
                    int ContentLen;
                    if (Content != null) 
                    {
                        ContentLen = Content.Length; 
                    }
                    else {
                        ContentLen = 0; 
                    }
                    // Prefixes a zero byte, e.g. {AA, BB} becomes {00, AA, BB}, and assigns it
                    // through the Content property rather than the field.
                    byte[] BitData = new byte[ContentLen + 1];
                    SBUtils.__Global.Move(SimpleField.FContent, 0, BitData, 1, BitData.Length - 1);
                    BitData[0] = 0;
                    SimpleField.Content = BitData;
                }
            }
        }
        
        /// <summary>
        /// HandleASN1Tag reads FLastHeaderLen, so it expects this event for the same tag to have
        /// come first.
        /// </summary>
        protected void HandleASN1TagHeader(object Sender, byte TagID, int TagLen, int HeaderLen, bool UndefLen)
        {
            FLastHeaderLen = HeaderLen;
            FLastUndefLen = UndefLen;
        }
        
        protected int GetCount()
        {
            int Result = FList.Count;
            return Result;
        }
        
        /// <summary>
        /// Writes the indefinite form: the identifier byte, 0x80, each child's encoding, then two
        /// zero bytes. E.g. id 0x30 with children of 3 and 5 bytes needs 12 bytes.
        /// </summary>
        protected bool SaveToBufferUndefSize(ref byte[] Buffer, ref int Size)
        { int i;
          int SomeDataSize;
          
            int TotalSize = 0;
            byte[] SomeData = null;
            // Each child is asked with zero capacity so it reports its required size, which is
            // summed.
            for (i = 0; i < FList.Count; i++) 
            {
                SomeDataSize = 0;
                (FList[i] as TElASN1CustomTag).SaveToBuffer(ref SomeData, ref SomeDataSize);

                TotalSize += SomeDataSize;
            }
            // The 4 extra bytes are the identifier, the 0x80 length byte and the two closing zero
            // bytes; Buffer is left untouched when the capacity is too small.
            if (TotalSize + 4 > Size) 
            {
                Size = TotalSize + 4;
                return false;
            }

            Size = TotalSize + 4;
            int BufferLen;
            if (Buffer != null) 
            {
                BufferLen = Buffer.Length; 
            }
            else {
                BufferLen = 0; 
            }
            // A buffer whose length differs from the required size, larger or smaller, is replaced
            // by one of exactly that size.
            if (BufferLen != Size) 
            {
                Buffer = new byte[Size];
            }
            Buffer[0] = FTagId;
            Buffer[1] = 0x80;
            SomeDataSize = 2;
            for (i = 0; i < FList.Count; i++) 
            {
                // Each child gets the full required size as capacity and writes into SomeData,
                // which is then copied at the running position.
                TotalSize = Size;
                int DataLen;
                if (SomeData != null) 
                {
                    DataLen = SomeData.Length; 
                }
                else {
                    DataLen = 0; 
                }
                if (DataLen != TotalSize) 
                {
                    SomeData = new byte[TotalSize];
                }
                (FList[i] as TElASN1CustomTag).SaveToBuffer(ref SomeData, ref TotalSize);

                SBUtils.__Global.Move(SomeData, 0, Buffer, SomeDataSize, TotalSize);
                SomeDataSize += TotalSize;
            }
            Buffer[SomeDataSize] = 0;
            Buffer[SomeDataSize + 1] = 0;
            Size = SomeDataSize + 2;
            return true;
        }

        /// <summary>
        /// Marks every instance of this class as constructed, whatever its content.
        /// </summary>
        protected override bool GetConstrained()
        {
            bool Result = true;
            
            return Result;
        }
        
        /// <summary>
        /// Both lists exist from construction, so AddField, Count and the parse handlers never meet
        /// null lists.
        /// </summary>
        public TElASN1ConstrainedTag() { FList = new ArrayList(); FStack = new ArrayList(); }
        /// <summary>
        /// Parses the whole buffer into children; they are appended after any existing fields,
        /// since FList is not cleared here.
        /// </summary>
        public override bool LoadFromBuffer(byte[] Buffer)
        {
            FSingleLoad = false;
            FDataProcessed = false;

            SBASN1.TElASN1Parser Parser = new SBASN1.TElASN1Parser();
            Parser.OnRead += new SBASN1.TSBASN1ReadEvent(HandleASN1Read);
            Parser.OnTag += new SBASN1.TSBASN1TagEvent(HandleASN1Tag);
            Parser.OnTagHeader += new SBASN1.TSBASN1TagHeaderEvent(HandleASN1TagHeader);

            // End-of-contents markers must reach HandleASN1Tag, because closing indefinite-length
            // tags on FStack depends on them.
            Parser.RaiseOnEOC = true;
            int BufferLen;
            if (Buffer != null) 
            {
                BufferLen = Buffer.Length; 
            }
            else {
                BufferLen = 0; 
            }
            FBuffer = new byte[BufferLen];
            SBUtils.__Global.Move(Buffer, 0, FBuffer, 0, BufferLen);
            FCurrBufferIndex = 0;
            bool Result = true;
            // Any exception from the parser or the handlers makes the result false; children added
            // before the failure remain in FList.
            try 
            {
                Parser.Parse();
            }
            catch (Exception) 
            {
                Result = false;
            }
            // The copy is dropped whether parsing succeeded or not.
            FBuffer = SBUtils.__Global.EmptyBuffer;
            return Result;
        }
        
        /// <summary>
        /// Parses only the first top-level element and returns FCurrBufferIndex, the bytes handed
        /// to the parser, or -1 on failure.
        /// </summary>
        public int LoadFromBufferSingle(byte[] Buffer)
        {
            FSingleLoad = true;
            FDataProcessed = false;

            SBASN1.TElASN1Parser Parser = new SBASN1.TElASN1Parser();
            Parser.OnRead += new SBASN1.TSBASN1ReadEvent(HandleASN1Read);
            Parser.OnTag += new SBASN1.TSBASN1TagEvent(HandleASN1Tag);
            Parser.OnTagHeader += new SBASN1.TSBASN1TagHeaderEvent(HandleASN1TagHeader);

            Parser.RaiseOnEOC = true;
            int BufferLen;
            if (Buffer != null) 
            {
                BufferLen = Buffer.Length; 
            }
            else {
                BufferLen = 0; 
            }
            FBuffer = new byte[BufferLen];
            SBUtils.__Global.Move(Buffer, 0, FBuffer, 0, BufferLen);
            FCurrBufferIndex = 0;
            int Result;
            try 
            {
                Parser.Parse();
                Result = FCurrBufferIndex;
            }
            catch  
            {
                Result = -1;
            }
            FBuffer = SBUtils.__Global.EmptyBuffer;
            return Result;
        }
        
        /// <summary>
        /// Three output forms: children only when the header is off, the indefinite form when
        /// FUndefSize is set, otherwise the identifier, a definite length and the children.
        /// </summary>
        public override bool SaveToBuffer(ref byte[] Buffer, ref int Size)
        { int i;
          int SomeDataSize;
          int TagSize;
          int ChildSize;
          byte[] ChildData = null;
          
            if (!FWriteHeader) 
            {
                SomeDataSize = 0;
                for (i = 0; i < FList.Count; i++) 
                {
                    TagSize = 0;
                    (FList[i] as TElASN1CustomTag).SaveToBuffer(ref ChildData, ref TagSize);

                    SomeDataSize += TagSize;
                }
                // In this form Buffer is never reallocated, so the caller must supply at least
                // Size bytes.
                if (Size < SomeDataSize) 
                {
                    Size = SomeDataSize;
                    return false;
                }

                SomeDataSize = 0;
                for (i = 0; i < FList.Count; i++) 
                {
                    ChildSize = Size;
                    int BufferLen;
                    if (ChildData != null) 
                    {
                        BufferLen = ChildData.Length; 
                    }
                    else {
                        BufferLen = 0; 
                    }
                    if (BufferLen != ChildSize) 
                    {
                        ChildData = new byte[ChildSize];
                    }
                    (FList[i] as TElASN1CustomTag).SaveToBuffer(ref ChildData, ref ChildSize);

                    SBUtils.__Global.Move(ChildData, 0, Buffer, SomeDataSize, ChildSize);
                    SomeDataSize += ChildSize;
                }
                Size = SomeDataSize;
                return true;
            }
            if (FUndefSize) 
            {
                return SaveToBufferUndefSize(ref Buffer, ref Size);

            }

            SomeDataSize = 0;
            for (i = 0; i < FList.Count; i++) 
            {
                TagSize = 0;
                (FList[i] as TElASN1CustomTag).SaveToBuffer(ref ChildData, ref TagSize);

                SomeDataSize += TagSize;
            }
            int LenSize;
            // Up to 127 the length fits in one byte; above that, LenSize counts one prefix byte
            // plus each significant length byte. E.g. 300 (0x012C) gives LenSize 3.
            if (SomeDataSize <= 127) 
            {
                LenSize = 1;
            }
            else {
                int Rest = SomeDataSize;
                LenSize = 1;
                while(true)
                {
                    if (Rest <= 0) break;
                    Rest >>= 8;
                    LenSize++;
                }
            }
            if (SomeDataSize + LenSize + 1 > Size) 
            {
                Size = SomeDataSize + LenSize + 1;
                return false;
            }

            // Unlike the other forms, this one always allocates a new array of exactly the needed
            // size.
            Buffer = new byte[SomeDataSize + LenSize + 1];
            if (SomeDataSize <= 127) 
            {
                Buffer[1] = (byte)SomeDataSize;
            }
            else {
                // E.g. 300 content bytes with LenSize 3 write 0x82, 0x01, 0x2C, for a 304-byte
                // total.
                Buffer[1] = (byte)(0x80 + (LenSize - 1));
                for (i = 2; i <= LenSize; i++) Buffer[i] = (byte)((SomeDataSize >> ((LenSize - i) * 8)) & 0xFF);
            }
            Buffer[0] = FTagId;
            // TagSize is reused as the write position, starting just past the identifier and the
            // length bytes.
            TagSize = LenSize + 1;
            for (i = 0; i < FList.Count; i++) 
            {
                ChildSize = Size;
                int ChildLen;
                if (ChildData != null) 
                {
                    ChildLen = ChildData.Length; 
                }
                else {
                    ChildLen = 0; 
                }
                if (ChildLen != ChildSize) 
                {
                    ChildData = new byte[ChildSize];
                }
                (FList[i] as TElASN1CustomTag).SaveToBuffer(ref ChildData, ref ChildSize);

                SBUtils.__Global.Move(ChildData, 0, Buffer, TagSize, ChildSize);
                TagSize += ChildSize;
            }
            Size = TagSize;
            return true;
        }
        
        /// <summary>
        /// Concatenates the raw contents of all children without headers, e.g. children {01, 02}
        /// and {03} give 01 02 03; Buffer must already hold Size bytes.
        /// </summary>
        public bool SaveContentToBuffer(ref byte[] Buffer, ref int Size)
        { int i;
          int Offset;
          
            int SomeDataSize = 0;
            bool Result = false;
            int LastIndex = Count - 1;
            for (i = 0; i <= LastIndex; i++) 
            {
                // Any constructed child makes this fail with Size left unchanged, unlike a short
                // capacity, which sets Size to the total needed.
                if (GetField(i).IsConstrained) 
                {
                    return Result;
                }
                byte[] Content = (GetField(i) as TElASN1SimpleTag).FContent;
                int ContentLen;
                if (Content != null) 
                {
                    ContentLen = Content.Length; 
                }
                else {
                    ContentLen = 0; 
                }
                SomeDataSize += ContentLen;
            }
            if (SomeDataSize > Size) 
            {
                Size = SomeDataSize;
                return Result;
            }

            Offset = 0;
            for (i = 0; i <= LastIndex; i++) 
            {
                byte[] Content = (GetField(i) as TElASN1SimpleTag).FContent;
                int ContentLen;
                if (Content != null) 
                {
                    ContentLen = Content.Length; 
                }
                else {
                    ContentLen = 0; 
                }
                SBUtils.__Global.Move((GetField(i) as TElASN1SimpleTag).FContent, 0, Buffer, Offset, ContentLen);
                Offset += ContentLen;
            }

            Result = true;
            Size = SomeDataSize;
            return Result;
        }
        
        /// <summary>
        /// Adds a field to the tag.
        /// </summary>
        public int AddField(bool Constrained)
        { TElASN1CustomTag Tag;
          // Creates an empty child of the chosen kind and appends it; the returned FList index
          // addresses it in GetField and RemoveField.
          if (Constrained) 
            {
                Tag = new TElASN1ConstrainedTag(); 
            }
          else {
            Tag = new TElASN1SimpleTag(); 
          }
          int Result = FList.Add(Tag);
            return Result;
        }
        
        /// <summary>
        /// Removes a field from the tag.
        /// </summary>
        public bool RemoveField(int Index)
        { bool Result;
          // An out-of-range index leaves the list unchanged and returns false; later fields shift
          // down one index on removal.
          if ((Index < FList.Count && Index >= 0)) 
            {
                FList.RemoveAt(Index);
                Result = true;
            }
          else {
            Result = false;
          }
            return Result;
        }
        
        /// <summary>
        /// Returns the tag field by the index.
        /// </summary>
        public TElASN1CustomTag GetField(int Index)
        { TElASN1CustomTag Result;
          // An out-of-range index returns null rather than throwing.
          if ((Index < FList.Count && Index >= 0)) 
            {
                Result = FList[Index] as TElASN1CustomTag;
            }
          else {
            Result = null;
          }
            return Result;
        }
        
        /// <summary>
        /// Removes all fields from the tag.
        /// </summary>
        public void Clear()
        {
            // Also empties the parse stack, so a following load starts with no open
            // indefinite-length tags.
            ClearList();
            FStack.Clear();
        }
        
        /// <summary>
        /// The number of fields in the constrained tag.
        /// </summary>
        public int Count { get { int Result = GetCount(); return Result; } }
    }
    /// \endcond
}

namespace SBTwofish
{   
    /// \cond
    
    [StructLayout(LayoutKind.Sequential)]
    public struct TTwofishExpandedKey 
    {public uint[]/* ARRAY[0..39] */ ExpandedKey;
     /// <summary>
     /// Part of the Twofish internal expanded key. Do not read or modify unless you know what you are doing.
     /// </summary>
     public uint[]/* ARRAY[0..3] */ SBoxKey;
     /// <summary>
     /// Part of the Twofish internal expanded key. Do not read or modify unless you know what you are doing.
     /// </summary>
     public byte[,]/* ARRAY[0..3, 0..255] */ SBoxes;
     /// <summary>
     /// Part of the Twofish internal expanded key. Do not read or modify unless you know what you are doing.
     /// </summary>
     public int KeyLen;
      /// <summary>
      /// A default struct holds null arrays, so this must run before use; it allocates zeroed
      /// arrays of 40, 4 and 4 by 256 entries and leaves KeyLen unchanged.
      /// </summary>
      public void Initialize()
      { this.ExpandedKey = new uint[40];
        this.SBoxKey = new uint[4];
        this.SBoxes = new byte[4, 256]; }

    }
    /// \endcond
}

namespace SBStreamCipher
{   
    /// \cond
    
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    public class EElStreamCipherError : Exception 
    {
        /// <summary>
        /// The parameterless form passes a null message to the base exception.
        /// </summary>
        public EElStreamCipherError() : this(null) {}
        public EElStreamCipherError(string message) : base(message) {}
        public EElStreamCipherError(string message, Exception innerException) : base(message, innerException) {}
    }
    /// \endcond
}
