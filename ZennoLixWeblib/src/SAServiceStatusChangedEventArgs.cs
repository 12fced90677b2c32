/*
 * Event arguments carrying one WebServiceStatus, set in the constructor and read-only afterwards.
 */
using System;

namespace ZennoLix.Weblib
{
	public class SAServiceStatusChangedEventArgs : EventArgs
	{
		public WebServiceStatus CurrentStatus { get; private set; }

		public SAServiceStatusChangedEventArgs(WebServiceStatus currentStatus)
		{
			CurrentStatus = currentStatus;
		}
	}
}
