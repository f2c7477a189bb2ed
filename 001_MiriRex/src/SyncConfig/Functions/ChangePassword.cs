using System;
using System.Collections.Generic;
using LorleRen.MiriRex.MvInterface;

namespace LorleRen.MiriRex.SyncConfig.Functions
{
	/// <summary>
	/// Action sync.change_password {password}: a sync that sets a new password on the server.
	/// </summary>
	public class ChangePassword : IAction
	{
		public void Run(Dictionary<string, object> parameters)
		{
			// Convert.ToString turns a null value into an empty string, so a null or empty
			// password is rejected like a missing one.
			if (!parameters.ContainsKey("password") || string.IsNullOrEmpty(Convert.ToString(parameters["password"])))
				throw new Exception("sync.change_password: password parameter not found");
			Library.StartSyncClientPass(parameters["password"].ToString());
		}
	}
}
