using System;
using System.Collections.Generic;
using LorleRen.MiriRex.MvInterface;

namespace LorleRen.MiriRex.SyncConfig.Functions
{
	/// <summary>
	/// Action sync.remote_call_get_result {name, comment, remotecall_id, remotecall_result}: downloads the
	/// result of an asynchronous remote call with a sync.
	/// </summary>
	public class RemoteCallGetResult : IAction
	{
		public void Run(Dictionary<string, object> parameters)
		{
			// No request is sent: the call is rebuilt from the stored id and result handle, and
			// only the download runs.
			RemoteCallClass remoteCall = RemoteCall.NewRemoteCall(parameters, "remotecall_id");
			remoteCall.remoteCallResult = Convert.ToInt32(parameters["remotecall_result"]);
			Library.Status.CheckPoint = CheckPoints.RemoteCallGetResult;
			Library.StartSyncClient(remoteCall);
		}
	}
}
