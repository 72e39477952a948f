/*
 * Reads a key's state through user32 GetKeyState and reports whether it is down or toggled. The
 * state is the one the calling thread's message queue has seen, not the live hardware state.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace EVTARA.FIT.DotNetCommons
{
	public static class KeyboardState
	{
		#region Calls to unmanaged code

		[DllImport("user32.dll", EntryPoint = "GetKeyState", ExactSpelling = true, CharSet = CharSet.Auto)]
		private static extern short GetKeyState(int keyCode);

		#endregion Calls to unmanaged code
		
		#region Internal methods
		[Flags]
		private enum KeyStates : int
		{
			None = 0,
			Down = 1,
			Toggled = 2
		}

		private static KeyStates GetKeyState(Keys key)
		{
			KeyStates state = KeyStates.None;

			// Bit 0x8000, the sign bit of the short, is set while the key is down; the low bit is
			// set while a toggle key such as Caps Lock is on.
			short r = GetKeyState((int)key);

			//// Is it down?
			if ((r & 0x8000) == 0x8000)
			{
				state |= KeyStates.Down;
			}

			//// Is it toggled?
			if ((r & 1) == 1)
			{
				state |= KeyStates.Toggled;
			}

			return state;
		}

		#endregion

		#region Public operations

		public static bool IsKeyDown(Keys key)
		{
			// The mask keeps the Toggled bit from affecting the test.
			return (KeyStates.Down == (KeyStates.Down & GetKeyState(key)));
		}

		public static bool IsKeyToggled(Keys key)
		{
			return (KeyStates.Toggled == (KeyStates.Toggled & GetKeyState(key)));
		}

		#endregion
	}
}
