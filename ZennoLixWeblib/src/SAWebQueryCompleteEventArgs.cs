/*
 * Carries the outcome of one web query: its request type, any data, a fault flag, an optional
 * exception and an optional extra object, all fixed at construction.
 */
using System;

namespace ZennoLix.Weblib
{
	public class SAWebQueryCompleteEventArgs : EventArgs
	{
		public SAWebRequestType RequestType { get; private set; }

		public object Data { get; private set; }

		public bool IsFault { get; private set; }

		public Exception ErrorMsg { get; private set; }

		public object Reserved { get; private set; }

		public SAWebQueryCompleteEventArgs(SAWebRequestType type, object data, bool isFault, Exception errorMsg = null, object reserve = null)
		{
			RequestType = type;
			Data = data;
			IsFault = isFault;
			ErrorMsg = errorMsg;
			Reserved = reserve;
		}
	}
}
