using System.Collections.Generic;
using LorleRen.MiriRex.MvInterface;

namespace LorleRen.MiriRex.SyncConfig.Functions
{
	/// <summary>
	/// Action sync.start: runs a sync with the saved settings.
	/// </summary>
	public class StartSync : IAction
	{
		public void Run(Dictionary<string, object> parameters)
		{
			// Passing null skips SetRemoteCall, so the client runs on the saved settings alone.
			Library.StartSyncClient(null);
		}
	}
}
