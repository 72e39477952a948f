/*
 * Carries a single InterfaceMessage to event handlers; the message reference is passed on as
 * given.
 */
using System;

namespace EVTARA.FIT.Devices
{
	[Obsolete]
	public class InterfaceMessageEventArgs : EventArgs
	{
		#region Construction

		public InterfaceMessageEventArgs(InterfaceMessage devMsg)
		{
			Message = devMsg;
		}

		#endregion // Construction

		#region Properties

		public InterfaceMessage Message
		{
			get;
			protected set;
		}

		#endregion // Properties
	}

}
