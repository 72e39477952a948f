/*
 * Makes names unique by adding or incrementing a trailing number in parentheses, such as "a" to "a
 * (1)" and "a (1)" to "a (2)". An instance remembers every name Fix returns and renames repeats.
 * The static methods instead check the file system or a given list of names, or take one step with
 * no check.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Text;
using System.Linq;
using System.IO;

namespace EVTARA.FIT.DotNetCommons
{
	public class DuplicateNameFixer
	{
		/// <summary>
		/// Names handed out so far; only the keys are read.
		/// </summary>
		Dictionary<string, object> _map = new Dictionary<string, object>();
		/// <summary>
		/// Number appended the first time a name without a trailing number repeats.
		/// </summary>
		int _startIndex = 1;

		public DuplicateNameFixer()
		{
		}

		public DuplicateNameFixer(int startIndex)
		{
			_startIndex = startIndex;
		}

		public string Fix(string name)
		{
			bool nameChanged;
			return Fix(name, out nameChanged);
		}

		/// <summary>
		/// A new name is recorded and returned unchanged. A repeat without a trailing number first
		/// gets " (start)", then its number rises until unused; with start 1 and "a" three times
		/// the results are "a", "a (1)", "a (2)".
		/// </summary>
		public string Fix(string name, out bool nameChanged)
		{
			nameChanged = false;
			if (_map.ContainsKey(name))
			{
				nameChanged = true;
				Regex r = new Regex(@"\([0-9]+\)$");
				string fixName = name;
				MatchCollection matches = r.Matches(fixName);
				if (matches.Count == 0)
				{
					fixName += string.Format(" ({0})", _startIndex);
				}

				while (_map.ContainsKey(fixName))
				{
					matches = r.Matches(fixName);
					StringBuilder sb = new StringBuilder(fixName);
					// For "x (12)" the match "(12)" has Index 2 and Length 4, so Substring(3, 2)
					// is "12", which becomes 13; more digits than int holds make int.Parse throw
					// OverflowException.
					int incNum = int.Parse(fixName.Substring(matches[0].Index + 1, matches[0].Length - 2)) + 1;
					sb.Remove(matches[0].Index + 1, matches[0].Length - 2);
					sb.Insert(matches[0].Index + 1, incNum);
					fixName = sb.ToString();
				}
				name = fixName;
			}
			_map[name] = name;
			return name;
		}

		/// <summary>
		/// Returns the first candidate path that did not exist when checked, counting up from the
		/// existing name; a directory that does not exist comes back as given, as a full path.
		/// </summary>
		public static string FixDirectory(string directory, int startIndex)
		{
			DirectoryInfo folder = new DirectoryInfo(directory);
			Regex r = new Regex(@"\([0-9]+\)$");
			while (folder.Exists)
			{
				string dirName = folder.Name;
				MatchCollection matches = r.Matches(dirName);
				if (matches.Count == 0)
				{
					dirName += string.Format(" ({0})", startIndex);
				}
				else
				{
					StringBuilder sb = new StringBuilder(dirName);
					int incNum = int.Parse(dirName.Substring(matches[0].Index + 1, matches[0].Length - 2)) + 1;
					sb.Remove(matches[0].Index + 1, matches[0].Length - 2);
					sb.Insert(matches[0].Index + 1, incNum);
					dirName = sb.ToString();
				}
				folder = new DirectoryInfo(Path.Combine(folder.Parent.FullName, dirName));
			}
			return folder.FullName;
		}

		/// <summary>
		/// Keeps the extension and numbers the part before it, so with "report.txt" present the
		/// result is "report (1).txt".
		/// </summary>
		public static string FixFile(string filePath, int startIndex)
		{
			FileInfo fileInfo = new FileInfo(filePath);
			Regex r = new Regex(@"\([0-9]+\)$");
			string fileExt = Path.GetExtension(filePath);
			while (fileInfo.Exists)
			{
				string fileName = Path.GetFileNameWithoutExtension(fileInfo.FullName);

				MatchCollection matches = r.Matches(fileName);
				if (matches.Count == 0)
				{
					fileName += string.Format(" ({0})", startIndex);
				}
				else
				{
					StringBuilder sb = new StringBuilder(fileName);
					int incNum = int.Parse(fileName.Substring(matches[0].Index + 1, matches[0].Length - 2)) + 1;
					sb.Remove(matches[0].Index + 1, matches[0].Length - 2);
					sb.Insert(matches[0].Index + 1, incNum);
					fileName = sb.ToString();
				}
				fileInfo = new FileInfo(Path.Combine(fileInfo.DirectoryName, fileName + fileExt));
			}
			return fileInfo.FullName;
		}

		public static string FixSingleName(string name, int startIndex)
		{
			Regex r = new Regex(@"\([0-9]+\)$");
			MatchCollection matches = r.Matches(name);
			if (matches.Count == 0)
			{
				name += string.Format(" ({0})", startIndex);
			}
			else
			{
				StringBuilder sb = new StringBuilder(name);
				int incNum = int.Parse(name.Substring(matches[0].Index + 1, matches[0].Length - 2)) + 1;
				sb.Remove(matches[0].Index + 1, matches[0].Length - 2);
				sb.Insert(matches[0].Index + 1, incNum);
				name = sb.ToString();
			}
			return name;
		}

		/// <summary>
		/// Repeats the single step until the name is absent, enumerating existingNames once per
		/// pass.
		/// </summary>
		public static string FixSingleName(string name, int startIndex, IEnumerable<string> existingNames)
		{
			while (existingNames.Contains(name))
				name = DuplicateNameFixer.FixSingleName(name, startIndex);

			return name;
		}
	}
}
