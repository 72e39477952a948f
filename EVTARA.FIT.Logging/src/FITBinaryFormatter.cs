using System;
using System.IO;
using System.Text;
using log4net.Core;

namespace EVTARA.FIT.Logging
{
	/// <summary>
	/// This serializes log4net logging events using a compact, but basic binary format.
	/// To avoid taking dependencies on XML or a .NET namespace with a much larger footprint,
	/// we will just implement our own formatter, for limited storage overhead and limited initial startup overhead.
	/// The format is versioned through its header and footer markers.
	/// </summary>
	public class FITBinaryFormatter
	{
		/// <summary>
		/// These are set before the constants below are declared. That is fine because constants
		/// are compile-time values.
		/// </summary>
		public static readonly byte[] LoggingEventHeaderBytes = Encoding.UTF8.GetBytes(LoggingEventHeader);
		public static readonly byte[] LoggingEventFooterBytes = Encoding.UTF8.GetBytes(LoggingEventFooter);
		public static readonly byte[] LogFileHeaderBytes = Encoding.UTF8.GetBytes(LogFileHeader);

		public const string LoggingEventHeader = "LEV1";
		public const string LoggingEventFooter = "1VEL";
		public const string LogFileHeader = "FLF1";

		BinaryWriter _writer;
		MemoryStream _outMS;

		public FITBinaryFormatter()
		{
			_outMS = new MemoryStream();
			_writer = new BinaryWriter(_outMS);
		}

		public void Serialize(LoggingEvent e, Stream stream)
		{
			// The buffer and writer are shared between calls, so an instance must not serialize on
			// two threads at once.
			_outMS.SetLength(0);

			// Write out the fields
			_writer.Write(e.TimeStamp.ToBinary());
			// Field order here must match Deserialize exactly. Strings are written by BinaryWriter
			// with a 7-bit length prefix.
			_writer.Write(e.RenderedMessage ?? ""); // Apply calculated property

			if (e.Level != null)
				_writer.Write(e.Level.Name ?? "");
			else
				_writer.Write("");

			if (e.LocationInformation != null)
			{
				_writer.Write(true);
				_writer.Write(e.LocationInformation.ClassName ?? "");
				_writer.Write(e.LocationInformation.MethodName ?? "");
				_writer.Write(e.LocationInformation.FileName ?? "");
				_writer.Write(e.LocationInformation.LineNumber ?? "");
			}
			else
			{
				_writer.Write(false);
			}
			
			// Layout of each record: "LEV1", then the 7-bit length of the payload, then the
			// payload, then "1VEL".
			_writer.Write(e.LoggerName ?? "");
			_writer.Write(e.ThreadName ?? "");

			// Custom properties that we really need
			long elapsedTimeTicks = 0;
			bool firstLoggingEvent = false;
			if (e.Properties != null)
			{
				object elapsed = e.Properties["ElapsedTime"];
				if (elapsed != null && elapsed is TimeSpan)
				{
					elapsedTimeTicks = ((TimeSpan)elapsed).Ticks;
				}
				object firstEvent = e.Properties["IsFirstLoggingEvent"];
				if (firstEvent != null && firstEvent is bool)
				{
					firstLoggingEvent = (bool)firstEvent;
				}
			}
			_writer.Write(elapsedTimeTicks);
			_writer.Write(firstLoggingEvent);

			_writer.Write(e.GetExceptionString() ?? "");

			// Now write out the serialized data
			byte[] dataArray = _outMS.ToArray();

			// Example: a 300-byte payload gets the length prefix AC 02, so the record is 4+2+300+4
			// = 310 bytes.
			stream.Write(LoggingEventHeaderBytes, 0, 4);

			// Write the record length
			Write7BitEncodedInt(dataArray.Length, stream);

			// Write the record itself
			stream.Write(dataArray, 0, dataArray.Length);

			// Write the record footer
			stream.Write(LoggingEventFooterBytes, 0, 4);
		}

		public LoggingEvent Deserialize(Stream stream)
		{
			return Deserialize(new BinaryReader(stream, Encoding.UTF8));
		}

