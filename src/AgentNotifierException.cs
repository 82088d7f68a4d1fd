using System;

namespace Brimeto.Empower.Notifier
{
	/// <summary>
	/// Exception that is relative to an the NotifierService. 
	/// </summary>
	public class AgentNotifierException : System.Exception
	{
		/// <summary>
		/// Both constructors keep the type usable with or without a message.
		/// </summary>
		public AgentNotifierException() {}

		public AgentNotifierException(string message) 
			: base(message)
		{
		}
	}
}
