/*
 * A string list built on ArrayList that keeps a second ArrayList, fObjects, aligned index for
 * index with the strings, so string i is paired with object i. The methods that insert, remove,
 * reorder or sort strings make the same change in fObjects. Changes are reported through the
 * OnChange event by TriggerChange. Between BeginUpdate and EndUpdate, reports are only recorded,
 * and one report fires when the outermost EndUpdate runs. Text turns the list into CRLF-terminated
 * lines and parses it back, and several helpers treat entries as "name=value" pairs split at the
 * first '='.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Collections;
using SBUtils;
using SBConstants;
namespace SBStringList
{
	[StructLayout(LayoutKind.Auto,CharSet=CharSet.Auto)]
	public class TElStringList : ArrayList
	{
		/// <summary>
		/// Object paired with the string at the same index; the string-only adders and inserters
		/// put null here.
		/// </summary>
		protected ArrayList fObjects;
		
		/// <summary>
		/// Defaults to false, so DoCompare, IndexOf, LastIndexOf and IndexOfName ignore case unless
		/// it is set.
		/// </summary>
		protected bool fCaseSensitive;
		
		protected bool fUnicode;
		
		protected TNotifyEvent fOnChange;
		
		/// <summary>
		/// Set when a change happens during an update block; EndUpdate clears it and fires a single
		/// notification.
		/// </summary>
		protected bool fChanged;
		
		/// <summary>
		/// Nesting depth of BeginUpdate calls; notifications are deferred while it is above zero.
		/// </summary>
		protected int FUpdating;
		
		protected char FDelimiter;
		
		protected char FQuoteChar;
		
		/// <summary>
		/// Uses the given comparer when there is one; otherwise string.Compare with ignoreCase =
		/// !fCaseSensitive, where items that are not strings become null through "as".
		/// </summary>
		protected int DoCompare(object obj1, object obj2, IComparer comparer)
		{
			int Result = 0;
			if (comparer != null)
			{
				Result = comparer.Compare(obj1, obj2);
			}
			else
			{
				Result = string.Compare(obj1 as string, obj2 as string, !fCaseSensitive);
			}
			return Result;
		}
		
		/// <summary>
		/// Sorts the inclusive range L..R, using the middle element as pivot. It recurses only into
		/// the left part and handles the right part by looping with L = I. Every swap is repeated
		/// in fObjects so the pairing survives the sort.
		/// </summary>
		protected void QuickSort(int L, int R, IComparer comparer)
		{
			if (L >= R)
				return;
			int I;
			do
			{
				I = L;
				int J = R;
				int P = (L + R) >> 1;
				object Pivot = base[P];
				do
				{
					while (DoCompare(base[I], Pivot, comparer) < 0)
					{
						I++;
					}
					while (DoCompare(base[J], Pivot, comparer) > 0)
					{
						J--;
					}
					if (I <= J)
					{
						if (I != J)
						{
							object tmpStrings = base[I];
							base[I] = base[J];
							base[J] = tmpStrings;
							object tmpObjs = fObjects[I];
							fObjects[I] = fObjects[J];
							fObjects[J] = tmpObjs;
						}
						I++;
						J--;
					}
				}
				while (!(I > J));
				if (L < J)
					QuickSort(L, J, comparer);
				L = I;
			}
			while (I < R);
		}
		
		/// <summary>
		/// Inside an update block this only records the change; otherwise it invokes any OnChange
		/// handlers.
		/// </summary>
		protected virtual void TriggerChange()
		{
			if (FUpdating > 0)
				fChanged = true;
			else if (fOnChange != null)
				fOnChange(this);
		}
		
		/// <summary>
		/// Every item is followed by CRLF, including the last, so ["a","b"] gives "a\r\nb\r\n".
		/// </summary>
		protected string GetText()
		{
			StringBuilder stringBuilder = new System.Text.StringBuilder();
			int I;
			int stop = Count - 1;
			for (I = 0; I <= stop; I++)
			{
				stringBuilder.Append(this[I]);
				stringBuilder.Append("\r\n");
			}
			
			string result = stringBuilder.ToString();
			return result;
		}
		
		/// <summary>
		/// Splits on CR, LF or CRLF using 1-based positions: p marks the start of the current line
		/// and i scans. For "a\r\nb": at the CR, "a" is added and the LF is skipped, and the
		/// trailing "b" is added after the loop. For "a\r\n" the trailing break adds no empty line,
		/// so Text = GetText() round-trips. The update block makes the Clear and every Add produce
		/// one notification.
		/// </summary>
		protected void SetText(string Value)
		{
			BeginUpdate();
			try
			{
				Clear();
				int i;
				int p = 1;
				i = 1;
				int l;
				if (Value != null)
					l = Value.Length;
				else
					l = 0;
				if (l > 0)
				{
					int j;
					string str;
					while (i <= l)
					{
						if (Value[i - 1] == 13 || Value[i - 1] == 10)
						{
							j = i;
							str = Value.Substring(p - 1, j - p);
							Add(str);
							j++;
							p = j;
							i++;
							// After a CR, a directly following LF is consumed so CRLF counts as
							// one break; LF then CR is two breaks and yields an empty line.
							if (i > 1 && i <= l && Value[i - 2] == 13)
							{
								if (Value[i - 1] == 10)
								{
									p++;
									i++;
								}
							}
							continue;
						}
						i++;
					}
					// Text after the last break becomes the final line when it is not empty.
					if (i > p)
					{
						str = Value.Substring(p - 1, i - p);
						Add(str);
					}
				}
				TriggerChange();
			}
			finally
			{
				EndUpdate();
			}
		}
		protected string GetString(int index)
		{
			string result = base[index] as string;
			return result;
		}
		
		/// <summary>
		/// Replaces only the string; the paired object stays.
		/// </summary>
		protected void SetString(int index, string Value)
		{
			base[index] = Value;
			TriggerChange();
		}
		protected object GetObject(int index)
		{
			object result = fObjects[index];
			return result;
		}
		
		/// <summary>
		/// Unlike the string setter, this does not call TriggerChange.
		/// </summary>
		protected void SetObject(int index, object Value)
		{
			fObjects[index] = Value;
		}
		public TElStringList()
			: base()
		{
			fObjects = new ArrayList();
		}
		/// <summary>
		/// Copies only the strings, through Text, so every copied line gets a null object; a null
		/// source clears the list.
		/// </summary>
		public void Assign(TElStringList Source)
		{
			if (Source != null)
				Text = Source.Text;
			else
				Text = "";
		}
		public void BeginUpdate()
		{
			FUpdating++;
		}
		/// <summary>
		/// Must be paired with BeginUpdate; the deferred notification fires only when the depth
		/// returns to zero and a change was recorded.
		/// </summary>
		public void EndUpdate()
		{
			FUpdating--;
			if (FUpdating == 0) if (fChanged)
				{
					fChanged = false;
					TriggerChange();
				}
		}
		/// <summary>
		/// base.Add returns the new index, and a null object is inserted there. The update wrapper
		/// turns the TriggerChange into one notification at EndUpdate, or later if an outer update
		/// block is open.
		/// </summary>
		public int Add(string value)
		{
			BeginUpdate();
			int r;
			try
			{
				r = base.Add(value);
				fObjects.Insert(r, null);
				TriggerChange();
			}
			finally
			{
				EndUpdate();
			}
			return r;
		}
		/// <summary>
		/// Converts the bytes with SBUtils.__Global.StringOfBytes and adds the result as a plain
		/// string.
		/// </summary>
		public int Add(byte[] Value)
		{
			int result = Add(SBUtils.__Global.StringOfBytes(Value));
			return result;
		}
		/// <summary>
		/// Stores a single entry "name=value", e.g. Add("k","v") stores "k=v"; Name, Value and
		/// IndexOfName later split it at the first '='.
		/// </summary>
		public int Add(string name, string value)
		{
			BeginUpdate();
			int r;
			try
			{
				r = base.Add(name + '=' + value);
				fObjects.Insert(r, null);
				TriggerChange();
			}
			finally
			{
				EndUpdate();
			}
			return r;
		}
		public int AddObject(string Value, object obj)
		{
			BeginUpdate();
			int result;
			try
			{
				result = base.Add(Value);
				fObjects.Insert(result, obj);
				TriggerChange();
			}
			finally
			{
				EndUpdate();
			}
			return result;
		}
		/// <summary>
		/// Appends the items as they are and pads fObjects with one null per item.
		/// </summary>
		public override void AddRange(ICollection c)
		{
			base.InsertRange(Count, c);
			int I;
			int stop = c.Count - 1;
			for (I = 0; I <= stop; I++)
			{
				fObjects.Add(null);
			}
			
			TriggerChange();
		}
		public override void Clear()
		{
			base.Clear();
			fObjects.Clear();
			TriggerChange();
		}
		/// <summary>
		/// Strings are copied through AddRange, then fObjects is replaced by a shallow clone, so
		/// both lists share the same objects. CaseSensitive and OnChange handlers are not carried
		/// over.
		/// </summary>
		public override object Clone()
		{
			TElStringList t = new TElStringList();
			t.AddRange(this);
			t.fObjects = fObjects.Clone() as ArrayList;
			object result = t;
			return result;
		}
		public virtual bool ContainsObject(object item)
		{
			bool result = fObjects.Contains(item);
			return result;
		}
		public virtual void Exchange(int index1, int index2)
		{
			object t;
			object tmp = base[index1];
			base[index1] = base[index2];
			base[index2] = tmp;
			t = fObjects[index1];
			fObjects[index1] = fObjects[index2];
			fObjects[index2] = t;
			TriggerChange();
		}
		/// <summary>
		/// Count is clipped at the end of the list: with 5 objects, index 3 and Count 10, Count
		/// becomes 2 and objects 3 and 4 are returned.
		/// </summary>
		public virtual ArrayList GetObjectsRange(int index, int Count)
		{
			if ((index + Count) > fObjects.Count)
				Count = fObjects.Count - index;
			ArrayList result = new ArrayList(Count);
			int i;
			int stop = Count - 1;
			for (i = 0; i <= stop; i++)
			{
				result.Add(fObjects[i + index]);
			}
			
			return result;
		}
		public int IndexOf(string Value)
		{
			int result = IndexOf(Value, 0, Count);
			return result;
		}
		public int IndexOf(string Value, int StartIndex)
		{
			int result = IndexOf(Value, StartIndex, Count - StartIndex);
			return result;
		}
		/// <summary>
		/// Case-sensitive mode uses string ==; otherwise both sides are compared in ToLower form,
		/// and a null Value throws there. Returns the first match in
		/// StartIndex..StartIndex+Count-1, or -1.
		/// </summary>
		public int IndexOf(string Value, int StartIndex, int Count)
		{
			int i, result;
			if (fCaseSensitive)
			{
				int stop = StartIndex + Count - 1;
				for (i = StartIndex; i <= stop; i++)
				{
					if (this[i] == Value) { result = i; return result; }
				}
				result = -1;
			}
			else
			{
				String ldata = Value.ToLower();
				int stop = StartIndex + Count - 1;
				for (i = StartIndex; i <= stop; i++)
				{
					if (this[i].ToLower() == ldata) { result = i; return result; }
				}
				result = -1;
			}
			return result;
		}
		public int IndexOfObject(object obj)
		{
			int result = fObjects.IndexOf(obj);
			return result;
		}
		public int IndexOfObject(object obj, int StartIndex)
		{
			int result = fObjects.IndexOf(obj, StartIndex, fObjects.Count - StartIndex);
			return result;
		}
		public int IndexOfObject(object obj, int StartIndex, int Count)
		{
			int result = fObjects.IndexOf(obj, StartIndex, Count);
			return result;
		}
		/// <summary>
		/// Only entries that contain '=' are considered, and the text before the first '=' is
		/// compared with name. name.ToLower runs even in case-sensitive mode.
		/// </summary>
		public int IndexOfName(string name)
		{
			String lName = name.ToLower();
			int i;
			String s;
			int k;
			int result;
			int stop = Count - 1;
			for (i = 0; i <= stop; i++)
			{
				s = this[i];
				k = s.IndexOf('=', 0, s.Length);
				if (k != -1)
				{
					if (!fCaseSensitive)
					{
						if (s.Substring(0, k).ToLower() == lName) { result = i; return result; }
					}
					else
						if (s.Substring(0, k) == name) { result = i; return result; }
				}
			}
			
			result = -1;
			return result;
		}
		/// <summary>
		/// Returns the text before the first '=', or "" if there is none; for "a=b=c" this is "a".
		/// </summary>
		public string Name(int Index)
		{
			string S = this[Index];
			int P = S.IndexOf('=', 0, S.Length);
			string result;
			if (P == -1)
				result = "";
			else
				result = S.Substring(0, P);
			return result;
		}
		/// <summary>
		/// Returns everything after the first '=', so "a=b=c" gives "b=c"; an entry without '='
		/// gives "".
		/// </summary>
		public string Value(int Index)
		{
			string S = this[Index];
			int P = S.IndexOf('=', 0, S.Length);
			string result;
			if (P == -1)
				result = "";
			else
				result = S.Substring(P + 1, S.Length - P - 1);
			return result;
		}
		/// <summary>
		/// Returns "" both for a missing name and for an empty value, so callers cannot tell these
		/// apart by the result.
		/// </summary>
		public string Value(string Name)
		{
			string S;
			int P;
			int I = IndexOfName(Name);
			string result;
			if (I == -1)
				result = "";
			else
			{
				S = this[I];
				P = S.IndexOf('=', 0, S.Length);
				if (P == -1)
					result = "";
				else
					result = S.Substring(P + 1, S.Length - P - 1);
			}
			return result;
		}
		/// <summary>
		/// Inserts one null object per item at the same positions to keep the pairing.
		/// </summary>
		public override void InsertRange(int Index, ICollection C)
		{
			base.InsertRange(Index, C);
			int i;
			int stop = C.Count - 1;
			for (i = 0; i <= stop; i++)
			{
				fObjects.Insert(Index + i, null);
			}
			
			TriggerChange();
		}
		public int LastIndexOf(string Value)
		{
			int result = LastIndexOf(Value, 0, Count);
			return result;
		}
		public int LastIndexOf(string Value, int StartIndex)
		{
			int result = LastIndexOf(Value, StartIndex, Count - StartIndex);
			return result;
		}
		/// <summary>
		/// Scans backwards from StartIndex+Count-1 down to StartIndex and returns the last match,
		/// or -1.
		/// </summary>
		public int LastIndexOf(string Value, int StartIndex, int Count)
		{
			int i, result;
			if (fCaseSensitive)
			{
				int stop = StartIndex;
				for (i = StartIndex + Count - 1; i >= stop; i--)
				{
					if (this[i] == Value) { result = i; return result; }
				}
				result = -1;
			}
			else
			{
				String lData = Value.ToLower();
				int stop = StartIndex;
				for (i = StartIndex + Count - 1; i >= stop; i--)
				{
					if (this[i].ToLower() == lData) { result = i; return result; }
				}
				result = -1;
			}
			return result;
		}
		/// <summary>
		/// Matches with obj.Equals, so obj must not be null. This differs from IndexOfObject, which
		/// uses ArrayList.IndexOf.
		/// </summary>
		public int LastIndexOfObject(object obj)
		{
			int result = -1;
			int i;
			int stop = 0;
			for (i = fObjects.Count - 1; i >= stop; i--)
			{
				if (obj.Equals(fObjects[i])) { result = i; break; }
			}
			
			return result;
		}
		/// <summary>
		/// Searches from the last object down to StartIndex, i.e. over the range StartIndex to the
		/// end.
		/// </summary>
		public int LastIndexOfObject(object obj, int StartIndex)
		{
			int result = -1;
			int i;
			int stop = StartIndex;
			for (i = fObjects.Count - 1; i >= stop; i--)
			{
				if (obj.Equals(fObjects[i])) { result = i; break; }
			}
			
			return result;
		}
		public int LastIndexOfObject(object obj, int StartIndex, int Count)
		{
			int result = -1;
			// Clips Count at the end of the list, as GetObjectsRange does.
			if ((StartIndex + Count) > fObjects.Count)
				Count = fObjects.Count - StartIndex;
			int i;
			int stop = StartIndex;
			for (i = StartIndex + Count - 1; i >= stop; i--)
			{
				if (obj.Equals(fObjects[i])) { result = i; break; }
			}
			
			return result;
		}
		/// <summary>
		/// Removes only the first match; when nothing matches, IndexOf gives -1 and RemoveAt
		/// ignores it.
		/// </summary>
		public virtual void Remove(string s)
		{
			int I;
			I = IndexOf(s);
			RemoveAt(I);
		}
		public override void RemoveAt(int Index)
		{
			// -1 is ignored, which lets Remove pass a failed lookup straight through.
			if (Index != -1)
			{
				base.RemoveAt(Index);
				fObjects.RemoveAt(Index);
				TriggerChange();
			}
		}
		public override void RemoveRange(int Index, int Count)
		{
			base.RemoveRange(Index, Count);
			fObjects.RemoveRange(Index, Count);
			TriggerChange();
		}
		public override void Reverse()
		{
			base.Reverse(0, Count);
			fObjects.Reverse();
			TriggerChange();
		}
		public override void Reverse(int Index, int Count)
		{
			base.Reverse(Index, Count);
			fObjects.Reverse(Index, Count);
			TriggerChange();
		}
		public override void Sort()
		{
			Sort(0, Count, null);
		}
		public override void Sort(IComparer Comparer)
		{
			Sort(0, Count, Comparer);
		}
		/// <summary>
		/// The range is clipped to the list end: with 10 items, Sort(2, 20, null) sorts items 2..9.
		/// An empty list reaches QuickSort(0, -1), which returns immediately.
		/// </summary>
		public override void Sort(int Index, int Count, IComparer Comparer)
		{
			if ((Index + Count) < this.Count)
				QuickSort(Index, Index + Count - 1, Comparer);
			else
				QuickSort(Index, this.Count - 1, Comparer);
			TriggerChange();
		}
		/// <summary>
		/// Declared with a string parameter and returns the index it was given; the paired object
		/// is null.
		/// </summary>
		public int Insert(int Index, string value)
		{
			base.Insert(Index, value);
			fObjects.Insert(Index, null);
			int result = Index;
			TriggerChange();
			return result;
		}
		public int InsertObject(int Index, string value, object obj)
		{
			base.Insert(Index, value);
			fObjects.Insert(Index, obj);
			int result = Index;
			TriggerChange();
			return result;
		}
		public string Text
		{
			get
			{
				string result = GetText();
				return result;
			}
			
			set
			{
				SetText(value);
			}
		}
		
		/// <summary>
		/// Changing this does not re-sort the list or raise OnChange.
		/// </summary>
		public bool CaseSensitive
		{
			get
			{
				bool result = fCaseSensitive;
				return result;
			}
			
			set
			{
				fCaseSensitive = value;
			}
		}
		
		/// <summary>
		/// Exposed under the name Strings; the getter returns null for items that are not strings,
		/// and the setter raises OnChange.
		/// </summary>
		[IndexerName("Strings")]
		public string this[int index]
		{
			get
			{
				string result = GetString(index);
				return result;
			}
			
			set
			{
				SetString(index, value);
			}
		}
		
		public object get_Objects(int index)
		{
			object result = GetObject(index);
			return result;
		}
		
		/// <summary>
		/// Does not raise OnChange.
		/// </summary>
		public void set_Objects(int index, object value)
		{
			SetObject(index, value);
		}
		
		/// <summary>
		/// Handlers are combined and removed with Delegate.Combine and Delegate.Remove, so several
		/// can be attached at once.
		/// </summary>
		public event TNotifyEvent OnChange
		{
			add
			{
				fOnChange = (TNotifyEvent)Delegate.Combine(fOnChange, value);
			}
			remove
			{
				fOnChange = (TNotifyEvent)Delegate.Remove(fOnChange, value);
			}
		}
	}
}