		public LoggingEvent Deserialize(BinaryReader reader)
		{
			// Check if there's room for another record
			Stream stream = reader.BaseStream;
			// Returning null means no record starts here; ReadLogFile treats that as damage and
			// scans ahead.
			if (stream.Position + 4 > stream.Length)
				return null;

			byte[] readBytes = new byte[4];
			reader.Read(readBytes, 0, 4);
			if (Encoding.UTF8.GetString(readBytes) != LoggingEventHeader)
				return null;

			// Check if there's room for this record
			if (stream.Position + 1 > stream.Length)
				return null;

			int record_length;
			try
			{
				record_length = Read7BitEncodedInt(stream);
			}
			catch (FormatException)
			{
				// A damaged length, or one cut short by the end of the stream
				return null;
			}
			if (record_length < 0)
				return null;

			// Check if there's room for the rest of this record
			if (stream.Position + record_length + 4 > stream.Length)
				return null;

			// Seek to where the footer should be
			long streamPosition = stream.Position;
			// The footer is checked before any field is parsed, so a wrong length is caught early.
			// The position is then moved back to the start of the payload.
			stream.Position = streamPosition + record_length;

			// Verify the footer
			reader.Read(readBytes, 0, 4);
			if (Encoding.UTF8.GetString(readBytes) != LoggingEventFooter)
				return null;
			stream.Position = streamPosition;

			LoggingEventData eventData = new LoggingEventData();

			eventData.TimeStamp = DateTime.FromBinary(reader.ReadInt64());
			eventData.Message = reader.ReadString();
			eventData.Level = ParseLevelString(reader.ReadString());

			bool hasLocationInformation = reader.ReadBoolean();
			if (hasLocationInformation)
			{
				string className = reader.ReadString();
				string methodName = reader.ReadString();
				string fileName = reader.ReadString();
				string lineNumber = reader.ReadString();
				eventData.LocationInfo = new LocationInfo(className, methodName, fileName, lineNumber);
			}

			eventData.LoggerName = reader.ReadString();
			eventData.ThreadName = reader.ReadString();
			eventData.Properties = new log4net.Util.PropertiesDictionary();
			
			// Custom properties
			long elapsedTimeTicks = reader.ReadInt64();
			// A span of zero or less is not restored, so this property does not survive for events
			// logged at the exact start of the process.
			if (elapsedTimeTicks > 0)
			{
				eventData.Properties["ElapsedTime"] = TimeSpan.FromTicks(elapsedTimeTicks);
			}
			bool firstLoggingEvent = reader.ReadBoolean();
			if (firstLoggingEvent)
			{
				eventData.Properties["IsFirstLoggingEvent"] = true;
			}

			eventData.ExceptionString = reader.ReadString();

			// Move past the footer
			stream.Position += 4;

			return new LoggingEvent(eventData);
		}

		private static Level ParseLevelString(string level)
		{
			if (level != null)
			{
				switch (level.ToUpperInvariant())
				{
					case "FINEST":
					case "FINETRACE":
						return Level.Finest;
					case "TRACE":
						return Level.Trace;
					case "DEBUG":
						return Level.Debug;
					case "INFO":
						return Level.Info;
					case "WARN":
						return Level.Warn;
					case "ERROR":
						return Level.Error;
					case "FATAL":
						return Level.Fatal;
				}
			}
			// Unknown or empty names map to Debug, so the level is lost for custom levels.
			return Level.Debug;
		}

		public void WriteLogFile(Stream stream, System.Collections.Generic.IEnumerable<LoggingEvent> events)
		{
			// The file header is written as plain bytes; only the records after it are
			// complemented.
			WriteFileHeader(stream);

			// Write the events through a "bitwise complement" stream,
			// so the data isn't stored as plain text
			BitwiseComplementStream complementStream = new BitwiseComplementStream(stream);

			// The wrapper is not disposed, so the caller's stream stays open.
			foreach (LoggingEvent e in events)
			{
				Serialize(e, complementStream);
			}
		}

		public bool ReadLogFile(Stream stream,
								out System.Collections.Generic.IList<LoggingEvent> events)
		{
			events = new System.Collections.Generic.List<LoggingEvent>();

			if (!ReadFileHeader(stream))
			{
				return false;
			}

			BitwiseComplementStream complementStream = new BitwiseComplementStream(stream);

			// Positions are shared with the wrapper, because the wrapper passes Position straight
			// to the wrapped stream.
			while (stream.Position < stream.Length)
			{
				long originalPosition = stream.Position;

				// The complement input stream will be from the current stream position
				LoggingEvent e = Deserialize(complementStream);

				if (e != null)
				{
					// Successfully deserialized an event - save it
					events.Add(e);
				}
				else if (stream.Position < stream.Length)
				{
					// Move ahead by 1 byte, in case there's some corruption. We don't
					// have to worry about infinite loops, because the this while loop's
					// stream.Position test ensures there are more bytes to read.
					stream.Position = originalPosition + 1;

					// Not at the end of the stream - seek to the start of the next record
					if (!SeekToNextHeader(complementStream))
						break;
				}
			}

			return true;
		}

