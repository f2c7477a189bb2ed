/*
 * Holds a relative distinguished name as parallel entries of object identifier bytes, value bytes
 * and a per-entry ASN.1 tag byte. It converts these to and from an ASN.1 tree of SEQUENCE, SET and
 * SEQUENCE tags. FTypes, FValues and FTags share indexes, so each method that adds, removes or
 * resizes changes all three together. LoadFromTag replaces the entries from a parsed tree, and
 * SaveToTag appends them to one. Add, Remove, the indexer and the lookup methods edit or query the
 * entries in memory.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using SBASN1Tree;

namespace SBRDN {
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)] public class TElRelativeDistinguishedName : MarshalByRefObject {
		
		/// <summary>
		/// FTypes, FValues and FTags must stay the same length. FTags starts null, and every length
		/// check here treats null as zero.
		/// </summary>
		private ArrayList FTypes;
		private ArrayList FValues;
		private byte[] FTags;
		private byte[] GetValues(int Index) {
			byte[] Result;
			Result = FValues[Index] as byte[];
			return Result;
		}
				
		private void SetValues(int Index, byte[] Value) {
			FValues[Index] = Value;
		}
		
		private byte[] GetOIDs(int Index) {
			byte[] Result;
			Result = FTypes[Index] as byte[];
			return Result;
		}
				
		private void SetOIDs(int Index, byte[] Value) {
			FTypes[Index] = Value;
		}
		
		private int GetCount() {
			int Result;
			Result = FTypes.Count;
			return Result;
		}
				
		/// <summary>
		/// Grows by appending a null OID slot, a null value slot and one tag slot per step. Shrinks
		/// by dropping from the end, so lowering Count discards the last entries.
		/// </summary>
		private void SetCount(int Value) {
			while ( FTypes.Count < Value ) {
				FTypes.Add(null);
				FValues.Add(null);
				SBUtils.__Global.SetLength(ref FTags, (FTags == null? 0 : FTags.Length) + 1);
			}
			while ( FTypes.Count > Value ) {
				FTypes.RemoveAt(FTypes.Count - 1);
				FValues.RemoveAt(FValues.Count - 1);
				SBUtils.__Global.SetLength(ref FTags, (FTags == null? 0 : FTags.Length) - 1);
			}
		}
		
		private byte GetTags(int Index) {
			byte Result;
			Result = FTags[Index];
			return Result;
		}
				
		private void SetTags(int Index, byte Value) {
			FTags[Index] = Value;
		}
		

        public TElRelativeDistinguishedName() {
		    FTypes = new ArrayList();
		    FValues = new ArrayList();
	    }

        /// <summary>
        /// ArrayList.Clone is shallow, so the cloned lists share their byte arrays with Source.
        /// Tags are copied byte by byte into an array of Source's length.
        /// </summary>
        public void Assign(TElRelativeDistinguishedName Source) {
            FTypes.Clear();
            FValues.Clear();
            SBUtils.__Global.SetLength(ref FTags, 0);
		    FTypes = Source.FTypes.Clone() as ArrayList;
		    FValues = Source.FValues.Clone() as ArrayList;
		    SBUtils.__Global.SetLength(ref FTags, (Source.FTags == null? 0 : Source.FTags.Length));
		    
		    for (int i = 0; i <= (FTags == null? 0 : FTags.Length) - 1; i++)
			    FTags[i] = Source.FTags[i];
        }
        
        /// <summary>
        /// Returns false at the first child that is not a SET of two-field SEQUENCEs with an OID
        /// first. The count is reset only at the start, so entries parsed before that point stay in
        /// the object. IgnoreTopSequence skips only the check of Tag's own id.
        /// </summary>
        public bool LoadFromTag(TElASN1ConstrainedTag Tag, bool IgnoreTopSequence = false) {
            bool Result = false;
		    if ((!IgnoreTopSequence) && (Tag.TagId != SBASN1Tree.__Global.SB_ASN1_SEQUENCE))
			    return Result;
            TElASN1ConstrainedTag OuterTag;
		    TElASN1ConstrainedTag InnerTag;
		    TElASN1ConstrainedTag ParsedTag;
		    byte[] tgid;
		    byte[] DER = null;
		    int DERSize;
		    byte CurrentTag = 0;
		    
		    SetCount(0);
		    ParsedTag = new TElASN1ConstrainedTag();
		    
		    for (int i = 0; i <= Tag.Count - 1; i++)
		    {
			    if ((!Tag.GetField(i).IsConstrained) || (Tag.GetField(i).TagId != SBASN1Tree.__Global.SB_ASN1_SET))
				    return Result;
			    OuterTag = Tag.GetField(i) as TElASN1ConstrainedTag;
			    
			    // A SET may hold several SEQUENCEs, and each one becomes its own entry.
			    for (int j = 0; j <= OuterTag.Count - 1; j++)
			    {
				    if ((!OuterTag.GetField(j).IsConstrained) || (OuterTag.GetField(j).TagId != SBASN1Tree.__Global.SB_ASN1_SEQUENCE))
					    return Result;
				    InnerTag = OuterTag.GetField(j) as TElASN1ConstrainedTag;
				    if (InnerTag.Count != 2)
					    return Result;
				    
				    if ((InnerTag.GetField(0).IsConstrained) || (InnerTag.GetField(0).TagId != SBASN1Tree.__Global.SB_ASN1_OBJECT))
					    return Result;
				    tgid = (InnerTag.GetField(0) as TElASN1SimpleTag).FContent;
				    
				    // DER is resized to the DERSize that the first SaveToBuffer call leaves, then
				    // filled by the second call, giving the value's full encoding with its header.
				    DERSize = 0;
				    SBUtils.__Global.SetLength(ref DER, DERSize);
				    InnerTag.GetField(1).SaveToBuffer(ref DER, ref DERSize);
				    SBUtils.__Global.SetLength(ref DER, DERSize);
				    InnerTag.GetField(1).SaveToBuffer(ref DER, ref DERSize);
				    SBUtils.__Global.SetLength(ref DER, DERSize);
				    CurrentTag = InnerTag.GetField(1).TagId;
				    ParsedTag.Clear();
				    // If that encoding parses into a tree, the entry takes DER's first byte as its
				    // tag and keeps only the first field's content. Otherwise the whole encoding
				    // is stored with the field's TagId.
				    if (ParsedTag.LoadFromBuffer(DER) && (ParsedTag.Count > 0))
				    {
					    CurrentTag = DER[0];
					    DERSize = 0;
					    SBUtils.__Global.SetLength(ref DER, DERSize);
					    ParsedTag.GetField(0).SaveToBuffer(ref DER, ref DERSize);
					    SBUtils.__Global.SetLength(ref DER, DERSize);
					    // The buffer was sized with the header included. With WriteHeader turned
					    // off the write can be shorter, and the next SetLength cuts DER to that
					    // DERSize.
					    ParsedTag.GetField(0).WriteHeader = false;
					    ParsedTag.GetField(0).SaveToBuffer(ref DER, ref DERSize);
					    SBUtils.__Global.SetLength(ref DER, DERSize);
				    } // if

				    // The three collections are appended in step, which keeps their indexes
				    // aligned.
				    FValues.Add(DER);
				    FTypes.Add(tgid);

				    SBUtils.__Global.SetLength(ref FTags, (FTags == null? 0 : FTags.Length) + 1);
				    FTags[(FTags == null? 0 : FTags.Length) - 1] = CurrentTag;
			    }
		    }

		    Result = true;
            return Result;
        }


		/// <summary>
		/// Appends to Tag without clearing its existing fields, and always returns true. Each entry
		/// gets its own SET holding one SEQUENCE, so entries that LoadFromTag read from a shared
		/// SET are written back in separate SETs.
		/// </summary>
		public bool SaveToTag(TElASN1ConstrainedTag Tag) {
			bool Result;
			TElASN1ConstrainedTag OuterTag;
			TElASN1ConstrainedTag InnerTag;
			TElASN1SimpleTag Tmp;
			Tag.TagId = SBASN1Tree.__Global.SB_ASN1_SEQUENCE;
			for ( int i = 0; i <= FTypes.Count - 1; i++ ) {
				OuterTag = Tag.GetField(Tag.AddField(true)) as TElASN1ConstrainedTag;
				OuterTag.TagId = SBASN1Tree.__Global.SB_ASN1_SET;
				InnerTag = OuterTag.GetField(OuterTag.AddField(true)) as TElASN1ConstrainedTag;
				InnerTag.TagId = SBASN1Tree.__Global.SB_ASN1_SEQUENCE;
				Tmp = InnerTag.GetField(InnerTag.AddField(false)) as TElASN1SimpleTag;
				Tmp.TagId = SBASN1Tree.__Global.SB_ASN1_OBJECT;
				Tmp.Content = FTypes[i] as byte[];
				Tmp = InnerTag.GetField(InnerTag.AddField(false)) as TElASN1SimpleTag;
				Tmp.TagId = FTags[i];
				Tmp.Content = FValues[i] as byte[];
			}
			Result = true;
			return Result;
			
		}
		
		/// <summary>
		/// Count is raised first so the setters below have a slot at the new index. A zero Tag is
		/// stored as SB_ASN1_OCTETSTRING, so on an empty name Add(oid, v, 0) returns 0 with that
		/// tag.
		/// </summary>
		public int Add(byte[] OID, byte[] Value, byte Tag) {
			int Result;
			int id;
			id = Count;
            Count = Count + 1;
            set_OIDs(id, OID);
			this[id] = Value;
			if (Tag !=0)
                set_Tags(id, Tag);
			else
				set_Tags(id, SBASN1Tree.__Global.SB_ASN1_OCTETSTRING);
			Result = id;
			return Result;
		}
		
		/// <summary>
		/// Out-of-range indexes are ignored. Tags are shifted down before the array shrinks:
		/// removing index 0 from tags a,b,c gives b,c,c and then b,c.
		/// </summary>
		public void Remove(int Index) {
			if ((Index >= 0) && (Index < FTypes.Count)) {
				FTypes.RemoveAt(Index);
				FValues.RemoveAt(Index);
				for (int i = Index; i <= (FTags == null? 0 : FTags.Length) - 2; i++)
					FTags[i] = FTags[i + 1];
				SBUtils.__Global.SetLength(ref FTags, (FTags == null? 0 : FTags.Length) - 1);
			}
			
		}
		
		/// <summary>
		/// A null list is ignored. Otherwise the list's old contents are dropped, and every value
		/// whose OID matches is added in entry order.
		/// </summary>
		public void GetValuesByOID(byte[] OID, ArrayList Values) {
			if (Values == null)
				return;
			Values.Clear();
			for ( int i = 0; i <= FTypes.Count - 1; i++ ) {
				if (SBUtils.__Global.CompareMem(FTypes[i] as byte[], OID)) {
					Values.Add(FValues[i]);
				}
			}
		}
		
		public int IndexOf(byte[] OID) {
			int Result;
			Result = -1;
			// Scanning backward and overwriting Result leaves the lowest matching index. With
			// matches at 1 and 3, Result becomes 3 and then 1; with no match it stays -1.
			for (int i = FTypes.Count - 1; i >= 0; i--)
				if (SBUtils.__Global.CompareMem(FTypes[i] as byte[], OID))
					Result = i;
			return Result;
		}
		
        public void Clear() {
			FTypes.Clear();
			FValues.Clear();
			SBUtils.__Global.SetLength(ref FTags, 0);
		}
		

		/// <summary>
		/// Other .NET languages see this indexer as a property named Values. A slot that is not a
		/// byte[] reads as null because of the as cast.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("Values")]
		public byte[] this[int Index] {
			get {
				byte[] Result = GetValues(Index);
				return Result;
			}
			set {
				SetValues(Index, value);
			}
		}
		
		public byte[] get_OIDs(int Index) {
			byte[] Result = GetOIDs(Index);
			return Result;
		}
		
		public void set_OIDs(int Index, byte[] value) {
			SetOIDs(Index, value);
		}
		
		public byte get_Tags(int Index) {
			byte Result = GetTags(Index);
			return Result;
		}
		
		public void set_Tags(int Index, byte value) {
			SetTags(Index, value);
		}
		
		public int Count {
			get {
				int Result = GetCount();
				return Result;
			}
			set {
				SetCount(value);
			}
		}
		
	} // class TElRelativeDistinguishedName
}
