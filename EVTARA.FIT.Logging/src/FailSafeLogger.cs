using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace EVTARA.FIT.Logging
{
	/// <summary>
	/// A local logger that needs no log4net. It writes daily text files under LocalApplicationData,
	/// in a folder named after the process.
	/// </summary>
	public class FailSafeLogger
	{
		private string _folder;
		private string _filePath;
		private DateTime _startTime;

		public FailSafeLogger()
		{
			_folder = GetSafeFolder();
			_filePath = GetSafeFileName(_folder);
			// Elapsed times in each line are measured from process start, not from when this
			// logger was created.
			_startTime = Process.GetCurrentProcess().StartTime;
		}

		/// <summary>
		/// Appends a message to the log file; errors are ignored
		/// </summary>
		/// <param name="message"></param>
		public void Log(string message)
		{
			// Never throw an exception from logging
			try
			{
				// If the folder or file could not be set up, _filePath is null, AppendText throws,
				// and the catch drops the message.
				message = string.Format("[{0}] {1}  {2}", DateTime.Now, DateTime.Now - _startTime, message);

				// Use "using" - for reliability in case the following throws an exception
				// in case of low disk space, or other unexpected situations
				using (StreamWriter sw = File.AppendText(_filePath))
				{
					sw.WriteLine(message);
				}
			}
			catch
			{
				return;
			}
		}

		public void TryDeleteOlderLogs(int maxFilesToKeep)
		{
			// Never throw an exception from logging
			try
			{
				if (string.IsNullOrEmpty(_folder))
					return;

				if (!Directory.Exists(_folder))
					return;

				// See if too many log files exist
				string[] files = Directory.GetFiles(_folder);
				// The count includes the current file, but the list below leaves it out, so the
				// current file is always kept.
				if (files.Length <= maxFilesToKeep)
					return;

				// Order the files, so the oldest will be last in the list
				System.Collections.Generic.List<FileInfo> list = files
					.Where((s) => s != _filePath)
					.Select((s) => new FileInfo(s))
					.OrderByDescending((f) => f.LastWriteTime)
					.ToList();

				// Delete the oldest log files
				for (int i = maxFilesToKeep; i < list.Count; i++)
				{
					try
					{
						list[i].Delete();
					}
					catch (Exception ex)
					{
						Log("Error deleting older log: " + ex.Message);
					}
				}
			}
			catch
			{
				return;
			}
		}

		private static string GetSafeFolder()
		{
			try
			{
				string processName = Process.GetCurrentProcess().ProcessName;
				
				// Use the first part of the process name
				if (!string.IsNullOrEmpty(processName))
				{
					// Example: "MyApp.vshost" becomes "MyApp".
					processName = processName
						.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries)
						.First();

					// Sanitize the process name, in case it contains unusual characters
					string invalidChars = Regex.Escape(new string(Path.GetInvalidFileNameChars()));
					string invalidRegStr = string.Format("[{0}]+", invalidChars);
					// Each run of characters that are invalid in file names is replaced by a
					// single underscore.
					processName = Regex.Replace(processName, invalidRegStr, "_");
				}
				else
				{
					processName = "FailSafeLogger";
				}

				// Include the process name in the path, to avoid conflicts with other programs,
				// and also avoid creating folders with unusual names for clarity, when viewing the logs.
				string folder = Path.Combine(
					Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
					processName);

				if (!Directory.Exists(folder))
				{
					Directory.CreateDirectory(folder);
				}

				return folder;
			}
			catch
			{
				// A null folder makes GetSafeFileName return null, and logging then does nothing.
				return null;
			}
		}

		private static string GetSafeFileName(string folder)
		{
			// Don't use local machine name - since it could contain non-windows-style names
			// Add a file name counter, if a log file already happens to exist - may be rare, but possible,
			// and a single shared file could lead to corruption, and removeable media such as a memory card
			// might move between computers
			if (!string.IsNullOrEmpty(folder))
			{
				DateTime now = DateTime.Now;
				// Example: 5 March 2024 gives "20240305", so the file is "20240305.txt".
				string rootFileName = string.Format("{0:D4}{1:D2}{2:D2}", now.Year, now.Month, now.Day);

				string path = Path.Combine(folder, rootFileName);
				string filePath = path + ".txt";

				bool locked = IsFileLocked(filePath);

				int counter = 0;
				// Tries "_0" to "_4" after the base name. If all six names are locked, null is
				// returned and nothing is logged.
				while (locked && counter < 5)
				{
					filePath = path + "_" + counter + ".txt";
					counter++;
					locked = IsFileLocked(filePath);
				}

				if (!locked)
				{
					return filePath;
				}
			}
			return null;
		}

		private static bool IsFileLocked(string file) // File path
		{
			//check that problem is not in destination file
			if (file != null && File.Exists(file) == true)
			{
				FileStream stream = null;

				try
				{
					// An exclusive open is used as the test; files that do not exist count as
					// unlocked.
					stream = File.Open(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
				}
				catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
				{
					//the file is unavailable because it is:
					//read-only, or access to it is denied
					//still being written to
					//or being processed by another thread
					//or does not exist (has already been processed)
					return true;
				}
				finally
				{
					if (stream != null)
						stream.Close();
				}
			}

			//file is not locked
			return false;
		}
	}
}
