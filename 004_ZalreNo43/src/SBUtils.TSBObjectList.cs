/*
 * ArrayList subclass adding Extract, which removes the first equal item and returns the argument,
 * or null when it is absent.
 */
using System;
namespace SBUtils
{
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
	public class TSBObjectList : System.Collections.ArrayList
	{
		public TSBObjectList()
		{
		}
		
		public object Extract(object Item)
		{
			int Index;
			object Result = null;
			
			Index = IndexOf(Item);
			if (Index >= 0)
			{
				Result = Item;
				RemoveAt(Index);
			}
			return Result;
		}
	}
}
