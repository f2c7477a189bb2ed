using System.Collections.Generic;
using LorleRen.MiriRex.MvInterface;

namespace LorleRen.MiriRex.SyncConfig.Functions
{
	/// <summary>
	/// Action sync.setup: shows the sync settings.
	/// </summary>
	public class Setup : IAction
	{
		public void Run(Dictionary<string, object> parameters)
		{
			// The dialog result is not used. The values are saved only by Ok.
			new SetupForm().ShowDialog();
		}
	}
}
