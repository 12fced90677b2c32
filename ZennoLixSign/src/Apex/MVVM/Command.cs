using System;
using System.Windows;

namespace Apex.MVVM
{
	/// <summary>
	/// Provides event data for a command.
	/// </summary>
	public class CommandEventArgs : EventArgs
	{
		#region Properties (1) 

		/// <summary>
		/// Gets or sets the parameter associated with this command.
		/// </summary>
		/// <value>The parameter.</value>
		public object Parameter { get; set; }

		#endregion Properties 
	}

	/// <summary>
	/// Provides event data for a cancelable command.
	/// </summary>
	public class CancelCommandEventArgs : CommandEventArgs
	{
		#region Properties (1) 

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="CancelCommandEventArgs"/> executed.
		/// </summary>
		/// <value><c>true</c> if cancel; otherwise, <c>false</c>.</value>
		public bool Cancel { get; set; }

		#endregion Properties 
	}
}
