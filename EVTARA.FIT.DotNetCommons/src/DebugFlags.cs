/*
 * Keeps named debug flags as user-level environment variables whose names start with DEBUG_FLAGS\,
 * so they outlast the process; a flag counts as set while its variable exists, whatever its value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVTARA.FIT.DotNetCommons
{
	public static class DebugFlags
	{
		private const string Prefix = @"DEBUG_FLAGS\";

		public static bool HasFlag(string flag)
		{
			return GetFlagValue(flag) != null;
		}

		public static void SetFlag(string flag)
		{
			// The value is only a marker, since HasFlag tests presence and not the text.
			Environment.SetEnvironmentVariable(Prefix + flag, "<flag>", EnvironmentVariableTarget.User);
		}

		public static void RemoveFlag(string flag)
		{
			Environment.SetEnvironmentVariable(Prefix + flag, null, EnvironmentVariableTarget.User);
		}

		public static string GetFlagValue(string flag)
		{
			return Environment.GetEnvironmentVariable(Prefix + flag, EnvironmentVariableTarget.User);
		}

		public static void SetFlagValue(string flag, string value)
		{
			// A null or empty value deletes the variable, which clears the flag.
			Environment.SetEnvironmentVariable(Prefix + flag, value, EnvironmentVariableTarget.User);
		}

		public static IEnumerable<string> GetAllFlags()
		{
			// Strips the prefix from each name, so "DEBUG_FLAGS\Trace" gives "Trace".
			return Environment.GetEnvironmentVariables(EnvironmentVariableTarget.User).Keys.OfType<string>().Where(s => s.StartsWith(Prefix)).Select(s => s.Replace(Prefix, "")).ToList();
		}
	}
}
