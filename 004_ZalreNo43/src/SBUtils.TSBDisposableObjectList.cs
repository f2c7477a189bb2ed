/*
 * Extends ArrayList so that, while OwnsObjects is true, Clear, RemoveAt and RemoveRange dispose
 * each IDisposable item before removing it. Every constructor sets OwnsObjects to true. Extract
 * removes an item without disposing it.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SBUtils
{
	[StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
	public partial class TSBDisposableObjectList : System.Collections.ArrayList, IDisposable
	{
		
		private bool FOwnsObjects;
		
		public TSBDisposableObjectList()
		{
			FOwnsObjects = true;
		}
		
		public TSBDisposableObjectList( int capacity) : base(capacity)
		{
			FOwnsObjects = true;
		}
		
		public TSBDisposableObjectList( System.Collections.ICollection c) : base(c)
		{
			FOwnsObjects = true;
		}
		
		private object Clone()
		{
			object Result = default;
			return Result;
		}
		
		public override void Clear()
		{
			if (FOwnsObjects)
			{
				object Obj;
				for (int i = 0; i < Count; i++)
				{
					Obj = this[i];
					if (Obj is IDisposable)
					{
						(Obj as IDisposable).Dispose();
					}
				}
			}
			
			base.Clear();
		}
		
		/// <summary>
		/// Returns Item itself when IndexOf finds it, otherwise null. Only the first match is
		/// removed, through base.RemoveAt, so it is not disposed.
		/// </summary>
		public object Extract( object Item)
		{
			int i = 0;
			object Result = null;
			i = IndexOf(Item);
			if (i >= 0)
			{
				Result = Item;
				base.RemoveAt(i);
			}
			
			return Result;
		}
		
		/// <summary>
		/// Reading this[Index] first means a bad index throws before anything is disposed.
		/// </summary>
		public override void RemoveAt( int Index)
		{
			if (FOwnsObjects)
			{
				object Obj;
				Obj = this[Index];
				if (Obj is IDisposable)
				{
					(Obj as IDisposable).Dispose();
				}
			}
			
			base.RemoveAt(Index);
		}
		
		public override void RemoveRange( int Index,  int aCount)
		{
			if (FOwnsObjects)
			{
				object Obj;
				int i;
				int LastIndex;
				i = Index;
				// Disposes indices Index to Index+aCount-1, so Index 2 with aCount 3 disposes
				// items 2, 3 and 4; an aCount of zero or less disposes nothing.
				LastIndex = (Index + aCount) - 1;
				if ((i <= LastIndex))
				{
					LastIndex += 1;
					do
					{
						Obj = this[i];
						if (Obj is IDisposable)
						{
							(Obj as IDisposable).Dispose();
						}
						
						i += 1;
					} while (!(i == LastIndex));
				}
				
			}
			
			base.RemoveRange(Index, aCount);
		}
		
		public bool OwnsObjects
		{
			get
			{
				bool Result = FOwnsObjects;
				return Result;
			}
			set
			{
				FOwnsObjects = value;
			}
		}
	}
}
