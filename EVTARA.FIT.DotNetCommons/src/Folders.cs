/*
 * Wraps Environment.GetFolderPath for common special folders.
 */
using System;

namespace EVTARA.FIT.DotNetCommons
{
	public static class Folders
	{
		public static String Desktop
		{
			get { return Environment.GetFolderPath(Environment.SpecialFolder.Desktop); }
		}

		public static String AppData
		{
			get { return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData); }
		}

		public static String CommonAppData 
		{
			get { return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData); }
		}

		public static String MyDocuments 
		{
			// Personal is the same folder as MyDocuments.
			get { return Environment.GetFolderPath(Environment.SpecialFolder.Personal); }
		}

		public static String MyComputer 
		{
			// MyComputer is a virtual folder with no file system path, so this returns an empty
			// string.
			get { return Environment.GetFolderPath(Environment.SpecialFolder.MyComputer); }
		}

		public static String ProgramFiles 
		{
			// In a 32-bit process on 64-bit Windows this returns the x86 Program Files folder.
			get { return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles); }
		}

		public static String ProgramFilesX86 
		{
		  get { return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86); }
		}

	}
}