		public static void WriteFileHeader(Stream stream)
		{
			WriteFileHeader(stream, new byte[] { });
		}

		public static void WriteFileHeader(Stream stream, byte[] reservedBlock)
		{
			// Write the file header
			stream.Write(LogFileHeaderBytes, 0, 4);

			// Write the reserved block size
			Write7BitEncodedInt(reservedBlock.Length, stream);

			// Write the reserved block, if any
			if (reservedBlock.Length != 0)
			{
				stream.Write(reservedBlock, 0, reservedBlock.Length);
			}
		}

		public static bool ReadFileHeader(Stream stream)
		{
			byte[] reservedBlock;
			return ReadFileHeader(stream, out reservedBlock);
		}

		public static bool ReadFileHeader(Stream stream, out byte[] reservedBlock)
		{
			reservedBlock = new byte[] { };

			// Check if there's room for the magic number
			if (stream.Position + 4 > stream.Length)
				return false;

			// Read the file header
			byte[] readBytes = new byte[4];
			stream.Read(readBytes, 0, 4);

			// Verify the file header
			if (Encoding.UTF8.GetString(readBytes) != LogFileHeader)
				return false;

			// Read the reserved block size, which must fit in the rest of the stream
			int reservedBlockSize = Read7BitEncodedInt(stream);
			// Example: with 10 bytes left after the size, a size of 11 is rejected. A negative
			// value comes only from a 5-byte encoding with the top bit set.
			if (reservedBlockSize < 0 || reservedBlockSize > stream.Length - stream.Position)
				return false;

			reservedBlock = new byte[reservedBlockSize];

			// Read the reserved block, if any
			if (reservedBlock.Length != 0)
			{
				stream.Read(reservedBlock, 0, reservedBlock.Length);
			}

			return true;
		}

		public static void Write7BitEncodedInt(int value, Stream stream)
		{
			// Write out an int 7 bits at a time. The high bit of the byte,
			// when on, tells reader to continue reading more bytes.
			uint v = (uint)value;
			// Example: 300 is 0x12C, which is written as AC 02, low 7 bits first. Negative values
			// are cast to uint first, so they take 5 bytes.
			while (v >= 0x80)
			{
				stream.WriteByte((byte)(v | 0x80));
				v >>= 7;
			}
			stream.WriteByte((byte)v);
		}

		public static int Read7BitEncodedInt(Stream stream)
		{
			// Read out an Int32 7 bits at a time.  The high bit
			// of the byte when on means to continue reading more bytes.
			int count = 0;
			int shift = 0;
			byte b;
			do
			{
				// Check for a corrupted stream.  Read a max of 5 bytes.
				if (shift == 5 * 7)
					throw new FormatException();

				// ReadByte handles end of stream cases for us.
				b = (byte)stream.ReadByte();
				// At end of stream ReadByte returns -1, which casts to 0xFF and sets the continue
				// bit. Reading keeps going until the FormatException above.
				count |= (b & 0x7F) << shift;
				shift += 7;
			} while ((b & 0x80) != 0);
			return count;
		}

		private static bool SeekToNextHeader(Stream stream)
		{
			// Buffer for the 4-byte magic number
			byte[] readBytes = new byte[4];
			long originalPosition = stream.Position;

			while (stream.Position + 4 <= stream.Length)
			{
				// Store position in case we need to move back before the header
				originalPosition = stream.Position;

				// The stream passed in is the complement wrapper, so the comparison is against the
				// decoded header.
				stream.Read(readBytes, 0, 4);

				if (Encoding.UTF8.GetString(readBytes) == LoggingEventHeader)
				{
					// Move back the 4 bytes we just read, so the next reader
					// can read this record, which implies we're back in sync
					stream.Position = stream.Position - 4;
					return true;
				}

				// Move ahead, since we didn't find the start of the magic number here
				stream.Position = originalPosition + 1;
			}

			return false;
		}
	}
}
