using System;
using System.Collections.Generic;
using LorleRen.MiriRex.MvInterface;

namespace LorleRen.MiriRex.SyncConfig.Functions
{
	/// <summary>
	/// Action sync.remote_call {id, name, comment, timeout, mode: sync|async|oneway, the call's parameters}:
	/// reads the parameters of the call from SyncRemoteCallParameters and runs it on the sync server.
	/// </summary>
	public class RemoteCall : IAction
	{
		public void Run(Dictionary<string, object> parameters)
		{
			if (!parameters.ContainsKey("id"))
				throw new Exception("sync.remote_call: id parameter not found");
			RemoteCallClass remoteCall = NewRemoteCall(parameters, "id");
			// Defaults to 60 when absent. The value is sent to the server with the request.
			remoteCall.Timeout = parameters.ContainsKey("timeout") ? Convert.ToInt32(parameters["timeout"]) : 60;
			// Compared in lower case. Any value other than async or oneway runs synchronously.
			string mode = parameters.ContainsKey("mode") ? parameters["mode"].ToString().ToLower() : "sync";
			remoteCall.ExecutionMode = mode == "async" ? ExecutionMode.Asynchronous : mode == "oneway" ? ExecutionMode.Oneway : ExecutionMode.Synchronous;
			Dictionary<string, string> callParameters = new Dictionary<string, string>();
			// Every action parameter, including id, name and mode, is copied as text.
			// ReadParameters uses only those named in SyncRemoteCallParameters.
			foreach (string key in parameters.Keys)
				callParameters[key] = Convert.ToString(parameters[key]);
			// False also when a required parameter has neither a value nor a default.
			if (!remoteCall.ReadParameters(callParameters))
				throw new Exception("sync.remote_call: wrong parameters of remote call " + remoteCall.Name);

			// The connection settings are static, so they are copied from Library.Status before
			// each call.
			RemoteCallClass.server = Library.Status.server_address;
			RemoteCallClass.port = Library.Status.server_port;
			RemoteCallClass.userName = Library.Status.userName;
			RemoteCallClass.passWord = Library.Status.password;
			remoteCall.ExecuteRemoteCall();
		}

		/// <summary>
		/// The remote call named by the parameters: name, comment and the id under idKey.
		/// </summary>
		public static RemoteCallClass NewRemoteCall(Dictionary<string, object> parameters, string idKey)
		{
			RemoteCallClass remoteCall = new RemoteCallClass();
			remoteCall.Id = Convert.ToInt32(parameters[idKey]);
			// Without a name, the id text is used as the name.
			remoteCall.Name = parameters.ContainsKey("name") ? parameters["name"].ToString() : remoteCall.Id.ToString();
			remoteCall.Comment = parameters.ContainsKey("comment") ? Convert.ToString(parameters["comment"]) : null;
			return remoteCall;
		}
	}
}
