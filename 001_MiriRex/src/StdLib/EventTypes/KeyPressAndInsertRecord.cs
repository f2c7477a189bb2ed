/*
 * Declares the empty internal classes KeyPress and InsertRecord, which hold no state.
 */
using LorleRen.MiriRex.Core.Config;

namespace LorleRen.MiriRex.StdLib.EventTypes
{
	internal class KeyPress
	{
		public KeyPress()
		{
		}
	}

	internal class InsertRecord
	{
		public InsertRecord()
		{
		}
	}
}
