using System;
using System.IO;
using log4net.Core;
using log4net.Util;

namespace EVTARA.FIT.Logging
{
	/// <summary>
	/// See log4net.Util.QuietTextWriter, CountingQuietTextWriter.
	/// Writes each character as its bitwise complement, but preserves
	/// the line termination characters, which are important when
	/// displaying the output.
	/// </summary>
	class EVTARAQuietTextWriter : CountingQuietTextWriter
	{
		static char InvertChar(char value)
		{
			// Don't convert newline characters
			switch (value)
			{
				case '\n':
				case '\r':
					return value;
				default:
					// Every other UTF-16 code unit is inverted; applying this again restores it.
					return (char)~value;
			}
		}

		// QuietTextWriter constructor
		public EVTARAQuietTextWriter(TextWriter writer, IErrorHandler errorHandler)
			: base(writer, errorHandler)
		{ }

		public override void Write(char value)
		{
			try
			{
				base.Write(EVTARAQuietTextWriter.InvertChar(value));
			}
			catch (Exception e)
			{
				base.ErrorHandler.Error("Failed to write [" + value + "].", e, ErrorCode.WriteFailure);
			}
		}

		public override void Write(char[] buffer, int index, int count)
		{
			if (count > 0)
			{
				try
				{
					// The range from index through count is inverted into a copy; the caller's array
					// stays as it was.
					char[] inverted = new char[count];
					for (int i = 0; i < count; i++)
					{
						inverted[i] = EVTARAQuietTextWriter.InvertChar(buffer[index + i]);
					}

					base.Write(inverted, 0, count);
				}
				catch (Exception e)
				{
					base.ErrorHandler.Error("Failed to write buffer.", e, ErrorCode.WriteFailure);
				}
			}
		}

		public override void Write(string str)
		{
			if (str != null && str.Length > 0)
			{
				try
				{
					this.Write(str.ToCharArray(), 0, str.Length);
				}
				catch (Exception e)
				{
					base.ErrorHandler.Error("Failed to write [" + str + "].", e, ErrorCode.WriteFailure);
				}
			}
		}
	}
}
