/*
 * A device-neutral message: a type key, an optional payload and an error flag. Disposing the
 * message disposes its payload when that payload is IDisposable, so whoever disposes the message
 * also ends the payload.
 */
using System;

namespace EVTARA.FIT.Devices
{
	[Obsolete("Use InterfaceMessage class in EVTARA.FIT.Communication project.")]
	public class InterfaceMessage : IDisposable
	{
		#region Construction

		public InterfaceMessage(object msgType)
			: this(msgType, null, false)
		{
		}

		public InterfaceMessage(object msgType, object data)
			: this(msgType, data, false)
		{
		}

		public InterfaceMessage(object msgType, object data, bool hasError)
		{
			this.MessageType = msgType;
			this.Data = data;
			this.HasError = hasError;
		}

		/// <summary>
		/// True if data converts with Convert.ChangeType to at least one of msgType's data types.
		/// </summary>
		private static bool IsCompatibleType(MessageType msgType, object data)
		{
			bool isCompatible = false;
			foreach (Type type in msgType.MessageDataTypes)
			{
				isCompatible |= IsCompatibleType(data, type);
			}

			return isCompatible;
		}

		private static bool IsCompatibleType(object obj, Type t)
		{
			bool isCompatible = false;

			// Any exception from ChangeType, for example with an object that is not IConvertible,
			// is treated as incompatible.
			try
			{
				Convert.ChangeType(obj, t);
				isCompatible = true;
			}
			catch
			{
			}

			return isCompatible;
		}
		#endregion // Construction

		#region Properties

		public object MessageType { get; protected set; }
		public object Data { get; protected set; }

		#endregion // Properties

		#region IDisposable members

		public void Dispose()
		{
			if (Data is IDisposable)
			{
				((IDisposable)Data).Dispose();
			}
		}

		#endregion // IDisposable members

		/// <summary>
		/// Indicates if there is an error in the message.
		/// </summary>
		public bool HasError { get; protected set; }
	}
}
